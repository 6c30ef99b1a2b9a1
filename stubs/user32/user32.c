/* Stand-in for the Windows user32.dll functions the Discovery Tool P/Invokes (SendMessage,
 * GetForegroundWindow), built as libuser32.so so that Mono finds it in the DLL's place. Under
 * Mono's Windows Forms the window handles belong to its own X11 driver, which redraws the wait
 * cursor and the lists by itself: the messages are taken and answered as handled, and no native
 * window is in the foreground. */
#include <stdint.h>

intptr_t SendMessage(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

intptr_t GetForegroundWindow(void)
{
    return 0;
}

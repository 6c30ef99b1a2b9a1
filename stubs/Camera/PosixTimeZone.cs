// Stand-in camera: the POSIX TZ strings cameras keep as their time zone (ONVIF TimeZone/TZ and
// iAPI Time.ServerTime.TimeZone), e.g. "GMT0", "GMT+12", "EST5EDT,M3.2.0,M11.1.0", "CET-1CEST,M3.5.0,M10.5.0/3".
using System.Globalization;
using System.Text.RegularExpressions;

namespace CameraStandIn;

public sealed class PosixTimeZone
{
    TimeSpan stdOffset, dstOffset;      // local = UTC + offset
    bool hasDst;
    Rule start, end;

    // Mm.w.d (day d of week w of month m), Jn (day 1-365, no February 29) or n (day 0-365)
    struct Rule { public int Month, Week, Day; public char Kind; public TimeSpan Time; }

    static readonly Regex Form = new(@"^(?<std><[^>]+>|[A-Za-z]{3,})(?<so>[+-]?\d{1,2}(:\d{2}){0,2})(?:(?<dst><[^>]+>|[A-Za-z]{3,})(?<do>[+-]?\d{1,2}(:\d{2}){0,2})?(?:,(?<r1>(?:M\d{1,2}\.\d\.\d|J?\d{1,3})(/[+-]?\d{1,3}(:\d{2}){0,2})?),(?<r2>(?:M\d{1,2}\.\d\.\d|J?\d{1,3})(/[+-]?\d{1,3}(:\d{2}){0,2})?))?)?$");

    public static PosixTimeZone Parse(string tz)
    {
        Match m = Form.Match((tz ?? "").Trim());
        if (!m.Success) throw new FormatException("not a POSIX time zone: " + tz);
        var z = new PosixTimeZone { stdOffset = -Offset(m.Groups["so"].Value) };
        if (m.Groups["dst"].Success)
        {
            z.hasDst = true;
            z.dstOffset = m.Groups["do"].Success ? -Offset(m.Groups["do"].Value) : z.stdOffset + TimeSpan.FromHours(1);
            z.start = m.Groups["r1"].Success ? RuleOf(m.Groups["r1"].Value) : RuleOf("M3.2.0");
            z.end = m.Groups["r2"].Success ? RuleOf(m.Groups["r2"].Value) : RuleOf("M11.1.0");
        }
        return z;
    }

    static TimeSpan Offset(string text)
    {
        bool negative = text.StartsWith("-");
        string[] p = text.TrimStart('+', '-').Split(':');
        var t = new TimeSpan(int.Parse(p[0], CultureInfo.InvariantCulture), p.Length > 1 ? int.Parse(p[1], CultureInfo.InvariantCulture) : 0, p.Length > 2 ? int.Parse(p[2], CultureInfo.InvariantCulture) : 0);
        return negative ? -t : t;
    }

    static Rule RuleOf(string text)
    {
        char kind = char.IsDigit(text[0]) ? 'n' : text[0];
        string[] at = text.Substring(kind == 'n' ? 0 : 1).Split('/');
        string[] p = at[0].Split('.');
        TimeSpan time = at.Length > 1 ? Offset(at[1]) : TimeSpan.FromHours(2);
        return kind == 'M' ? new Rule { Kind = 'M', Month = int.Parse(p[0]), Week = int.Parse(p[1]), Day = int.Parse(p[2]), Time = time }
                           : new Rule { Kind = kind, Day = int.Parse(p[0]), Time = time };
    }

    static DateTime Occurrence(int year, Rule r)
    {
        if (r.Kind == 'J') return new DateTime(year, 1, 1).AddDays(r.Day - 1 + (DateTime.IsLeapYear(year) && r.Day >= 60 ? 1 : 0)).Add(r.Time);
        if (r.Kind == 'n') return new DateTime(year, 1, 1).AddDays(r.Day).Add(r.Time);
        var first = new DateTime(year, r.Month, 1);
        int day = 1 + ((r.Day - (int)first.DayOfWeek) + 7) % 7 + (r.Week - 1) * 7;
        while (day > DateTime.DaysInMonth(year, r.Month)) day -= 7;
        return new DateTime(year, r.Month, day).Add(r.Time);
    }

    public bool IsDaylight(DateTime utc)
    {
        if (!hasDst) return false;
        DateTime s = Occurrence(utc.Year, start) - stdOffset;     // start is given in standard local time
        DateTime e = Occurrence(utc.Year, end) - dstOffset;       // end in daylight local time
        return s < e ? (utc >= s && utc < e) : (utc >= s || utc < e);
    }

    public DateTime ToLocal(DateTime utc) => utc + (IsDaylight(utc) ? dstOffset : stdOffset);

    public DateTime ToUtc(DateTime local)
    {
        DateTime utc = local - stdOffset;
        return IsDaylight(utc) ? local - dstOffset : utc;
    }
}

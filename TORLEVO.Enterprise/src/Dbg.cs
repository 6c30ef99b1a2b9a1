/*
 * Decides once, when the class is first used, how detailed tracing is, and writes each accepted
 * message as a single timestamped line through System.Diagnostics.Trace. All public trace calls
 * funnel into Write, which filters by level, expands the message through Format and prefixes time,
 * thread id, thread name and level name. Exception reports and the location properties find their
 * caller by counting stack frames, so those entry points are kept out of inlining. Helpers read
 * SOAP fault codes from exceptions or fault text, look for thread aborts in exception trees, and
 * dump bytes as hex.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// Tracing facade of the library and the program. Every line goes to System.Diagnostics.Trace
    /// as "time [thread] level: text". The command line decides what is written: errors,
    /// warnings and information always; debug traces with -debugMode; verbose traces with
    /// -extraTraces (as DiagnosticHelper reads them).
    /// </summary>
    public static class Dbg
    {
        /// <summary>
        /// Lower values are more important. The lower-case members are the spellings some callers
        /// use for the same levels.
        /// </summary>
        public enum TraceLevel
        {
            /// <summary>
            /// Only the numeric order matters to IsWritten; changing a value moves that level
            /// across the threshold.
            /// </summary>
            Always = 0,
            always = Always,
            Error = 1,
            Warning = 2,
            warning = Warning,
            High = 3,
            Info = 4,
            info = Info,
            Debug = 5,
            Verbose = 6,
        }

        #region What is written

        /// <summary>
        /// The level is fixed for the life of the process, because it is computed only once, when
        /// the class is initialised.
        /// </summary>
        private static readonly TraceLevel _writtenLevel = LevelFromCommandLine();

        private static TraceLevel LevelFromCommandLine()
        {
            // The default, Info, lets Always, Error, Warning, High and Info through. -extraTraces
            // or /extraTraces raises it to Verbose wherever the flag appears, while -debugMode
            // only lifts a lower level to Debug. So with both flags, in either order, the result
            // is Verbose.
            TraceLevel level = TraceLevel.Info;
            try
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (arg.Equals("-extraTraces", StringComparison.OrdinalIgnoreCase) ||
                        arg.Equals("/extraTraces", StringComparison.OrdinalIgnoreCase))
                    {
                        level = TraceLevel.Verbose;
                    }
                    else if (arg.Equals("-debugMode", StringComparison.OrdinalIgnoreCase) && level < TraceLevel.Debug)
                    {
                        level = TraceLevel.Debug;
                    }
                }
            }
            catch (Exception)
            {
                // No command line: keep the default.
            }
            return level;
        }

        /// <summary>
        /// Example: with the default Info (4), Debug (5) fails 5 &lt;= 4 and is dropped, while High
        /// (3) is written.
        /// </summary>
        private static bool IsWritten(TraceLevel level)
        {
            return level <= _writtenLevel;
        }

        #endregion

        #region Trace calls

        public static void DebugTrace(string format, params object[] args)
        {
            Write(TraceLevel.Debug, format, args);
        }

        public static void InfoTrace(string format, params object[] args)
        {
            Write(TraceLevel.Info, format, args);
        }

        /// <summary>
        /// Writes at the level it is given, despite its name.
        /// </summary>
        public static void InfoTrace(TraceLevel level, string format, params object[] args)
        {
            Write(level, format, args);
        }

        public static void WarningTrace(string format, params object[] args)
        {
            Write(TraceLevel.Warning, format, args);
        }

        public static void ErrorTrace(string format, params object[] args)
        {
            Write(TraceLevel.Error, format, args);
        }

        public static void AlwaysWriteLine(string format, params object[] args)
        {
            Write(TraceLevel.Always, format, args);
        }

        /// <summary>
        /// Same level as DebugTrace, so it is shown only with -debugMode or -extraTraces.
        /// </summary>
        public static void Trace(string format, params object[] args)
        {
            Write(TraceLevel.Debug, format, args);
        }

        public static void Trace(TraceLevel level, string format, params object[] args)
        {
            Write(level, format, args);
        }

        /// <summary>
        /// Off writes nothing; Verbose and any value outside the enum go out as verbose.
        /// </summary>
        public static void Trace(System.Diagnostics.TraceLevel level, string format, params object[] args)
        {
            switch (level)
            {
                case System.Diagnostics.TraceLevel.Off:     return;
                case System.Diagnostics.TraceLevel.Error:   Write(TraceLevel.Error, format, args);   break;
                case System.Diagnostics.TraceLevel.Warning: Write(TraceLevel.Warning, format, args); break;
                case System.Diagnostics.TraceLevel.Info:    Write(TraceLevel.Info, format, args);    break;
                default:                                    Write(TraceLevel.Verbose, format, args); break;
            }
        }

        /// <summary>
        /// Trace on behalf of a location recorded earlier (TimeThis, SpinCursor); a negative line
        /// means that <paramref name="file"/> already is a whole location.
        /// </summary>
        public static void Trace(TraceLevel level, string file, int line, string message, string method, string format, params object[] args)
        {
            // Checked before the location string is built, so a trace that will not be written
            // costs nothing more.
            if (!IsWritten(level))
                return;
            string location = (line < 0) ? file : string.Format(CultureInfo.InvariantCulture, "{0}({1})", file, line);
            Write(level, "{0}: {1}: {2}: {3}", new object[] { location, method, message, Format(format, args) });
        }

        private static void Write(TraceLevel level, string format, object[] args)
        {
            if (!IsWritten(level))
                return;
            // Produces lines such as "HH:mm:ss.fff [12 Worker] debug: text" in local time, or
            // "[12]" when the thread has no name.
            Thread thread = Thread.CurrentThread;
            string name = ThreadName;
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} [{1}{2}] {3}: {4}",
                DateTime.Now, thread.ManagedThreadId, string.IsNullOrEmpty(name) ? string.Empty : " " + name,
                LevelName(level), Format(format, args)));
        }

        private static string LevelName(TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Always:  return "always";
                case TraceLevel.Error:   return "error";
                case TraceLevel.Warning: return "warning";
                case TraceLevel.High:    return "high";
                case TraceLevel.Info:    return "info";
                case TraceLevel.Debug:   return "debug";
                // Verbose, and any number outside the enum, are labelled verbose.
                default:                 return "verbose";
            }
        }

        /// <summary>
        /// Without arguments the format is the text itself. A format that does not fit its
        /// arguments never throws out of a trace call.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            // With no arguments the text is not passed through string.Format, so a message
            // containing "{id}" is written as is instead of throwing.
            if (null == args || 0 == args.Length)
                return format ?? string.Empty;
            try
            {
                return string.Format(format, args);
            }
            catch (Exception e)
            {
                // Example: DebugTrace("{0} {1}", a) makes string.Format throw FormatException, and
                // the line then holds the raw format followed by the exception type, its message
                // and "#1" for the one argument.
                return string.Format("{0} [improper trace arguments: {1}: {2}; #{3}]", format, e.GetType().Name, e.Message, args.Length);
            }
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// NoInlining keeps this method as its own frame, so LocationOf(2) lands on the code that
        /// called ReportException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReportException(Exception ex)
        {
            WriteException(LocationOf(2), ex, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReportException(Exception ex, string format, params object[] args)
        {
            WriteException(LocationOf(2), ex, Format(format, args));
        }

        private static void WriteException(string location, Exception ex, string note)
        {
            var text = new StringBuilder();
            text.Append(location).Append(": exception: ");
            if (!string.IsNullOrEmpty(note))
                text.Append(note).Append(Environment.NewLine);
            text.Append(null == ex ? "(null)" : ex.ToString());
            // Passed as a format with no arguments, so braces in exception text are written
            // unchanged.
            Write(TraceLevel.Error, text.ToString(), null);
        }

        /// <summary>True when the exception or one of its inner exceptions is a ThreadAbortException.</summary>
        public static bool ContainsThreadAbortException(Exception ex)
        {
            for (Exception e = ex; null != e; e = e.InnerException)
            {
                if (e is ThreadAbortException)
                    return true;
                AggregateException aggregate = e as AggregateException;
                if (null != aggregate)
                {
                    // Walks every member of an AggregateException, since following InnerException
                    // alone reaches only one of them.
                    foreach (Exception inner in aggregate.InnerExceptions)
                    {
                        if (ContainsThreadAbortException(inner))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The SOAP fault code with its subcodes ("Sender NotAuthorized"), from the first
        /// FaultException in the exception chain; empty when there is none.
        /// </summary>
        public static string SoapFaultCode(Exception ex)
        {
            // Stops at the first FaultException in the chain, even if its code yields an empty
            // string.
            for (Exception e = ex; null != e; e = e.InnerException)
            {
                FaultException fault = e as FaultException;
                if (null != fault)
                    return SoapFaultCode(fault);
            }
            return string.Empty;
        }

        public static string SoapFaultCode(FaultException fault)
        {
            var codes = new StringBuilder();
            // Follows Code and then each SubCode. A null fault gives an empty string, and empty
            // names are skipped so no double spaces appear.
            for (FaultCode code = (null == fault) ? null : fault.Code; null != code; code = code.SubCode)
            {
                if (string.IsNullOrEmpty(code.Name))
                    continue;
                if (codes.Length > 0)
                    codes.Append(' ');
                codes.Append(code.Name);
            }
            return codes.ToString();
        }

        /// <summary>
        /// The fault code values of a SOAP fault text: the Value elements of its Code (SOAP 1.2)
        /// or its faultcode element (SOAP 1.1), as written ("env:Sender ter:NotAuthorized").
        /// </summary>
        public static string SoapFaultCode(string soapText)
        {
            string rest, element;
            string code = XmlUtilities.ExtractSubstring(soapText, "Code", out rest, out element);
            // An empty element out value is taken as "no Code element", and the text is then read
            // the SOAP 1.1 way.
            if (string.IsNullOrEmpty(element))
                return XmlUtilities.ExtractSubstring(soapText, "faultcode", out rest).Trim();
            var codes = new StringBuilder();
            while (true)
            {
                // Each pass takes the next Value from what is left of the Code text and makes that
                // remainder the new search text. Nested Subcode values therefore come out in
                // document order until none is found.
                string value = XmlUtilities.ExtractSubstring(code, "Value", out code, out element);
                if (string.IsNullOrEmpty(element))
                    break;
                if (codes.Length > 0)
                    codes.Append(' ');
                codes.Append(value.Trim());
            }
            return codes.ToString();
        }

        #endregion

        #region Locations

        /// <summary>Names the current thread in every trace line it writes.</summary>
        public static string ThreadName
        {
            // _threadName is per thread, so setting ThreadName names only the calling thread;
            // while it is unset, the thread's own Name is used.
            get { return _threadName ?? Thread.CurrentThread.Name; }
            set { _threadName = value; }
        }

        [ThreadStatic]
        private static string _threadName;

        /// <summary>The location of the code that reads this property.</summary>
        public static string CurrentLocation
        {
            // Frames as FrameOf counts them: 0 is FrameOf, 1 LocationOf, 2 this getter, 3 the
            // reader; NoInlining keeps that count true.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocationOf(2); }
        }

        /// <summary>The location of the caller of the method that reads this property.</summary>
        public static string CallersLocation
        {
            // LocationOf(3) reaches one frame further than CurrentLocation does: the method that
            // called the reader.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LocationOf(3); }
        }

        public static string CallersMethod
        {
            // FrameOf(3) without LocationOf: 0 is FrameOf, 1 the getter, 2 the reader, 3 the
            // reader's caller.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return MethodOf(FrameOf(3)); }
        }

        public static string CallersFile
        {
            // Without a file name from symbols, this falls back to the Type.Method name.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { StackFrame frame = FrameOf(3); return (null == frame) ? string.Empty : (frame.GetFileName() ?? MethodOf(frame)); }
        }

        public static int CallersLine
        {
            // Gives 0 when there is no frame or the frame has no line information.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { StackFrame frame = FrameOf(3); return (null == frame) ? 0 : frame.GetFileLineNumber(); }
        }

        /// <summary>
        /// The location of the first caller outside the code that reads this property: frames of
        /// the reader's own class and of the nested classes around it are passed over.
        /// </summary>
        public static string FirstOutsideLocationEx
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Skipping one frame drops this getter, so frame 0 is the code that reads the
                // property, and its declaring type is the one passed over.
                StackTrace stack = new StackTrace(1, true);
                StackFrame reader = stack.GetFrame(0);
                Type inside = (null == reader || null == reader.GetMethod()) ? null : reader.GetMethod().DeclaringType;
                for (int i = 1; i < stack.FrameCount; ++i)
                {
                    StackFrame frame = stack.GetFrame(i);
                    MethodBase method = frame.GetMethod();
                    Type type = (null == method) ? null : method.DeclaringType;
                    bool isInside = false;
                    // Compares the frame's type with the reader's type and with the types
                    // enclosing it, stopping at the first type that is not nested.
                    for (Type t = inside; null != t && t.IsNested; t = t.DeclaringType)
                    {
                        if (t == type)
                            isInside = true;
                    }
                    if (!isInside && type != inside)
                        return Location(frame);
                }
                // When every later frame belongs to those types, the reader's own location is
                // returned.
                return Location(reader);
            }
        }

        private static StackFrame FrameOf(int skip)
        {
            // skip counts from FrameOf itself (0).
            StackTrace stack = new StackTrace(skip, true);
            return (stack.FrameCount > 0) ? stack.GetFrame(0) : null;
        }

        private static string LocationOf(int skip)
        {
            // Asks for one frame more than the caller did, to step over LocationOf itself.
            return Location(FrameOf(skip + 1));
        }

        /// <summary>"file(line)" as compilers print it, else "Type.Method" where there are no symbols.</summary>
        private static string Location(StackFrame frame)
        {
            if (null == frame)
                return string.Empty;
            string file = frame.GetFileName();
            int line = frame.GetFileLineNumber();
            // A line of 0 or less also counts as no usable symbols, so the method name is used,
            // e.g. "Scanner.Run" instead of "Scanner.cs(40)".
            if (string.IsNullOrEmpty(file) || line <= 0)
                return MethodOf(frame);
            return string.Format(CultureInfo.InvariantCulture, "{0}({1})", file, line);
        }

        private static string MethodOf(StackFrame frame)
        {
            MethodBase method = (null == frame) ? null : frame.GetMethod();
            if (null == method)
                return string.Empty;
            // Methods without a declaring type give only the method name.
            return (null == method.DeclaringType) ? method.Name : method.DeclaringType.Name + "." + method.Name;
        }

        #endregion

        /// <summary>Hex and text dump of data[offset .. offset+length), 16 bytes a line; empty when there is nothing.</summary>
        public static string DumpBytesBlock(string tag, byte[] data, int offset, int length)
        {
            // An offset at or past the end also returns empty rather than throwing.
            if (null == data || length <= 0 || offset < 0 || offset >= data.Length)
                return string.Empty;
            // Example: with 30 bytes, offset 4 and length 20, end is 24. That gives one line for
            // bytes 4..19 labelled [0000] and one for bytes 20..23 labelled [0010].
            int end = Math.Min(data.Length, offset + length);
            var text = new StringBuilder();
            for (int line = offset; line < end; line += 16)
            {
                if (line > offset)
                    text.Append(Environment.NewLine);
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}[{1:x4}]:", tag, line - offset);
                var chars = new StringBuilder();
                for (int i = line; i < line + 16; ++i)
                {
                    if (i < end)
                    {
                        text.AppendFormat(CultureInfo.InvariantCulture, " {0:x2}", data[i]);
                        // Only printable ASCII from 0x20 to 0x7e is shown as itself; every other
                        // byte becomes '.'.
                        chars.Append((data[i] >= 0x20 && data[i] < 0x7f) ? (char)data[i] : '.');
                    }
                    else
                    {
                        // Three spaces stand for each missing byte, so the text column of a short
                        // last line lines up with the full lines above it.
                        text.Append("   ");
                    }
                }
                text.Append("  ").Append(chars);
            }
            return text.ToString();
        }
    }
}

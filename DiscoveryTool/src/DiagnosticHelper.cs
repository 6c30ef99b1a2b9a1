/*
 * Writes diagnostic text to System.Diagnostics.Trace, with most output gated by command-line
 * switches that are read once and cached in static flags. The location helpers walk a StackTrace
 * built with file info and turn a frame into "file(line)", giving an empty string when no file or
 * line is available. Output methods format with string.Format and, if formatting throws, write a
 * description of the bad call instead of throwing. ReportException captures the caller's location
 * and an optional note, then InternalReportException prints the exception, its parsed stack lines,
 * further frames of the current stack and its inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace DiscoveryTool
{
    internal class DiagnosticHelper
    {
        /// <summary>
        /// Checked alongside the mode switches by WriteLine and DetailedWriteLine; either one being
        /// true lets their output through.
        /// </summary>
        private static bool IsDebugCompile;

        /// <summary>
        /// Frame 0 is this getter, so frame 1 is the method that read the property; GetFileName
        /// gives null when no symbol file is loaded.
        /// </summary>
        public static string CurrentFile
        {
            get
            {
                return new StackTrace(true).GetFrame(1).GetFileName();
            }
        }

        /// <summary>
        /// Frame 0 is AncestorLocation and frame 1 is this getter, so index 2 is the method that
        /// read CurrentLocation.
        /// </summary>
        public static string CurrentLocation
        {
            get
            {
                return AncestorLocation(2); // called-by
            }
        }

        /// <summary>
        /// Index 3 is one level further up: the caller of the method that read this property, e.g.
        /// the code that called ReportException.
        /// </summary>
        public static string CallersLocation
        {
            get
            {
                return AncestorLocation(3);
            }
        }

        private static string AncestorLocation(int ancestor)
        {
            if (ancestor < 1)
                ancestor = 1;

            var stackTrace = new StackTrace(true);
            if (ancestor >= stackTrace.FrameCount)
                return string.Empty;

            var stackFrame = stackTrace.GetFrame(ancestor);
            var file = stackFrame.GetFileName();
            var line = stackFrame.GetFileLineNumber();

            if (string.IsNullOrEmpty(file) || 0 >= line)
                return string.Empty;

            return string.Format("{0}({1})", file, line);
        }

        /// <summary>
        /// Writes whatever the mode switches say. If formatting throws, for example "{1}" with one
        /// argument or a null format, the message becomes a two-part report instead. The "2nd" part
        /// gives this method's own location and the exception; the "1st" part gives the caller's
        /// location, the raw format, and the argument count or "null".
        /// </summary>
        internal static void AlwaysWriteLine(string format, params object[] varArgs)
        {
            var outputMessage = string.Empty;
            try
            {
                 outputMessage = string.Format(format, varArgs);
            }
            catch (Exception e)
            {
                outputMessage = CurrentLocation + ": 2nd: ";
                outputMessage += e.GetType().Name + ": " + e.Message;
                outputMessage += Environment.NewLine;
                outputMessage += CallersLocation + ": 1st: WriteLine improper arguments.";
                outputMessage += Environment.NewLine;
                outputMessage += "\t.Fmt: ";
                outputMessage += format;
                outputMessage += "\t.#[]: ";
                outputMessage += varArgs == null ? "null" : varArgs.Count().ToString(CultureInfo.InvariantCulture);
            }
            Trace.WriteLine(outputMessage);
        }

        private static string[] StackTraceLocations(Exception ex)
        {
            var locations = new List<string>();
            var lines = ex.StackTrace.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var inLoc = line.IndexOf(" in ", StringComparison.Ordinal);
                var lineLoc = line.IndexOf(":line ", StringComparison.Ordinal);
                if (inLoc > 0 && lineLoc > 0)
                {
                    var file = line.Substring(inLoc + 4, lineLoc - inLoc - 4);
                    var lineNum = int.Parse(line.Substring(lineLoc + 6));
                    locations.Add(string.Format("{0}({1})", file, lineNum));
                }
            }

            return locations.ToArray();
        }

        private static string[] StackTraceLocationLines(Exception ex)
        {
            var locations = new List<string>();
            var lines = ex.StackTrace.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var inLoc = line.IndexOf(" in ", StringComparison.Ordinal);
                var lineLoc = line.IndexOf(":line ", StringComparison.Ordinal);
                if (inLoc > 0 && lineLoc > 0)
                {
                    var file = line.Substring(inLoc + 4, lineLoc - inLoc - 4);
                    var lineNum = int.Parse(line.Substring(lineLoc + 6));
                    var stmt = string.Empty;
                    var eLoc = line.IndexOf(" at ");
                    if (eLoc >= 0)
                    {
                        eLoc += 4;
                        stmt = line.Substring(eLoc, inLoc - eLoc);
                    }
                    locations.Add(string.Format("{0}({1}): {2}", file, lineNum, stmt));
                }
            }

            return locations.ToArray();
        }

        /// <summary>
        /// Reports with no note; the location is the code that called this overload.
        /// </summary>
        public static void ReportException(Exception ex)
        {
            InternalReportException(CallersLocation, ex, string.Empty);
        }

        /// <summary>
        /// The note is prefixed with the name of the method at frame 1, which is the caller of this
        /// method. An empty format leaves the note empty, so no note line is written. With no
        /// arguments the format is used verbatim, so braces in it cannot cause a failure.
        /// </summary>
        public static void ReportException(Exception ex, string format, params object[] varArgs)
        {
            var note = string.Empty;
            var myLocation = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(format))
                {
                    var st = new StackTrace(true);
                    var frame = st.GetFrame(2);
                    var method = frame.GetMethod();
                    note = method.Name + ": ";

                    frame = st.GetFrame(1);
                    method = frame.GetMethod();
                    note = method.Name + ": ";

                    if ((varArgs == null) || (varArgs.Length == 0))
                    {
                        note += format;
                    }
                    else
                    {
                        // Captured before formatting so the catch block can name this method's
                        // location if string.Format throws.
                        myLocation = CurrentLocation;
                        note += string.Format(format, varArgs);
                    }
                }
            }
            catch (Exception e)
            {
                // On a formatting failure the note is replaced by a report of the raw format, the
                // argument count and the exception, and the original exception is still reported
                // below.
                note = "1st: ReportException improper arguments.";
                note += Environment.NewLine;
                note += "\t.Fmt: ";
                note += format;
                note += "\t.#[]: ";
                note += varArgs == null ? "null" : varArgs.Count().ToString(CultureInfo.InvariantCulture);
                note += Environment.NewLine;
                note += myLocation + ": 2nd: ";
                note += e.GetType().Name + ": " + e.Message;
            }

            InternalReportException(CallersLocation, ex, note);
        }

        /// <summary>
        /// Writes in a fixed order: the note line, then the exception's type and message, its
        /// parsed stack lines, further frames of the current call stack, and finally the
        /// inner-exception chain. When ex is null, only the note is written.
        /// </summary>
        private static void InternalReportException(string location, Exception ex, string note)
        {
            if (!string.IsNullOrEmpty(note))
            {
                AlwaysWriteLine("{0}: exception: {1}", location, note);
            }
            if (null != ex)
            {
                AlwaysWriteLine("{0}: {1}: {2}", location, ex.GetType().Name, ex.Message);
                foreach (var line in StackTraceLocationLines(ex))
                {
                    AlwaysWriteLine("  {0}", line);
                }

                // Frame 0 is AncestorLocation, 1 this method, 2 ReportException, and 3 its caller,
                // which is already given as location. The walk therefore starts at 4 and goes up
                // until a frame has no file or line, or the stack ends.
                for (var i = 4; ; ++i)
                {
                    var s = AncestorLocation(i);
                    if (string.IsNullOrEmpty(s))
                        break;
                    if (!string.IsNullOrEmpty(s) && string.Compare("(0)", s) != 0)
                        AlwaysWriteLine("    {0}: {1}: {2}", s, ex.GetType().Name, ex.Message);
                }

                // Each inner exception adds only its type and message, indented, with no stack
                // lines of its own.
                var innerEx = ex.InnerException;
                while (innerEx != null)
                {
                    AlwaysWriteLine("  {0}: {1}", innerEx.GetType().Name, innerEx.Message);
                    innerEx = innerEx.InnerException;
                }
            }
        }

        private static bool _advancedMode;
        private static bool _advancedModeSet;
        /// <summary>
        /// Writes only when -diag or /diag was given or IsDebugCompile is true.
        /// </summary>
        public static void WriteLine(string outputMessage)
        {
            if (IsAdvancedMode() || IsDebugCompile)
            {
                Trace.WriteLine(outputMessage);
            }
        }

        /// <summary>
        /// Formatting is skipped entirely when output is gated off. Otherwise it uses the same
        /// failure report as AlwaysWriteLine.
        /// </summary>
        public static void WriteLine(string format, params object[] varArgs)
        {
            if (IsAdvancedMode() || IsDebugCompile)
            {
                var outputMessage = string.Empty;
                try
                {
                    outputMessage = string.Format(format, varArgs);
                }
                catch (Exception e)
                {
                    outputMessage = CurrentLocation + ": 2nd: ";
                    outputMessage += e.GetType().Name + ": " + e.Message;
                    outputMessage += Environment.NewLine;
                    outputMessage += CallersLocation + ": 1st: WriteLine improper arguments.";
                    outputMessage += Environment.NewLine;
                    outputMessage += "\t.Fmt: ";
                    outputMessage += format;
                    outputMessage += "\t.#[]: ";
                    outputMessage += varArgs == null ? "null" : varArgs.Count().ToString(CultureInfo.InvariantCulture);
                }
                Trace.WriteLine(outputMessage);
            }
        }

        /// <summary>
        /// These fields cache IsDebugMode. DetailedWriteLine is gated by IsUberDiagnosticsMode, not
        /// by these fields.
        /// </summary>
        private static bool _isDebugMode;
        private static bool _isDebugModeeSet;
        /// <summary>
        /// Writes only when -extraTraces or /extraTraces was given or IsDebugCompile is true.
        /// </summary>
        public static void DetailedWriteLine(string outputMessage)
        {
            if (IsUberDiagnosticsMode() || IsDebugCompile)
            {
                Trace.WriteLine(outputMessage);
            }
        }

        /// <summary>
        /// Checks IsDebugCompile first, so when it is true the switch scan is not triggered here.
        /// </summary>
        public static void DetailedWriteLine(string format, params object[] varArgs)
        {
            if (IsDebugCompile || IsUberDiagnosticsMode())
            {
                var outputMessage = string.Empty;
                try
                {
                    outputMessage = string.Format(format, varArgs);
                }
                catch (Exception e)
                {
                    outputMessage = CurrentLocation + ": 2nd: ";
                    outputMessage += e.GetType().Name + ": " + e.Message;
                    outputMessage += Environment.NewLine;
                    outputMessage += CallersLocation + ": 1st: DetailedWriteLine improper arguments.";
                    outputMessage += Environment.NewLine;
                    outputMessage += "\t.Fmt: ";
                    outputMessage += format;
                    outputMessage += "\t.#[]: ";
                    outputMessage += varArgs == null ? "null" : varArgs.Count().ToString(CultureInfo.InvariantCulture);
                }
                Trace.WriteLine(outputMessage);
            }
        }

        public static bool IsStandaloneMode()
        {
            return Program.IsRunningStandalone;
        }

        /// <summary>
        /// Scans the command line once and caches the result. Matching ignores case, so "-DIAG"
        /// counts, and Environment.GetCommandLineArgs includes the program path as element 0. If
        /// the scan throws, the error goes through ReportException, which writes via
        /// AlwaysWriteLine and never calls back here. The set flag is still raised, so the scan is
        /// not repeated.
        /// </summary>
        public static bool IsAdvancedMode()
        {
            if (false == _advancedModeSet)
            {
                try
                {
                    var args = Environment.GetCommandLineArgs();

                    foreach (var arg in args)
                    {
                        if (arg.Equals("-diag", StringComparison.OrdinalIgnoreCase) ||
                            arg.Equals("/diag", StringComparison.OrdinalIgnoreCase))
                        {
                            _advancedMode = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
                _advancedModeSet = true;
            }
            return _advancedMode;
        }

        /// <summary>
        /// Same cached scan as IsAdvancedMode, but only the dash form "-debugMode" is recognised.
        /// </summary>
        public static bool IsDebugMode()
        {
            if (false == _isDebugModeeSet)
            {
                try
                {
                    var args = Environment.GetCommandLineArgs();

                    foreach (var arg in args)
                    {
                        if (arg.Equals("-debugMode", StringComparison.OrdinalIgnoreCase))
                        {
                            _isDebugMode = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
                _isDebugModeeSet = true;
            }
            return _isDebugMode;
        }

        private static bool _uberTracingdMode;
        private static bool _uberTracingdModeSet;
        /// <summary>
        /// Same cached scan, accepting "-extraTraces" or "/extraTraces" in any case; it gates
        /// DetailedWriteLine.
        /// </summary>
        public static bool IsUberDiagnosticsMode()
        {
            if (false == _uberTracingdModeSet)
            {
                try
                {
                    var args = Environment.GetCommandLineArgs();

                    foreach (var arg in args)
                    {
                        if (arg.Equals("-extraTraces", StringComparison.OrdinalIgnoreCase) ||
                            arg.Equals("/extraTraces", StringComparison.OrdinalIgnoreCase))
                        {
                            _uberTracingdMode = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
                _uberTracingdModeSet = true;
            }
            return _uberTracingdMode;
        }
    }
}

// Stand-in for the Jallavik CMS (host program): the log writer, to Console.Error.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Jallavik.Cms.Instrumentation
{
    public interface ILogWriter
    {
        void WriteError(Exception exception);
        void WriteError(string message);
        void WriteWarning(string message);
        void WriteInfo(string message);
        void WriteVerbose(string message);
    }

    public class LogWriter : ILogWriter
    {
        public void WriteError(Exception exception) => Log.Write("Error", exception.ToString());
        public void WriteError(string message) => Log.Write("Error", message);
        public void WriteWarning(string message) => Log.Write("Warning", message);
        public void WriteInfo(string message) => Log.Write("Info", message);
        public void WriteVerbose(string message) => Log.Write("Verbose", message);
    }

    public static class Log
    {
        public static void WriteInfo(string message) => Write("Info", message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteStartMethod() => Write("Verbose", "Start " + Caller());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteEndMethod() => Write("Verbose", "End " + Caller());

        internal static void Write(string level, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Caller()
        {
            var method = new StackFrame(2).GetMethod();
            return method == null ? "?" : method.DeclaringType?.Name + "." + method.Name;
        }
    }
}

/*
 * Forwards ILogger calls to the injected log writer, sending each level to its matching write
 * method. Text is prefixed as class.method, e.g. Error("Indexer", "Run", "failed") writes
 * "Indexer.Run: failed".
 */
using System;
using HC = Jallavik.Cms.Instrumentation;

namespace Jallavik.Cms.Find.Logging
{
    public class Logger : ILogger
    {
        private readonly HC.ILogWriter logWriter;

        public Logger(HC.ILogWriter logWriter)
        {
            this.logWriter = logWriter;
        }

        public void Error(String cls, String method, String message)
        {
            this.logWriter.WriteError(String.Format("{0}.{1}: {2}", cls, method, message));
        }

        public void Error(Exception ex)
        {
            // Exceptions go to the writer as they are, with no class or method prefix.
            this.logWriter.WriteError(ex);
        }

        public void Warning(String cls, String method, String message)
        {
            this.logWriter.WriteWarning(String.Format("{0}.{1}: {2}", cls, method, message));
        }

        public void Information(String cls, String method, String message)
        {
            this.logWriter.WriteInfo(String.Format("{0}.{1}: {2}", cls, method, message));
        }

        public void Verbose(String cls, String method, String message)
        {
            this.logWriter.WriteVerbose(String.Format("{0}.{1}: {2}", cls, method, message));
        }
    }
}

/*
 * Implements ILogger with empty methods, so every log call is discarded; it can be passed wherever
 * a logger is required but no output is wanted.
 */
using System;

namespace Jallavik.Cms.Find.Logging
{
    public class NullLogger : ILogger
    {
        public void Error(string cls, string method, string message)
        {

        }

        public void Error(Exception exception)
        {
        }

        public void Warning(string cls, string method, string message)
        {

        }

        public void Information(string cls, string method, string message)
        {

        }

        public void Verbose(string cls, string method, string message)
        {

        }
    }
}

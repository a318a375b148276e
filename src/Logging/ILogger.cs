/*
 * Logging surface used by the handlers: messages tagged with class and method names at four
 * levels, plus whole exceptions.
 */
using System;

namespace Jallavik.Cms.Find.Logging
{
    public interface ILogger
    {
        void Error(string cls, string method, string message);

        void Error(Exception exception);

        void Warning(string cls, string method, string message);

        void Information(string cls, string method, string message);

        void Verbose(string cls, string method, string message);
    }
}

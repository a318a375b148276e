/*
 * Extension on any object that returns the current time in UTC; the receiver itself is never used.
 */
using System;

namespace Jallavik.Cms.Find.Models
{
    public static class ModelExtensions
    {
        public static DateTime Timestamp(this object obj)
        {
            return DateTime.Now.ToUniversalTime();
        }
    }
}

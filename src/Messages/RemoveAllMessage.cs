/*
 * Remove-everything message; it stamps its creation time in UTC.
 */
using System;

namespace Jallavik.Cms.Find.Messages
{
    public class RemoveAllMessage
    {
        public RemoveAllMessage()
        {
            MessageTime = DateTime.Now.ToUniversalTime();
        }

        public DateTime MessageTime { get; private set; }
    }
}

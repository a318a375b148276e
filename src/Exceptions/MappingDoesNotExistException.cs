using System;

namespace Jallavik.Cms.Find.Exceptions
{
    /// <summary>
    /// Occurs when a mapping does not exist
    /// </summary>
    public class MappingDoesNotExistException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDoesNotExistException"/> class.
        /// </summary>
        public MappingDoesNotExistException()
            : base()
        {
        }
    }
}

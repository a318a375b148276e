using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Mapping;

namespace Jallavik.Cms.Find.Processors
{
    /// <summary>
    /// Abstract base class for content processors.
    /// Implements Chain of Responsibility design pattern.
    /// </summary>
    /// <remarks>Loosely based on Dr. Dobb's Extreme Exception Handling:
    /// http://www.drdobbs.com/cpp/extreme-exception-handling/184401962 </remarks>
    public abstract class ContentProcessor : IContentProcessor
    {
        private IContentProcessor successor = null;

        /// <summary>
        /// Performs processing for the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        public abstract void Process(ContentData content);

        /// <summary>
        /// Gets the next qualified subclass to perform processing for the specified content.
        /// </summary>
        protected IContentProcessor Next
        {
            // Never returns null, so subclasses can call Next.Process unconditionally. A new null
            // object is created on each read while no successor is set.
            get { return successor ?? new NullContentProcessor(); }
        }

        /// <summary>
        /// Sets the successor of this instance to the specified instance.
        /// </summary>
        /// <param name="successor">The instance to set as successor.</param>
        /// <returns>The successor instance.</returns>
        public IContentProcessor SetNext(IContentProcessor successor)
        {
            this.successor = successor;
            // Returns the argument, so calls can be chained as a.SetNext(b).SetNext(c).
            return successor;
        }
    }
}

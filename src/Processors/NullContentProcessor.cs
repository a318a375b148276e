namespace Jallavik.Cms.Find.Processors
{
    /// <summary>
    /// Implementation of the Null Object Pattern for the <see cref="IContentProcessor"/> interface.
    /// </summary>
    public class NullContentProcessor : IContentProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullContentProcessor"/> class.
        /// </summary>
        public NullContentProcessor()
        {
        }

        /// <summary>
        /// Processes the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        public void Process(ContentData content)
        {
            // Do nothing.
        }
        /// <summary>
        /// Sets the successor of this processor.
        /// </summary>
        /// <param name="nextProcessor">The processor to be the successor</param>
        /// <returns>The provided next processor</returns>
        public IContentProcessor SetNext(IContentProcessor nextProcessor)
        {
            // Nothing is stored, so no successor is ever linked. The argument is returned so
            // chained SetNext calls still continue on it.
            return nextProcessor;
        }
    }
}

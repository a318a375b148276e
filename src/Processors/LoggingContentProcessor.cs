using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Processors
{
    /// <summary>
    /// Content processor that performs logging on processor input and output.
    /// </summary>
    /// <remarks>
    /// Implements the Decorator pattern and may be used with the 
    /// <see cref="ContentProcessorChainBuilder"/>.
    /// </remarks>
    public class LoggingContentProcessor : ContentProcessor
    {
        private readonly ILogger logger;
        private readonly IContentProcessor processor;
        private readonly string processorName;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingContentProcessor"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="processor">The processor to decorate with logging.</param>
        /// <param name="processorName">The simple name of the processor.</param>
        public LoggingContentProcessor(ILogger logger, IContentProcessor processor, string processorName)
        {
            this.logger = logger;
            this.processor = processor;
            this.processorName = processorName;
        }

        /// <summary>
        /// Performs logging on the input and output of process method of the decorated processor.
        /// </summary>
        /// <param name="content">The content to process.</param>
        public override void Process(ContentData content)
        {
            // Null content is still passed to the wrapped processor; only the log text changes.
            if (content == null)
            {
                logger.Information(processorName, "Process", "Begin: null content");
            }
            else
            {
                logger.Information(processorName, "Process", string.Format("Begin: ID: {0} LanguageID: {1}", content.Id, content.LanguageId));
            }

            // If the wrapped processor throws, no End line is written, so a Begin without a
            // matching End points to an exception or a call still running.
            processor.Process(content);

            // Content is read again after processing, so the End line shows any Id or LanguageId
            // the processor changed.
            if (content == null)
            {
                logger.Information(processorName, "Process", "End: null content");
            }
            else
            {
                logger.Information(processorName, "Process", string.Format("End: ID: {0} LanguageID: {1}", content.Id, content.LanguageId));
            }
        }
    }
}

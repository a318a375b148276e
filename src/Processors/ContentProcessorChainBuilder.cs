using Jallavik.Cms.Find.Logging;

namespace Jallavik.Cms.Find.Processors
{
    /// <summary>
    /// Builder pattern for creating content processor chains.
    /// </summary>
    public class ContentProcessorChainBuilder
    {
        private readonly ILogger logger;
        private IContentProcessor lastProcessor = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentProcessorChainBuilder"/> class.
        /// </summary>
        /// <param name="logger">The logger to use for chain logging.</param>
        public ContentProcessorChainBuilder(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Gets the constructed content processor chain.
        /// </summary>
        public IContentProcessor Chain
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds a content processor to the chain
        /// </summary>
        /// <param name="processor">The processor to add.</param>
        /// <returns>The builder instance.</returns>
        public ContentProcessorChainBuilder AddProcessor(IContentProcessor processor)
        {
            // Decorate the processor with logging functionality.
            IContentProcessor decorated = DecorateProcessor(processor);

            // If chain is null, make this processor the chain.
            if (Chain == null)
            {
                // The first processor added becomes the head, and every later one hangs off it.
                Chain = decorated;
            }

            // Otherwise, add this processor to the chain.
            else
            {
                // lastProcessor is set on every call, so it is non-null whenever Chain already
                // exists.
                lastProcessor.SetNext(decorated);
            }

            // Keeps the undecorated processor, so the next addition is linked through its own
            // SetNext rather than the logging wrapper's.
            lastProcessor = processor;
            // Return this instance to facilitate fluent builder API
            return this;
        }

        /// <summary>
        /// Decorates the specified processor with information for logging.
        /// </summary>
        /// <param name="processor">The processor to decorate.</param>
        /// <returns>A new decorated processor that wraps the specified processor.</returns>
        private IContentProcessor DecorateProcessor(IContentProcessor processor)
        {
            // The label is the wrapped processor's own type name, not the wrapper's.
            return new LoggingContentProcessor(logger, processor, processor.GetType().Name);
        }
    }
}

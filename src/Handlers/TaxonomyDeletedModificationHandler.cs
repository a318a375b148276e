/*
 * Handles a deleted category by crawling it with a category crawler. For each category id, the
 * crawler's content source loads that category's content from the find content repository and
 * turns each item into a ContentId from its id and language. Every resulting id is then sent
 * through the content change trigger as an update.
 */
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;
using System.Linq;

namespace Jallavik.Cms.Find.Handlers
{
    using Jallavik.Cms.Find.Models;
    public class TaxonomyDeletedModificationHandler : IMessageHandler<TaxonomyDeletedMessage>
    {
        private readonly ContentChangeTrigger contentChangeTrigger;
        private readonly IFindContentRepository contentRepository;
        private readonly ILogger logger;
        private readonly CmsTaxonomyCrawler crawler;

        public TaxonomyDeletedModificationHandler(ContentChangeTrigger contentChangeTrigger, IFindContentRepository contentRepository, ILogger logger = null)
        {
            this.contentChangeTrigger = contentChangeTrigger;
            this.contentRepository = contentRepository;
            this.logger = logger ?? new NullLogger();
            // One crawler is created per handler and reused for every message.
            this.crawler = new CmsTaxonomyCrawler();
        }

        public void Handle(TaxonomyDeletedMessage message)
        {
            logger.Information(nameof(TaxonomyDeletedModificationHandler), nameof(Handle), "TaxonomyDeletedMessage: ID " + message.Category);

            crawler.Crawl(message.Category)
                .TraverseContentWith(categoryId => contentRepository.GetByCategory(categoryId).Select(CreateContentId))
                .HandleContent(contentId => contentChangeTrigger.Update(contentId))
                .LogWith(logger)
                .Start();
        }

        private ContentId CreateContentId(Content content)
        {
            // The ContentId pairs id with language, so each language version is updated
            // separately.
            return ContentId.Create(content.Id, content.Language);
        }
    }
}

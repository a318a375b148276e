using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;
using System.Linq;

namespace Jallavik.Cms.Find.Handlers
{
    /// <summary>
    /// Crawls a category and the categories below it, updating all content found. Each category
    /// visited is added or updated to match the message.
    /// </summary>
    public class TaxonomyUpdatedModificationHandler : IMessageHandler<TaxonomyAddedMessage>, IMessageHandler<TaxonomyUpdatedMessage>
    {
        private ContentChangeTrigger contentChangeTrigger;
        private TaxonomyChangeTrigger taxonomyChangeTrigger;
        private IJallavikContentRepository contentRepository;
        private IJallavikTaxonomyRepository taxonomyRepository;
        private ILogger logger;

        public TaxonomyUpdatedModificationHandler(ContentChangeTrigger contentChangeTrigger, TaxonomyChangeTrigger taxonomyChangeTrigger, IJallavikContentRepository contentRepository, IJallavikTaxonomyRepository taxonomyRepository, ILogger logger = null)
        {
            this.contentChangeTrigger = contentChangeTrigger;
            this.taxonomyChangeTrigger = taxonomyChangeTrigger;
            this.contentRepository = contentRepository;
            this.taxonomyRepository = taxonomyRepository;
            this.logger = logger ?? new NullLogger();
        }

        public void Handle(TaxonomyAddedMessage message)
        {
            logger.Information(nameof(TaxonomyUpdatedModificationHandler), nameof(Handle), $"TaxonomyAddedMessage: ID: {message.Category}");

            // Only ids above zero are crawled. Ids of zero or below are logged and then ignored,
            // whereas the update handler has no such check.
            if (message.Category.Id > 0)
            {
                var crawler = new CmsTaxonomyCrawler();
                crawler.Crawl(message.Category)
                        .TraverseContentWith(
                            category => contentRepository
                                          .GetByCategory(category)
                                          .Select(content => new ContentId(content.Id.ToString(), content.LanguageId)))
                        .TraverseCategoriesWith(
                            parentCategory => taxonomyRepository
                                            .GetChildren(parentCategory)
                                            .Select(childCategory => new TaxonomyId(childCategory.Id)))
                        .HandleContent(content => contentChangeTrigger.Update(content))
                        .HandleCategory(category => taxonomyChangeTrigger.Add(category))
                        .LogWith(logger)
                        .Start();
            }
        }

        public void Handle(TaxonomyUpdatedMessage message)
        {
            logger.Information(nameof(TaxonomyUpdatedModificationHandler), nameof(Handle), $"TaxonomyUpdatedMessage: ID: {message.Category}");

            var crawler = new CmsTaxonomyCrawler();
            // This is the same crawl as for added categories, without the id check, and categories
            // are sent as updated.
            crawler.Crawl(message.Category)
                    .TraverseContentWith(
                        category => contentRepository
                                      .GetByCategory(category)
                                      .Select(content => new ContentId(content.Id.ToString(), content.LanguageId)))
                    .TraverseCategoriesWith(
                        parentCategory => taxonomyRepository
                                        .GetChildren(parentCategory)
                                        .Select(childCategory => new TaxonomyId(childCategory.Id)))
                    .HandleContent(content => contentChangeTrigger.Update(content))
                    .HandleCategory(category => taxonomyChangeTrigger.Update(category))
                    .LogWith(logger)
                    .Start();
        }
    }
}

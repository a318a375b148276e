/*
 * Configures and runs one level of a category crawl. Fluent setters store a starting category, the
 * functions that list a category's content and its child categories, the two handlers, and a
 * logger. Start gives the starting category's content to the content handler first, then its
 * direct child categories to the category handler. Each call is logged first. Deeper levels are
 * reached only if the category handler starts another crawl.
 */
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using System;
using System.Collections.Generic;

namespace Jallavik.Cms.Find
{
    public class TaxonomyCrawlBuilder
    {
        private TaxonomyId startingPoint;
        private Action<ContentId> handleContent;
        private Action<TaxonomyId> handleCategory;
        /// <summary>
        /// Defaults to a NullLogger, so logging is optional. Passing null to LogWith makes every
        /// handler call throw.
        /// </summary>
        private ILogger logger;
        private Func<TaxonomyId, IEnumerable<ContentId>> getContentByCategory;
        private Func<TaxonomyId, IEnumerable<TaxonomyId>> getChildrenByCategory;

        public TaxonomyCrawlBuilder()
        {
            logger = new NullLogger();
        }

        public TaxonomyCrawlBuilder StartAt(TaxonomyId identifier)
        {
            this.startingPoint = identifier;
            return this;
        }

        public TaxonomyCrawlBuilder TraverseContentWith(Func<TaxonomyId, IEnumerable<ContentId>> getContentByCategory)
        {
            this.getContentByCategory = getContentByCategory;
            return this;
        }

        public TaxonomyCrawlBuilder TraverseCategoriesWith(Func<TaxonomyId, IEnumerable<TaxonomyId>> getChildrenByCategory)
        {
            this.getChildrenByCategory = getChildrenByCategory;
            return this;
        }

        public TaxonomyCrawlBuilder LogWith(ILogger logger)
        {
            this.logger = logger;
            return this;
        }

        public TaxonomyCrawlBuilder HandleContent(Action<ContentId> callback)
        {
            handleContent = callback;
            return this;
        }

        public TaxonomyCrawlBuilder HandleCategory(Action<TaxonomyId> callback)
        {
            handleCategory = callback;
            return this;
        }

        /// <summary>
        /// Each phase runs only when its handler is set. A phase with a handler but no traversal
        /// function throws. Content is always handled before child categories.
        /// </summary>
        public void Start()
        {
            if (CanHandleContent())
            {
                foreach (var contentItem in this.getContentByCategory(startingPoint))
                {
                    InvokeHandler(contentItem);
                }
            }

            if (CanHandleCategories())
            {
                foreach (var childCategory in this.getChildrenByCategory(startingPoint))
                {
                    InvokeHandler(childCategory);
                }
            }
        }

        /// <summary>
        /// A missing handler switches off its phase of Start.
        /// </summary>
        bool CanHandleCategories()
        {
            return handleCategory != null;
        }

        bool CanHandleContent()
        {
            return handleContent != null;
        }

        void InvokeHandler(ContentId identifier)
        {
            logger.Information("TaxonomyCrawlBuilder", "InvokeHandler", "ContentData: " + identifier);
            handleContent(identifier);
        }

        void InvokeHandler(TaxonomyId identifier)
        {
            // Only the numeric Id goes into the log message, not the whole identifier.
            logger.Information("TaxonomyCrawlBuilder", "InvokeHandler", "TaxonomyData: ID " + identifier.Id);
            handleCategory(identifier);
        }
    }
}

/*
 * Picks out page-builder items whose text contains a marker and that were modified at most ten
 * minutes ago. Instead of indexing them, it reports an update for the item to the content change
 * trigger. Everything else, null included, is handed to Next.
 */
using System;
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Triggers;

namespace Jallavik.Cms.Find.Processors
{
    public class RawPageBuilderContentProcessor : ContentProcessor
    {
        private ContentChangeTrigger contentChangeTrigger;

        public RawPageBuilderContentProcessor(ContentChangeTrigger contentChangeTrigger)
        {
            this.contentChangeTrigger = contentChangeTrigger;
        }

        protected bool CanProcess(ContentData cmsContentData)
        {
            return cmsContentData != null 
                && cmsContentData.Type == Convert.ToInt32(EkEnumeration.CMSContentType.Content)
                && cmsContentData.SubType == EkEnumeration.CMSContentSubtype.PageBuilderData && !HasPageBeenScraped(cmsContentData) && ShouldTryToScrape(cmsContentData);
        }

        public override void Process(ContentData cmsContentData)
        {
            if (CanProcess(cmsContentData))
            {
                contentChangeTrigger.Update(ContentId.Create(cmsContentData.Id.ToString(), cmsContentData.LanguageId));
            }
            else
            {
                Next.Process(cmsContentData);
            }
        }

        private bool HasPageBeenScraped(ContentData cmsContentData)
        {
            // True when the text lacks the marker made by concatenating Id, language id and title,
            // e.g. 42, 1033 and "Home" give "421033Home"; CanProcess negates this.
            return !cmsContentData.Text.Contains(cmsContentData.Id + cmsContentData.LanguageId.ToString() + cmsContentData.Title);
        }

        private bool ShouldTryToScrape(ContentData cmsContentData)
        {
            // Compared with DateTime.Now: an item modified at 12:00 qualifies through 12:10.
            return cmsContentData.DateModified.AddMinutes(10) >= DateTime.Now;
        }
    }
}

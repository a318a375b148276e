/*
 * Fills a search-index content model from a CMS content record. It copies scalar fields directly
 * and looks up related data through three injected repositories: the folder by folder id, the
 * categories by content id and language, and the tags by object id. Each lookup result is turned
 * into model objects by its own adapter, which this class creates itself. The page builder and
 * smart form adapters wrap this class and add their type-specific fields afterwards.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using System;
using System.Collections.Generic;
using Models = Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class ContentAdapter
    {
        private readonly FolderAdapter folderAdapter;
        private readonly TaxonomyAdapter taxonomyAdapter;
        private readonly IJallavikFolderRepository folderRepository;
        private readonly IJallavikTaxonomyRepository taxonomyRepository;
        private readonly TagAdapter tagAdapter;
        private readonly IJallavikTagRepository tagRepository;

        public ContentAdapter(
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            IJallavikTagRepository tagRepository)
        {
            this.folderAdapter = new FolderAdapter();
            this.taxonomyAdapter = new TaxonomyAdapter();
            this.folderRepository = folderRepository;
            this.taxonomyRepository = taxonomyRepository;
            this.tagRepository = tagRepository;
            this.tagAdapter = new TagAdapter();
        }

        /// <summary>
        /// Writes into the instance it is given and returns that same instance, so callers keep the
        /// concrete type T. It makes three repository calls per item: one for the folder, one for
        /// the categories and one for the tags.
        /// </summary>
        public T Adapt<T>(ContentData contentData, T content) where T : Models.Content
        {
            content.Id = contentData.Id.ToString();
            content.Language = contentData.LanguageId;
            content.Title = contentData.Title;
            content.Summary = contentData.Teaser;
            content.Body = contentData.Html;
            content.CreationDate = contentData.DateCreated;
            content.ModificationDate = contentData.DateModified;
            content.Quicklink = contentData.Quicklink;
            content.EndDate = contentData.ExpireDate;
            content.EndDateAction = (EndDateAction)contentData.EndDateActionType;
            content.ContentType = contentData.Type;
            content.ContentSubType = Convert.ToInt32(contentData.SubType);
            // IdFilter holds the same id as Id, converted to decimal, because Id is stored as a
            // string.
            content.IdFilter = Convert.ToDecimal(contentData.Id);
            content.IsPrivate = contentData.IsPrivate;
            // A missing go-live date becomes DateTime.MinValue instead of null.
            content.GoLiveDate = (contentData.GoLiveDate.HasValue) ? contentData.GoLiveDate.GetValueOrDefault() : DateTime.MinValue;

            // FullName puts the last name first: the last name, one space, then the first name.
            content.Editor = new Author
            {
                FirstName = contentData.EditorFirstName,
                LastName = contentData.EditorLastName,
                FullName = string.Format("{0} {1}", contentData.EditorLastName, contentData.EditorFirstName)
            };

            var folderData = folderRepository.Get(new FolderId(contentData.FolderId));
            content.Folder = folderAdapter.Adapt(folderData);

            // Categories are looked up by both id and language, so each language version of an
            // item can carry its own categories.
            var assignedCategories = taxonomyRepository.GetByContent(ContentId.Create(contentData.Id.ToString(),contentData.LanguageId));
            content.Categories = taxonomyAdapter.Adapt(assignedCategories);

            IEnumerable<TagData> tags=null;
            // Library items take their tags from the library id with the Library object type. All
            // other content takes tags from its content id with the Content object type.
            var libraryContentData = contentData as Models.LibraryContentData;
            if (null != libraryContentData)
            {
                tags = tagRepository.GetTagsByObjectId(ContentId.Create(libraryContentData.LibraryId.ToString(), contentData.LanguageId), EkEnumeration.CMSObjectTypes.Library);
            }
            else
            {
                tags = tagRepository.GetTagsByObjectId(ContentId.Create(contentData.Id.ToString(), contentData.LanguageId), EkEnumeration.CMSObjectTypes.Content);
            }
            content.Tags = tagAdapter.Adapt(tags);
            
            return content;
        }
    }
}

/*
 * Maps a content item onto an UnstructuredContent record. A ContentAdapter built from the folder,
 * taxonomy and tag repositories fills the shared fields. Library items then get their library id
 * copied in twice. The result finally passes through FieldMappingUtility's end-character step.
 */
using System;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Mapping;

namespace Jallavik.Cms.Find
{
    public class UnstructuredContentAdapter
    {
        private readonly ContentAdapter contentAdapter;

        public UnstructuredContentAdapter(IJallavikFolderRepository folderRepository, IJallavikTaxonomyRepository taxonomyRepository, IJallavikTagRepository tagRepository)
        {
            contentAdapter = new ContentAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public UnstructuredContent Adapt(ContentData contentData, UnstructuredContent unstructuredContent)
        {
            UnstructuredContent adaption = this.contentAdapter.Adapt<UnstructuredContent>(contentData, unstructuredContent);

            // The as cast gives null for content that is not LibraryContentData, which skips the
            // library fields.
            LibraryContentData libraryContentData = contentData as LibraryContentData;
            if (libraryContentData != null)
            {
                adaption.LibraryId = libraryContentData.LibraryId;
                // The filter copy holds the id as a decimal; for example, id 42 becomes 42m.
                adaption.LibraryIdFilter = Convert.ToDecimal(libraryContentData.LibraryId);
            }
            FieldMappingUtility.AddEndCharacterToStringProperty(adaption);
            return adaption;
        }
    }
}

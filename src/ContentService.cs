/*
 * Resolves folders and content numbers into lists of ContentId pairs of id string and language. It
 * uses the content repository for items and the folder repository for the folder tree. A folder
 * lookup combines regular content with image library items, and the library items are gathered by
 * walking child folders recursively.
 */
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find
{
    public class ContentService : IContentService
    {
        private IJallavikContentRepository contentRepository;
        private IJallavikFolderRepository folderRepository;

        public ContentService(IJallavikContentRepository contentRepository, IJallavikFolderRepository folderRepository)
        {
            this.contentRepository = contentRepository;
            this.folderRepository = folderRepository;
        }

        /// <summary>
        /// Regular content comes first, then library items; the list from GetContentByFolderId is
        /// extended in place and returned.
        /// </summary>
        public List<ContentId> GetAllContentByFolderId(FolderId folderId)
        {
            var contentIds = GetContentByFolderId(folderId);
            contentIds.AddRange(GetLibraryByFolderId(folderId));
            
            return contentIds;
        }

        /// <summary>
        /// Gives one ContentId for each searchable language version the repository returns for this
        /// number.
        /// </summary>
        public List<ContentId> GetContentById(long contentId)
        {
            return this.contentRepository.Get(contentId).Select(content => new ContentId(content.Id.ToString(), content.LanguageId)).ToList();
        }

        private List<ContentId> GetContentByFolderId(FolderId folderId)
        {
            return contentRepository.GetByFolder(folderId).Select(content => new ContentId(content.Id.ToString(), content.LanguageId)).ToList();
        }

        /// <summary>
        /// Depth-first: this folder's library items come first, then each child's subtree in order.
        /// GetChildren leaves out the folder itself, so a folder recorded as its own parent does
        /// not recurse forever.
        /// </summary>
        private List<ContentId> GetLibraryByFolderId(FolderId folderId)
        {
            var libraryIds = contentRepository.GetLibraryByFolder(folderId).Select(content => new ContentId(content.Id.ToString(), content.LanguageId)).ToList();
            var childrenFolders = folderRepository.GetChildren(folderId).Select(folder => new FolderId(folder.Id)).ToList();

            if (childrenFolders.Any())
            {
                foreach (var childFolder in childrenFolders)
                {
                    libraryIds.AddRange(GetLibraryByFolderId(childFolder));
                }
            }

            return libraryIds;
        }
    }
}

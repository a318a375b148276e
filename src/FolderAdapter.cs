/*
 * Converts a CMS folder record into a search Folder. Its ancestor chain is built by pairing the
 * segments of the name path with those of the id path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class FolderAdapter
    {
        public Folder Adapt(FolderData folderData)
        {
            return new Folder
            {
                Id = folderData.Id,
                Name = folderData.Name,
                Path = folderData.NameWithPath,
                IdPath = folderData.FolderIdWithPath,
                Ancestors = Adapt(folderData.NameWithPath, folderData.FolderIdWithPath), 
                IsPrivate = folderData.PrivateContent
            };
        }

        /// <summary>
        /// Both paths get a leading Root and 0 segment. For example, "/Products/Shoes" with
        /// "/12/34" pairs into Root-0, Products-12 and Shoes-34, then reverses so the folder itself
        /// comes first. Zip stops at the shorter list, and a non-numeric id segment makes
        /// Convert.ToInt64 throw.
        /// </summary>
        private IEnumerable<FolderReference> Adapt(string path, string idPath)
        {
            var names = ("/Root" + path).Split(new[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
            var ids = ("/0" + idPath).Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries).Select(id => Convert.ToInt64(id));
            return names.Zip(ids, CreateFolderReference).Reverse();
        }

        private FolderReference CreateFolderReference(string name, long id)
        {
            return new FolderReference
            {
                Id = id,
                Name = name
            };
        }
    }
}

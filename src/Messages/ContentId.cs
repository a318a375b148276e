/*
 * Identifies a content item by a string id plus a numeric language, with value equality on both
 * parts and an "id_language" text form that the parsing constructor reads back.
 */
using System;

namespace Jallavik.Cms.Find.Messages
{
    public class ContentId
    {
        public ContentId(string contentId, int languageId)
        {
            this.Id = contentId;
            this.Language = languageId;
        }

        /// <summary>
        /// "123_1033" gives Id "123" and Language 1033. Doubled underscores are skipped and parts
        /// after the second are ignored. A missing language throws, and a non-numeric language
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public ContentId(string contentIdWithLanguage)
        {
            var splitIds = contentIdWithLanguage.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);

            this.Id = splitIds[0];

            if (splitIds.Length > 1)
            {
                this.Language = Convert.ToInt32(splitIds[1]);
            }
            else
            {
                throw new Exception("Invalid language");
            }
        }

        public string Id { get; private set; }

        public int Language { get; private set; }

        public static ContentId Create(string contentId, int languageId)
        {
            return new ContentId(contentId, languageId);
        }

        public override string ToString()
        {
            return this.Id + "_" + this.Language;
        }

        public override bool Equals(object obj)
        {
            var contentIdItem = obj as ContentId;

            return contentIdItem != null && 
                contentIdItem.Id == Id && 
                contentIdItem.Language == Language;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^ this.Language.GetHashCode();
        }
    }
}

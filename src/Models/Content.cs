/*
 * Core item model that extends WebContent with identity, language, text, dates, editor, folder,
 * categories, tags, pricing, library and type fields. Asset, CatalogEntry, PageBuilder, SmartForm
 * and UnstructuredContent all derive from it. Author, Folder, FolderReference and
 * DocumentReference are the value shapes it holds. It meets IHaveReferences through its Reference
 * property.
 */
using Jallavik.Cms.Find.Mapping;
using EPiServer.Find;
using EPiServer.Find.Framework;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Models
{
    public class Content : EPiServer.Find.Framework.WebContent, IHaveReferences
    {
        public string Id { get; set; }

        public decimal IdFilter { get; set; }

        public int Language { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public string Body { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModificationDate { get; set; }

        public Author Editor { get; set; }

        public Folder Folder { get; set; }

        public string Quicklink { get; set; }

        /// <summary>
        /// TaxonomyCategory equality uses Path, IdPath and Id but ignores Name, so comparisons over
        /// this sequence treat two categories that differ only in name as the same.
        /// </summary>
        public IEnumerable<TaxonomyCategory> Categories { get; set; }

        public DocumentReference Reference { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// The enum is declared in IHaveReferences.cs and has four values, from NoAction to
        /// RefreshReport.
        /// </summary>
        public EndDateAction EndDateAction { get; set; }

        public string ThumbnailUrl { get; set; }

        public string Sku { get; set; }

        public decimal ListPrice { get; set; }

        public decimal SalePrice { get; set; }

        public string LibraryId { get; set; }

        public decimal LibraryIdFilter { get; set; }

        public int ContentType { get; set; }

        public int ContentSubType { get; set; }

        public bool IsPrivate { get; set; }

        public DateTime GoLiveDate { get; set; }

        public IEnumerable<Tag> Tags { get; set; }
    }

    public class Author
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }
    }

    public class DocumentReference
    {
        public string Id { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as DocumentReference;
            // Only Id is compared, and string == is ordinal and case-sensitive. Two references
            // whose Ids are both null count as equal.
            return other != null && other.Id == this.Id;
        }
    }

    public class Folder
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string IdPath { get; set; }

        public bool IsPrivate { get; set; }

        public IEnumerable<FolderReference> Ancestors { get; set; }
    }

    public class FolderReference
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}

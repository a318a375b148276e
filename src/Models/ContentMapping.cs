/*
 * Flat record with lowercase, prefixed field names. It holds the same kinds of values that Content
 * carries: content id and language, title, summary and description, created and modified dates,
 * author, folder id, name and paths, SKU, list and sale prices, image, quicklink, content type and
 * subtype, and an expiry type and date.
 */
using System;

namespace Jallavik.Cms.Find.Models
{
    public class ContentMapping
    {
        public string ebicontentid { get; set; }
        public int ebicontentlanguage { get; set; }
        public string title { get; set; }
        public string hithighlightedsummary { get; set; }
        public string ebtdescription { get; set; }
        public DateTime ebddatecreated { get; set; }
        public DateTime ebddatemodified { get; set; }
        public string ebtcmsauthor { get; set; }
        public string path { get; set; }
        /// <summary>
        /// The folder id is a long here, the same type as Folder.Id.
        /// </summary>
        public long ebifolderid { get; set; }
        public string ebtfoldername { get; set; }
        public string ebtfolderidpath { get; set; }
        public string ebtfoldernamepath { get; set; }
        public string ebteskunumber { get; set; }
        public decimal ebfelistprice { get; set; }
        public decimal ebfesaleprice { get; set; }
        public string ebteimage { get; set; }
        public string ebtquicklink { get; set; }
        public int ebicontenttype1 { get; set; }
        public int ebicontentsubtype { get; set; }
        public int ebiexpirytype { get; set; }
        public DateTime ebdexpirydate { get; set; }
    }
}

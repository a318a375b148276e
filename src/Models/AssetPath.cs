/*
 * Names a stored asset by three strings: a folder id path, an asset id and an extension. Instances
 * come only from Create, since the constructor is private and the fields are private. Equality
 * compares all three parts, and ToString renders them as a relative file path under a leading "0"
 * folder.
 */
using System;
using System.IO;
using System.Linq;

namespace Jallavik.Cms.Find.Models
{
    public class AssetPath
    {
        private string assetId { get; set; }
        private string assetExt { get; set; }
        private string idPath { get; set; }

        private AssetPath()
        {
        }

        public static AssetPath Create(string idPath, string assetId, string assetExt)
        {
            return new AssetPath()
            {
                idPath = idPath,
                assetId = assetId,
                assetExt = assetExt
            };
        }

        public override bool Equals(object path)
        {
            var other = path as AssetPath;
            return (other != null && this.assetId == other.assetId && this.assetExt == other.assetExt && this.idPath == other.idPath);
        }

        public override int GetHashCode()
        {
            // The hash is taken over the same three fields that Equals compares, so equal paths
            // hash alike.
            return (this.assetId + this.assetExt + this.idPath).GetHashCode();
        }

        public override string ToString()
        {
            // Trimming separators keeps the middle part from being rooted, which would make
            // Path.Combine drop the "0\" prefix. Where the separator is a backslash, idPath
            // "/12/34/", assetId "55" and assetExt "pdf" become "0\12\34\55.pdf".
            return Path.Combine("0\\",
                                this.idPath.Replace('/', Path.DirectorySeparatorChar)
                                           .Trim(Path.DirectorySeparatorChar),
                                string.Concat(this.assetId, ".", this.assetExt));
        }
    }
}

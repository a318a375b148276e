using Jallavik.Cms.Search;
using Jallavik.Cms.Search.Expressions;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jallavik.Cms.Find.Provider
{
    /// <summary>
    /// Represents an EP property name resolver.
    /// </summary>
    public class EpiFindPropertyNameResolver : IPropertyNameResolver
    {
        /// <summary>
        /// Maps EPiFind property categories to their supported abbreviations.
        /// </summary>
        public static readonly IDictionary<PropertyCategory, string> PropertyCategoryMap = new Dictionary<PropertyCategory, string>()
        {
            { PropertyCategory.Boost, "b" },
            { PropertyCategory.Content, "c" },
            { PropertyCategory.Meta, "m" },
            { PropertyCategory.System, "s" },
            { PropertyCategory.External, string.Empty }
        };
        /// <summary>
        /// Maps EPiFind property types to their supported abbreviations.
        /// </summary>
        public static readonly IDictionary<PropertyType, string> PropertyTypeMap = new Dictionary<PropertyType, string>()
        {
            { PropertyType.Boolean, "b" },
            { PropertyType.Date, "d" },
            { PropertyType.Decimal, "f" },
            { PropertyType.Integer, "i" },
            { PropertyType.String, "t" },
            { PropertyType.Unknown, string.Empty }
        };
        /// <summary>
        /// Gets a mapping of indexed property names to their friendly names.
        /// </summary>
        /// <value>A mapping of indexed property names to their friendly names.</value>
        public static readonly IDictionary<string, string> PropertyNameMap = new Dictionary<string, string>()
        {
            { "rank", "score" },
            { "ContentSource", "contentsource" }
        };

        /// <summary>
        /// Matches each run of characters other than ASCII letters and digits, so "Page Title_2"
        /// becomes "PageTitle2" before lowercasing.
        /// </summary>
        private static readonly Regex InvalidPropertyCharacterPattern = new Regex("[^0-9a-zA-Z]+", RegexOptions.Compiled);

        #region Constructor

        /// <summary>
        /// Creates a new instance of the EpiFindPropertyNameResolver class.
        /// </summary>
        public EpiFindPropertyNameResolver() { }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Resolve a property name given its expression type.
        /// </summary>
        /// <param name="name">The name of the property to resolve.</param>
        /// <param name="category">The category of the property to resolve.</param>
        /// <param name="type">The type of the property to resolve.</param>
        /// <returns>The resolved property name.</returns>
        public string Resolve(string name, PropertyCategory category, PropertyType type)
        {
            // Defaults to stripping invalid characters.
            return Resolve(name, category, type, true);
        }

        /// <summary>
        /// Resolve a property name given its expression type.
        /// </summary>
        /// <param name="name">The name of the property to resolve.</param>
        /// <param name="category">The category of the property to resolve.</param>
        /// <param name="type">The type of the property to resolve.</param>
        /// <param name="stripChars">True to strip invalid characters; otherwise, False.</param>
        /// <returns>The resolved property name.</returns>
        public string Resolve(string name, PropertyCategory category, PropertyType type, bool stripChars)
        {
            string abbreviation = string.Empty;

            // External or Unknown gets no prefix at all, not even the leading "e". External with
            // String therefore yields the bare name, not "et".
            if (category == PropertyCategory.External || type == PropertyType.Unknown)
            {
                abbreviation = string.Empty;
            }
            else
            {
                // For example, Content with String gives "ect", so "Main Body" resolves to
                // "ectmainbody". The map indexers throw KeyNotFoundException for an enum value
                // missing from the maps.
                abbreviation = string.Format("e{0}{1}", PropertyCategoryMap[category], PropertyTypeMap[type]);
            }

            return abbreviation + this.CreatePropertyName(name, category, stripChars);
        }

        private string CreatePropertyName(string name, PropertyCategory category, bool stripChars)
        {
            string propertyName;

            // The lookup is case-sensitive and happens before stripping, so "rank" becomes "score"
            // but "Rank" does not. A null name throws here.
            if (PropertyNameMap.ContainsKey(name))
            {
                propertyName = PropertyNameMap[name];
            }
            else
            {
                propertyName = name;
            }

            // External names keep their original characters and case even when stripChars is true.
            if (stripChars && category != PropertyCategory.External)
            {
                // ToLower uses the current culture.
                propertyName = EpiFindPropertyNameResolver.InvalidPropertyCharacterPattern.Replace(propertyName, string.Empty).ToLower();
            }

            return propertyName;
        }
        #endregion // Methods
    }
}

/*
 * Translates search-provider field names into property names and CLR types of the indexed models,
 * and marks model strings and phrases with a trailing end marker. GetFieldNameWithType and
 * GetListObjectSearchFieldByName share a static sub-field table that InitSubFieldMapping builds
 * lazily. A list field first resolves to a property such as Tags, and that name then selects the
 * sub field to search. AddEndCharacterToStringProperty appends the marker through reflection,
 * recursing into nested models and lists, and RemoveEndCharacterToStringProperty strips it from
 * top-level strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace Jallavik.Cms.Find.Mapping
{
    public class FieldMappingUtility
    {
        /// <summary>
        /// Appended after trimmed strings; removal subtracts its two-character length, so "Hello #"
        /// becomes "Hello".
        /// </summary>
        private const String EndCharacter = " #";
        /// <summary>
        /// Keyed by list property name (Categories, Tags); it stays null until InitSubFieldMapping
        /// first runs.
        /// </summary>
        private static Dictionary<string, SubFieldMapping> SubFieldMappings;

        /// <summary>
        /// Checks the tables in turn and returns the first hit with that table's type, e.g.
        /// "ebddatemodified" gives (ModificationDate, DateTime). The discontinued key gives an
        /// empty name with object, and an unknown name gives a null name with object. Keys use the
        /// default comparer and are case-sensitive, so "Title" finds nothing.
        /// </summary>
        public static KeyValuePair<string, Type> GetFieldNameWithType(string providerFieldName)
        {
            #region Preparing data 
            // These tables are rebuilt on every call; both path and ebtquicklink map to Quicklink.
            Dictionary<string, string> stringFieldMappings = new Dictionary<string, string>()
            {
                {"ebicontentlanguage", "Language"},
                {"title", "Title"},
                {"hithighlightedsummary", "Summary"},
                {"path", "Quicklink"},
                {"ebtquicklink", "Quicklink"},
                {"ebtdescription", "Body"},
                {"ebtfolderidpath", "Folder.IdPath"},
                {"taxonomycategory", "Category.Name"},
                {"ebtfoldernamepath", "Folder.Path"},
                {"ebtfoldername", "Folder.Name"},
                {"ebtcmsauthor", "Editor.FullName"}
            };

            Dictionary<string, string> dateTimeFieldMappings = new Dictionary<string, string>()
            {
                { "ebddatemodified", "ModificationDate"},
                { "ebddatecreated", "CreationDate"},
                { "ebdexpirydate", "EndDate"},
                { "ebdgolivedate", "GoLiveDate"}
            };
            Dictionary<string, string> integerFieldMappings = new Dictionary<string, string>()
            {
                {"ebicontenttype1", "ContentType"},
                {"ebicontentsubtype", "ContentSubType"},
                {"ebixmlconfigid", "XmlConfigId"},
                {"ebiexpirytype", "EndDateAction"}
            };

            Dictionary<string, string> booleanFieldMappings = new Dictionary<string, string>()
            {
                {"ebbprivate", "IsPrivate"},
            };

            Dictionary<string, string> longFieldMappings = new Dictionary<string, string>()
            {
                {"ebifolderid", "Folder.Id"},
                {"ebicontentid", "IdFilter"}
            };

            Dictionary<string, string> discontinuedMappings = new Dictionary<string, string>()
            {
                {"ebbediscontinued", ""}
            };

            Dictionary<string, string> listObjectFieldMappings = new Dictionary<string, string>()
            {
                {"ebttaxonomycategory", "Categories"},
                {"ebttags", "Tags"},
            };

            // Must run before the projection below, which reads the static table.
            InitSubFieldMapping();

            // Re-keys the sub fields by SubFieldName, so "Name" or "Text" resolves to String. Two
            // entries sharing a SubFieldName would make ToDictionary throw.
            var subFieldMappings = SubFieldMappings
                .ToDictionary(x => x.Value.SubFieldName, x => x.Value.SubFieldType);
            #endregion

            // If a key is ever added to two tables, the order of these checks decides the result:
            // the earlier table wins.
            if (stringFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(stringFieldMappings[providerFieldName], typeof(String));
            }
            else if (dateTimeFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(dateTimeFieldMappings[providerFieldName], typeof(DateTime));
            }
            else if (integerFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(integerFieldMappings[providerFieldName], typeof(Int32));
            }
            else if (booleanFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(booleanFieldMappings[providerFieldName], typeof(Boolean));
            }
            else if (longFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(longFieldMappings[providerFieldName], typeof(Int64));
            }
            else if (discontinuedMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>("", typeof(object));
            }
            else if (listObjectFieldMappings.ContainsKey(providerFieldName))
            {
                return new KeyValuePair<string, Type>(listObjectFieldMappings[providerFieldName], typeof(List<object>));
            }
            else if (subFieldMappings.ContainsKey(providerFieldName))
            {
                // Unlike the other branches, this returns the input name itself, e.g. "Text" gives
                // (Text, String).
                return new KeyValuePair<string, Type>(providerFieldName, subFieldMappings[providerFieldName]);
            }

            return new KeyValuePair<string, Type>(null, typeof(object));
        }
        
        /// <summary>
        /// Takes the list property name, not the provider name: "Tags" gives the Text/String
        /// mapping, while "ebttags" gives null. Pass it the name that GetFieldNameWithType returns
        /// for list fields.
        /// </summary>
        public static SubFieldMapping GetListObjectSearchFieldByName(string listObjectFieldName)
        {
            InitSubFieldMapping();
            if (SubFieldMappings.ContainsKey(listObjectFieldName))
            {
                return SubFieldMappings[listObjectFieldName];
            }
            return null;
        }
        /// <summary>
        /// Builds the table only while it is null, so later calls keep the same dictionary.
        /// </summary>
        public static void InitSubFieldMapping()
        {
            if (SubFieldMappings == null)
            {
                SubFieldMappings = new Dictionary<string, SubFieldMapping>()
                {
                    { "Categories",
                        new SubFieldMapping()
                        {
                            ParentFieldType = typeof(Models.TaxonomyCategory),
                            SubFieldName = "Name",
                            SubFieldType = typeof(String)
                        }
                    }
                    ,
                    { "Tags",
                        new SubFieldMapping()
                        {
                            ParentFieldType = typeof(Models.Tag),
                            SubFieldName = "Text",
                            SubFieldType = typeof(String)
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Mutates obj in place through the public properties of its runtime type; obj must not be
        /// null.
        /// </summary>
        public static void AddEndCharacterToStringProperty<T>(T obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                // Strings other than Id are trimmed and suffixed when not blank, e.g. "  News "
                // becomes "News #"; null and whitespace-only values stay unchanged. A second run
                // appends again, giving "News # #".
                if (property.PropertyType == typeof(string) && property.Name != "Id")
                {
                    object strProp = property.GetValue(obj);
                    if (strProp != null && strProp.ToString().Trim().Length > 0)
                    {
                        property.SetValue(obj, strProp.ToString().Trim() + EndCharacter);
                    }
                }
                // Recursion happens only into properties declared exactly as these model types;
                // their own strings get the marker too.
                if (property.PropertyType == typeof(Models.Author) ||
                    property.PropertyType == typeof(Models.Folder) ||
                    property.PropertyType == typeof(Models.DocumentReference)
                    )
                {
                    object objProp = property.GetValue(obj);
                    if (objProp != null)
                    {
                        AddEndCharacterToStringProperty(objProp);
                    }
                }
                // Each category is marked in place, and the property is then reassigned a new
                // List. The property must therefore be settable and declared exactly as
                // IEnumerable of TaxonomyCategory.
                if (property.PropertyType == typeof(IEnumerable<Models.TaxonomyCategory>) && property.GetValue(obj) != null)
                {
                    IEnumerable<Models.TaxonomyCategory> categories = property.GetValue(obj) as IEnumerable<Models.TaxonomyCategory>;
                    List<Models.TaxonomyCategory> newCategories = new List<Models.TaxonomyCategory>();
                    foreach (Models.TaxonomyCategory category in categories)
                    {
                        AddEndCharacterToStringProperty(category);
                        newCategories.Add(category);
                    }
                    property.SetValue(obj, newCategories);
                }
                // Same handling as categories, applied to tags.
                if (property.PropertyType == typeof(IEnumerable<Models.Tag>) && property.GetValue(obj) != null)
                {
                    IEnumerable<Models.Tag> tags = property.GetValue(obj) as IEnumerable<Models.Tag>;
                    List<Models.Tag> newTags = new List<Models.Tag>();
                    foreach (Models.Tag tag in tags)
                    {
                        AddEndCharacterToStringProperty(tag);
                        newTags.Add(tag);
                    }
                    property.SetValue(obj, newTags);
                }
            }
        }

        /// <summary>
        /// Checks only the object's own string properties, Id included, and removes a single
        /// trailing marker; nested models and lists are not visited, and trimmed whitespace is not
        /// restored.
        /// </summary>
        public static void RemoveEndCharacterToStringProperty<T>(T obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                if (property.PropertyType == typeof(string))
                {
                    object strProp = property.GetValue(obj);
                    if (strProp != null && strProp.ToString().Trim().Length > 0)
                    {
                        var value = strProp.ToString();
                        if (value.EndsWith(EndCharacter))
                        {
                            property.SetValue(obj, value.Substring(0, value.Length - EndCharacter.Length));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plain concatenation without trimming: "news" becomes "news #", and null becomes just the
        /// marker.
        /// </summary>
        public static String AddEndCharacterToString(String phrase)
        {
            return phrase + EndCharacter;
        }

        /// <summary>
        /// Builds the lambda x =&gt; (string)x.propertyName for TClass. A non-string type throws,
        /// and a name that is neither a property nor a field of TClass makes PropertyOrField throw.
        /// </summary>
        public static Expression<Func<TClass, String>> GetStringFieldSelector<TClass>(String propertyName, Type propertyType)
        {
            if (propertyType != typeof(String)) throw new Exception("Field must be string");
            var param = Expression.Parameter(typeof(TClass));
            return Expression.Lambda<Func<TClass, String>>(
                Expression.Convert(Expression.PropertyOrField(param, propertyName), propertyType),
                                param);
        }
    }

    /// <summary>
    /// Describes the element property searched inside a list field: ParentFieldType is the element
    /// type, and SubFieldName and SubFieldType give the property to match on.
    /// </summary>
    public class SubFieldMapping
    {
        public Type ParentFieldType { get; set; }
        public string SubFieldName { get; set; }
        public Type SubFieldType { get; set; }
    }
}

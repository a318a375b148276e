/*
 * Turns the output of a search into one SearchResponseData. The constructor records which
 * properties the criteria ask to return; callers then feed in relevant results, suggested results,
 * paging data and related queries, and Build hands back the accumulated response. Each content
 * mapping is read by reflection, and only properties whose names match a requested property are
 * copied, converted to the CLR type implied by the criteria's expression type. Suggested results
 * are matched by comparing each configured phrase against the search keywords. The Add methods may
 * be called in any order before Build, and all of them write into the one response instance held
 * in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jallavik.Cms.Search;
using Jallavik.Cms.Search.Expressions;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Mapping;
using EPiServer.Find;

namespace Jallavik.Cms.Find.Provider
{
    /// <summary>
    /// Used to hydrate EP query results into Jallavik results.
    /// </summary>
    internal class EpiFindQueryResponseBuilder
    {
        private const string HighlightDelimiter = "<ddd/>";

        private static readonly StringPropertyExpression highlightProperty = PropertyExpression.CreateStringProperty("hithighlightedsummary");
        private static readonly List<string> spellcheckBlacklist = new List<string>() { "and", "or" };

        /// <summary>
        /// The single response that every Add method writes into and Build returns. It is created
        /// once in the constructor, so results from repeated AddRelevantResults calls accumulate.
        /// </summary>
        private SearchResponseData response;
        /// <summary>
        /// Requested return properties keyed by their exact, case-sensitive Name. This map decides
        /// both which keys every result carries and how each mapped value is converted.
        /// </summary>
        private Dictionary<string, PropertyExpression> PropertyMap;

        KeywordSearchCriteria criteria;
        ISuggestedResults suggestedResultsManager;

        public EpiFindQueryResponseBuilder(SearchSettingsData settingsData, KeywordSearchCriteria criteria)
            : this(settingsData, criteria, null)
        {
        }

        public EpiFindQueryResponseBuilder(SearchSettingsData settingsData, KeywordSearchCriteria criteria, ISuggestedResults suggestedResults)
        {
            // Only criteria is required, because its ReturnProperties drive all result conversion;
            // the settings and suggested-results arguments are not checked.
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria");
            }

            this.criteria = criteria;
            this.suggestedResultsManager = suggestedResults;
            this.PropertyMap = new Dictionary<string, PropertyExpression>();
            // Dictionary.Add throws ArgumentException if two return properties share a name, so
            // the criteria must list each name at most once.
            foreach (PropertyExpression property in criteria.ReturnProperties)
            {
                this.PropertyMap.Add(property.Name, property);
            }
            // Results and Terms start empty and PagingInfo starts as a fresh object, so Build
            // gives a usable response even if no Add method is called.
            this.response = new SearchResponseData()
            {
                Results = new List<SearchResultData>(),
                PagingInfo = new PagingInfo(),
                Terms = new List<string>()
            };
        }

        /// <summary>
        /// Builds the search response data.
        /// </summary>
        /// <returns>The results of the search as search response data.</returns>
        public SearchResponseData Build()
        {
            // The same instance is returned on every call, so anything added after Build is still
            // visible to whoever holds the result.
            return this.response;
        }

        /// <summary>
        /// Adds relevant results to the response data using the result set from an EPiServer.Find query.
        /// </summary>
        /// <param name="resultSet">A set of indexed content from an EPiServer.Find query.</param>
        public void AddRelevantResults(List<ContentMapping> resultSet)
        {
            // A null result set adds nothing; otherwise results are appended in the order given.
            if (resultSet != null)
            {
                foreach (ContentMapping mappingResult in resultSet)
                {
                    // Each mapping is passed through this utility before its properties are read,
                    // so the conversion below sees the adjusted values.
                    FieldMappingUtility.RemoveEndCharacterToStringProperty(mappingResult);
                    this.response.Results.Add(ToSearchResultData(mappingResult));
                }
            }
        }

        private SearchResultData ToSearchResultData(ContentMapping mappingResult)
        {
            // Every requested property is seeded with null first. Each result therefore exposes
            // the full set of keys, even when the mapping has no matching property or its
            // expression type is not one handled below.
            var data = new Dictionary<string, object>();
            foreach (string propertyName in this.PropertyMap.Keys)
            {
                data.Add(propertyName, null);
            }
            var result = new SearchResultData(data);

            // Only public properties of the mapping's runtime type are visited, and a property is
            // copied only when its name exactly equals a requested name.
            foreach (PropertyInfo mappingProperty in mappingResult.GetType().GetProperties())
            {
                if (PropertyMap.ContainsKey(mappingProperty.Name))
                {
                    var criteriaProperty = this.PropertyMap[mappingProperty.Name];
                    if (PropertyMap.ContainsKey(criteriaProperty.Name))
                    {
                        if (criteriaProperty is RankPropertyExpression)
                        {
                            // Rank is scaled to an integer by taking the raw score times 10000 and
                            // flooring it. A score of 1.23456 becomes 12345.6 and then 12345,
                            // keeping four decimal places of ordering.
                            result[mappingProperty.Name] = Convert.ToInt64(Math.Floor(Convert.ToDouble(mappingProperty.GetValue(mappingResult)) * 10000));
                        }
                        else if (criteriaProperty is BooleanPropertyExpression ||
                            criteriaProperty is BooleanMultiValuePropertyExpression)
                        {
                            // IsMultiValue chooses between a list and a scalar at run time from
                            // the value itself, so a multi-value expression type alone does not
                            // force a list.
                            if (this.IsMultiValue(mappingProperty.GetValue(mappingResult)))
                            {
                                result[mappingProperty.Name] = this.ToBooleanEnumerable(mappingProperty.GetValue(mappingResult));
                            }
                            else
                            {
                                // Convert.ToBoolean returns false for a null value.
                                result[mappingProperty.Name] = Convert.ToBoolean(mappingProperty.GetValue(mappingResult));
                            }
                        }
                        else if (criteriaProperty is DatePropertyExpression ||
                            criteriaProperty is DateMultiValuePropertyExpression)
                        {
                            if (this.IsMultiValue(mappingProperty.GetValue(mappingResult)))
                            {
                                result[mappingProperty.Name] = this.ToDateEnumerable(mappingProperty.GetValue(mappingResult));
                            }
                            else
                            {
                                // Convert.ToDateTime returns DateTime.MinValue for a null value.
                                result[mappingProperty.Name] = Convert.ToDateTime(mappingProperty.GetValue(mappingResult));
                            }
                        }
                        else if (criteriaProperty is DecimalPropertyExpression ||
                            criteriaProperty is DecimalMultiValuePropertyExpression)
                        {
                            if (this.IsMultiValue(mappingProperty.GetValue(mappingResult)))
                            {
                                result[mappingProperty.Name] = this.ToDecimalEnumerable(mappingProperty.GetValue(mappingResult));
                            }
                            else
                            {
                                // Decimal properties are delivered as double in both the scalar
                                // and the list case; a null value becomes 0.
                                result[mappingProperty.Name] = Convert.ToDouble(mappingProperty.GetValue(mappingResult));
                            }
                        }
                        else if (criteriaProperty is IntegerPropertyExpression ||
                            criteriaProperty is IntegerMultiValuePropertyExpression)
                        {
                            if (this.IsMultiValue(mappingProperty.GetValue(mappingResult)))
                            {
                                result[mappingProperty.Name] = this.ToIntegerEnumerable(mappingProperty.GetValue(mappingResult));
                            }
                            else
                            {
                                // Integers are widened to long; a null value becomes 0.
                                result[mappingProperty.Name] = Convert.ToInt64(mappingProperty.GetValue(mappingResult));
                            }
                        }
                        else if (criteriaProperty is StringPropertyExpression ||
                            criteriaProperty is StringMultiValuePropertyExpression)
                        {
                            if (this.IsMultiValue(mappingProperty.GetValue(mappingResult)))
                            {
                                result[mappingProperty.Name] = this.ToStringEnumerable(mappingProperty.GetValue(mappingResult));
                            }
                            else
                            {
                                // Convert.ToString turns a null object into an empty string,
                                // whereas a null item inside a list stays null.
                                result[mappingProperty.Name] = Convert.ToString(mappingProperty.GetValue(mappingResult));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the search keywords and checks if any of the suggested results are applicable.
        /// </summary>
        /// <param name="keywords">The keywords used for searching.</param>
        public void AddSuggestedResults(List<string> keywords)
        {
            // Nothing is matched when there are no keywords or when no suggested-results source
            // was supplied to the constructor.
            if (keywords != null && keywords.Any() && this.suggestedResultsManager != null)
            {
                List<SuggestedResultSet> suggestedResults = this.suggestedResultsManager.GetList(true);
                if (suggestedResults != null)
                {
                    foreach (SuggestedResultSet set in suggestedResults)
                    {
                        foreach (string phrase in set.Phrases)
                        {
                            // The phrase is split on spaces with empty pieces dropped, so extra
                            // spacing between words does not matter.
                            string[] words = phrase.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            bool contains = true;
                            // The loop stops at the first phrase word missing from keywords. Each
                            // word is trimmed and lower-cased, but keywords are compared with
                            // exact List.Contains, so keywords must already be lower case to
                            // match. For phrase "Annual Report" and keywords ["annual", "report",
                            // "pdf"], both words are found and the set matches. A phrase made only
                            // of spaces yields no words and so matches any keyword list.
                            for (int i = 0; contains && i < words.Length; contains &= keywords.Contains(words[i].Trim().ToLowerInvariant()), i++) { }
                            // A phrase also matches when it appears verbatim as one keyword; this
                            // check is case-sensitive and keeps the phrase's spaces.
                            contains |= keywords.Contains(phrase);

                            if (contains)
                            {
                                foreach (SuggestedResult result in set.SuggestedResults)
                                {
                                    var suggestedResult = new SuggestedResultData() { Description = result.Description, Title = result.Title, Url = result.Url };
                                    // Entries already added from other sets or phrases are
                                    // skipped; whether two entries count as equal depends on how
                                    // SuggestedResultData defines equality.
                                    if (!this.response.SuggestedResults.Contains(suggestedResult))
                                    {
                                        this.response.SuggestedResults.Add(suggestedResult);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool IsMultiValue(object value)
        {
            // Only sequences whose element type is a reference type match IEnumerable<object>,
            // through covariance. A string is IEnumerable<char>, so string values are treated as
            // scalars.
            return value is IEnumerable<object>;
        }

        private IEnumerable<bool> ToBooleanEnumerable(object fieldValue)
        {
            List<bool> items = new List<bool>();
            // Each list helper returns an empty list when the value is not an IEnumerable<object>,
            // and maps a null item to a fixed default, which is false here.
            IEnumerable<object> fieldValueAsEnumerable = fieldValue as IEnumerable<object>;
            if (fieldValueAsEnumerable != null)
            {
                foreach (object item in fieldValueAsEnumerable)
                {
                    if (item == null)
                    {
                        items.Add(false);
                    }
                    else
                    {
                        items.Add(Convert.ToBoolean(item));
                    }
                }
            }
            return items;
        }

        private IEnumerable<long> ToIntegerEnumerable(object fieldValue)
        {
            // A null item becomes 0 rather than being dropped, so the list keeps the source's
            // length and positions.
            List<long> items = new List<long>();
            IEnumerable<object> fieldValueAsEnumerable = fieldValue as IEnumerable<object>;
            if (fieldValueAsEnumerable != null)
            {
                foreach (object item in fieldValueAsEnumerable)
                {
                    if (item == null)
                    {
                        items.Add(0);
                    }
                    else
                    {
                        items.Add(Convert.ToInt64(item));
                    }
                }
            }
            return items;
        }

        private IEnumerable<double> ToDecimalEnumerable(object fieldValue)
        {
            // As with integers, a null item becomes 0 so that positions line up with the source.
            List<double> items = new List<double>();
            IEnumerable<object> fieldValueAsEnumerable = fieldValue as IEnumerable<object>;
            if (fieldValueAsEnumerable != null)
            {
                foreach (object item in fieldValueAsEnumerable)
                {
                    if (item == null)
                    {
                        items.Add(0);
                    }
                    else
                    {
                        items.Add(Convert.ToDouble(item));
                    }
                }
            }
            return items;
        }

        private IEnumerable<DateTime> ToDateEnumerable(object fieldValue)
        {
            List<DateTime> items = new List<DateTime>();
            IEnumerable<object> fieldValueAsEnumerable = fieldValue as IEnumerable<object>;
            if (fieldValueAsEnumerable != null)
            {
                foreach (object item in fieldValueAsEnumerable)
                {
                    if (item == null)
                    {
                        // A null date item becomes DateTime.MinValue, matching what
                        // Convert.ToDateTime gives for a null scalar.
                        items.Add(DateTime.MinValue);
                    }
                    else
                    {
                        items.Add(Convert.ToDateTime(item));
                    }
                }
            }
            return items;
        }

        private IEnumerable<string> ToStringEnumerable(object fieldValue)
        {
            List<string> items = new List<string>();
            IEnumerable<object> fieldValueAsEnumerable = fieldValue as IEnumerable<object>;
            if (fieldValueAsEnumerable != null)
            {
                foreach (object item in fieldValueAsEnumerable)
                {
                    if (item == null)
                    {
                        // Null string items are kept as null, unlike the scalar path, which yields
                        // an empty string.
                        items.Add(null);
                    }
                    else
                    {
                        items.Add(Convert.ToString(item));
                    }
                }
            }
            return items;
        }

        public void AddPagingInfo(PagingInfo pagingInfo, int totalRecords)
        {
            if (pagingInfo == null)
            {
                throw new ArgumentNullException("pagingInfo");
            }

            // The caller's PagingInfo object itself is stored, not a copy, so setting TotalRecords
            // on the next line also changes the caller's instance.
            this.response.PagingInfo = pagingInfo;
            this.response.PagingInfo.TotalRecords = totalRecords;
        }

        public void AddRelatedQueries(List<string> suggestions)
        {
            // The list reference is stored as given; null is accepted and replaces any earlier
            // value.
            this.response.RelatedQueries = suggestions;
        }

    }
}

// Stand-in for the Jallavik CMS (host program): search criteria, responses, result builder and provider contracts.
using System.Collections.Generic;
using Jallavik.Cms.Search.Expressions;

namespace Jallavik.Cms.Search
{
    public enum OrderDirection
    {
        Ascending,
        Descending
    }

    public enum PropertyCategory
    {
        Content,
        Meta,
        System,
        Boost,
        External
    }

    public enum PropertyType
    {
        Unknown,
        String,
        Integer,
        Decimal,
        Date,
        Boolean
    }

    public class OrderData
    {
        public PropertyExpression Property { get; set; }
        public OrderDirection Direction { get; set; }
    }

    public class LocaleData
    {
        public int ID { get; set; }
    }

    public class SearchCriteria
    {
        public Expression ExpressionTree { get; set; }
        public List<PropertyExpression> ReturnProperties { get; set; } = new List<PropertyExpression>();
        public List<OrderData> OrderBy { get; set; } = new List<OrderData>();
        public PagingInfo PagingInfo { get; set; } = new PagingInfo();
        public LocaleData Locale { get; set; } = new LocaleData { ID = new EkRequestInformation().ContentLanguage };
        public bool EnableStemming { get; set; }
        public bool IncludeExternalContent { get; set; }
        public bool IncludeSuggestedResults { get; set; }
        public object Permission { get; set; }
        public object Refinement { get; set; }
        public object Scope { get; set; }
        public object Similarity { get; set; }
    }

    public class KeywordSearchCriteria : SearchCriteria
    {
        public string QueryText { get; set; } = string.Empty;
        public bool ImplicitAnd { get; set; }
    }

    public class AdvancedSearchCriteria : SearchCriteria
    {
    }

    public class SearchResultData
    {
        private readonly Dictionary<string, object> values;

        public SearchResultData(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : null;
            set => values[name] = value;
        }
    }

    public class SearchResponseData
    {
        public List<SearchResultData> Results { get; set; } = new List<SearchResultData>();
        public List<SuggestedResultData> SuggestedResults { get; set; } = new List<SuggestedResultData>();
        public List<string> RelatedQueries { get; set; } = new List<string>();
        public List<string> Terms { get; set; } = new List<string>();
        public PagingInfo PagingInfo { get; set; } = new PagingInfo();
    }

    // Reads typed values out of one result row; Load sets the row the GetValue overloads read.
    public abstract class SearchResultBuilder
    {
        protected SearchResultData row;

        public SearchResultBuilder Load(SearchResultData result)
        {
            row = result;
            return this;
        }

        public abstract object GetValue(string propertyName);
        public abstract string GetValue(StringPropertyExpression property);
        public abstract IEnumerable<string> GetValue(StringMultiValuePropertyExpression property);
        public abstract long GetValue(IntegerPropertyExpression property);
        public abstract IEnumerable<long> GetValue(IntegerMultiValuePropertyExpression property);
        public abstract double GetValue(DecimalPropertyExpression property);
        public abstract IEnumerable<double> GetValue(DecimalMultiValuePropertyExpression property);
        public abstract System.DateTime GetValue(DatePropertyExpression property);
        public abstract IEnumerable<System.DateTime> GetValue(DateMultiValuePropertyExpression property);
        public abstract bool GetValue(BooleanPropertyExpression property);
        public abstract IEnumerable<bool> GetValue(BooleanMultiValuePropertyExpression property);
    }

    public class SearchProvider
    {
    }

    public class SearchSettingsData
    {
        public SearchProvider Provider { get; set; }
    }

    public interface ISearchSettings
    {
        SearchSettingsData GetItem();
    }

    public interface ISearchProvider
    {
        SearchResponseData Search(KeywordSearchCriteria criteria);
        SearchResponseData Search(AdvancedSearchCriteria criteria);
    }

    public interface IPropertyNameResolver
    {
        string Resolve(string name, PropertyCategory category, PropertyType type);
    }
}

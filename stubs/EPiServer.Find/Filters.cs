// Stand-in for the EPiServer Find client library: filters, evaluated by the client on the documents it reads back from the service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using EPiServer.Find.Api.Querying;

namespace EPiServer.Find.Api.Querying
{
    public class Filter
    {
        internal static readonly Filter True = new Filter(h => true), False = new Filter(h => false);
        private readonly Func<Hit, bool> test;

        internal Filter(Func<Hit, bool> test)
        {
            this.test = test;
        }

        internal bool Matches(Hit hit) => test(hit);

        internal static Filter Of(bool value) => value ? True : False;

        internal static Filter OfType(Type type) => new Filter(h => h.Is(type));

        /// <summary>
        /// The expression is compiled and run against each hit in process, whereas EPiServer Find
        /// translates it into a filter the service evaluates. Here a null result counts as a match,
        /// and a missing stored field or a null along the member path makes the hit fail instead of
        /// throwing.
        /// </summary>
        internal static Filter FromExpression(LambdaExpression expression)
        {
            var compiled = DocExpression.Compile<Filter>(expression);
            return new Filter(h =>
            {
                try
                {
                    return compiled(h)?.Matches(h) ?? true;
                }
                catch (Exception e) when (e is NoStoredValue || e is NullReferenceException)
                {
                    return false;
                }
            });
        }

        public static Filter operator &(Filter left, Filter right) => new Filter(h => left.Matches(h) && right.Matches(h));

        public static Filter operator |(Filter left, Filter right) => new Filter(h => left.Matches(h) || right.Matches(h));

        public static Filter operator !(Filter filter) => new Filter(h => !filter.Matches(h));
    }
}

namespace EPiServer.Find.Api.Querying.Filters
{
    public class IdsFilter : Filter
    {
        public IdsFilter(IEnumerable<string> ids) : base(Test(ids))
        {
        }

        private static Func<Hit, bool> Test(IEnumerable<string> ids)
        {
            var set = new HashSet<string>(ids);
            return h => set.Contains(h.Id);
        }
    }
}

namespace EPiServer.Find.Api.Querying.Queries
{
    public class IdsQuery
    {
        public IdsQuery(IEnumerable<string> ids)
        {
            Ids = ids.ToList();
        }

        internal List<string> Ids { get; }
    }

    public class QueryStringQuery
    {
        public string Query { get; set; }

        public bool AllowLeadingWildcard { get; set; }

        public bool AnalyzeWildcard { get; set; }
    }
}

namespace EPiServer.Find
{
    public static class Filters
    {
        public static Filter Match(this string field, string value) => Filter.Of(field != null && field == value);

        public static Filter Match(this int field, int value) => Filter.Of(field == value);

        public static Filter Match(this long field, long value) => Filter.Of(field == value);

        public static Filter Match(this decimal field, decimal value) => Filter.Of(field == value);

        public static Filter Match(this DateTime field, DateTime value) => Filter.Of(Utc(field) == Utc(value));

        public static Filter Match(this bool field, bool value) => Filter.Of(field == value);

        public static Filter LessThan(this string field, string value) => Filter.Of(field != null && string.CompareOrdinal(field, value) < 0);

        public static Filter LessThan(this int field, int value) => Filter.Of(field < value);

        public static Filter LessThan(this long field, long value) => Filter.Of(field < value);

        public static Filter LessThan(this decimal field, decimal value) => Filter.Of(field < value);

        public static Filter LessThan(this DateTime field, DateTime value) => Filter.Of(Utc(field) < Utc(value));

        public static Filter LessThan(this bool field, bool value) => Filter.Of(!field && value);

        public static Filter GreaterThan(this string field, string value) => Filter.Of(field != null && string.CompareOrdinal(field, value) > 0);

        public static Filter GreaterThan(this int field, int value) => Filter.Of(field > value);

        public static Filter GreaterThan(this long field, long value) => Filter.Of(field > value);

        public static Filter GreaterThan(this decimal field, decimal value) => Filter.Of(field > value);

        public static Filter GreaterThan(this DateTime field, DateTime value) => Filter.Of(Utc(field) > Utc(value));

        public static Filter GreaterThan(this bool field, bool value) => Filter.Of(field && !value);

        public static Filter Exists(this string field) => Filter.Of(!string.IsNullOrEmpty(field));

        public static Filter Exists(this int field) => Filter.True;

        public static Filter Exists(this long field) => Filter.True;

        public static Filter Exists(this decimal field) => Filter.True;

        public static Filter Exists(this DateTime field) => Filter.Of(field != default(DateTime));

        public static Filter Exists(this bool field) => Filter.True;

        public static Filter MatchCaseInsensitive(this string field, string value) => Filter.Of(field != null && string.Equals(field, value, StringComparison.OrdinalIgnoreCase));

        public static Filter PrefixCaseInsensitive(this string field, string prefix) => Filter.Of(field != null && prefix != null && field.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        public static Filter AnyWordBeginsWith(this string field, string value)
        {
            var word = (value ?? "").Trim();
            if (field == null || word.Length == 0)
            {
                return Filter.False;
            }

            var pattern = @"(?<![\p{L}\p{N}_])" + Regex.Escape(word) + (value.EndsWith(" ") ? @"(?![\p{L}\p{N}_])" : "");
            return Filter.Of(Regex.IsMatch(field, pattern, RegexOptions.IgnoreCase));
        }

        public static Filter MatchContainedCaseInsensitive<T>(this IEnumerable<T> items, Expression<Func<T, string>> selector, string value)
        {
            var select = selector.Compile();
            return Filter.Of(items != null && items.Any(i => i != null && string.Equals(select(i), value, StringComparison.OrdinalIgnoreCase)));
        }

        public static Filter MatchItem<T>(this IEnumerable<T> items, Expression<Func<T, Filter>> filter)
        {
            var compiled = filter.Compile();
            return Filter.Of(items != null && items.Any(i =>
            {
                try
                {
                    return i != null && compiled(i).Matches(null);
                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }));
        }

        private static DateTime Utc(DateTime value) => value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
    }

    public class FilterBuilder<T>
    {
        private readonly Filter filter;

        internal FilterBuilder(Filter filter)
        {
            this.filter = filter;
        }

        public FilterBuilder<T> And(Expression<Func<T, Filter>> expression)
        {
            var added = Filter.FromExpression(expression);
            return new FilterBuilder<T>(filter == null ? added : filter & added);
        }

        public static implicit operator Filter(FilterBuilder<T> builder) => builder.filter ?? Filter.True;
    }

    // Rewrites a lambda over a document into one over the stored hit: member paths on the document parameter (whatever parameter
    // object or Convert node carries them) are read by name, extension calls on the document read the stored convention field.
    internal class DocExpression : ExpressionVisitor
    {
        private readonly ParameterExpression hit = Expression.Parameter(typeof(Hit), "hit");
        private readonly HashSet<ParameterExpression> bound = new HashSet<ParameterExpression>();
        private readonly TextQuery query;

        private DocExpression(TextQuery query)
        {
            this.query = query;
        }

        public static Func<Hit, TResult> Compile<TResult>(LambdaExpression lambda, TextQuery query = null)
        {
            var rewriter = new DocExpression(query ?? TextQuery.Empty);
            var body = rewriter.Visit(lambda.Body);
            body = body.Type == typeof(TResult) ? body : Expression.Convert(body, typeof(TResult));
            return Expression.Lambda<Func<Hit, TResult>>(body, rewriter.hit).Compile();
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            bound.UnionWith(node.Parameters);
            return base.VisitLambda(node);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return bound.Contains(node) ? node : Expression.Call(hit, "As", new[] { node.Type });
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            var path = new List<string>();
            Expression e = node;
            while (true)
            {
                if (e is MemberExpression member && member.Expression != null)
                {
                    path.Insert(0, member.Member.Name);
                    e = member.Expression;
                }
                else if (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked || e.NodeType == ExpressionType.TypeAs)
                {
                    e = ((UnaryExpression)e).Operand;
                }
                else
                {
                    break;
                }
            }

            return IsDocument(e) ? Expression.Call(hit, "Get", new[] { node.Type }, Expression.Constant(string.Join(".", path))) : base.VisitMember(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var method = node.Method;
            if (method.Name == "AsHighlighted" && method.DeclaringType == typeof(SearchExtensions))
            {
                return Expression.Call(Expression.Constant(query), "Highlight", null, Visit(node.Arguments[0]), Visit(node.Arguments[1]));
            }

            if (method.IsStatic && node.Arguments.Count == 1 && method.IsDefined(typeof(ExtensionAttribute), false)
                && method.DeclaringType.Assembly != typeof(Hit).Assembly && IsDocument(Strip(node.Arguments[0])))
            {
                return Expression.Call(hit, "Field", new[] { node.Type }, Expression.Constant(method.Name));
            }

            return base.VisitMethodCall(node);
        }

        private bool IsDocument(Expression e) => e is ParameterExpression p && !bound.Contains(p);

        private static Expression Strip(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.TypeAs)
            {
                e = ((UnaryExpression)e).Operand;
            }

            return e;
        }
    }
}

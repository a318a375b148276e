// Stand-in for the Jallavik CMS (host program): evaluates criteria filters, ordering and paging over the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jallavik.Cms.Common;

namespace Jallavik.Cms
{
    internal static class CmsQuery
    {
        // Returned by a field accessor for criteria entries that are query options, not fields of the item.
        internal static readonly object Option = new object();

        internal static List<T> Run<T, TProperty>(IEnumerable<T> items, CmsCriteria<TProperty> criteria,
            Func<T, TProperty, object> field, Func<T, object> orderBy = null)
        {
            var matches = items.Where(item => criteria.Conditions.All(c =>
            {
                var value = field(item, c.Field);
                return value == Option || Test(value, c.Operator, c.Value);
            })).ToList();
            if (orderBy != null)
            {
                matches = matches.OrderBy(orderBy, Comparer<object>.Create((a, b) => Compare(a, b) ?? 0)).ToList();
            }

            var paging = criteria.PagingInfo ?? (criteria.PagingInfo = new PagingInfo());
            var size = paging.RecordsPerPage > 0 ? paging.RecordsPerPage : Math.Max(matches.Count, 1);
            paging.TotalRecords = matches.Count;
            paging.TotalPages = (matches.Count + size - 1) / size;
            return matches.Skip((Math.Max(paging.CurrentPage, 1) - 1) * size).Take(size).ToList();
        }

        // The item first, then its parents up to the top (outermost first).
        internal static List<T> Ancestry<T>(T item, Func<T, T> parent) where T : class
        {
            var chain = new List<T>();
            for (var x = item; x != null && !chain.Contains(x); x = parent(x))
            {
                chain.Insert(0, x);
            }

            return chain;
        }

        private static bool Test(object field, CriteriaFilterOperator op, object value)
        {
            switch (op)
            {
                case CriteriaFilterOperator.EqualTo:
                    return Equal(field, value);
                case CriteriaFilterOperator.NotEqualTo:
                    return !Equal(field, value);
                case CriteriaFilterOperator.GreaterThan:
                    return Compare(field, value) > 0;
                case CriteriaFilterOperator.LessThan:
                    return Compare(field, value) < 0;
                case CriteriaFilterOperator.In:
                    return value is IEnumerable list && !(value is string) && list.Cast<object>().Any(v => Equal(field, v));
                default:
                    throw new ArgumentOutOfRangeException(nameof(op));
            }
        }

        // A field given as an array (e.g. a folder and its ancestors) equals a value when any element does.
        private static bool Equal(object field, object value) =>
            field is Array many ? many.Cast<object>().Any(f => Compare(f, value) == 0) : Compare(field, value) == 0;

        private static int? Compare(object a, object b)
        {
            a = Normalize(a);
            b = Normalize(b);
            if (a == null || b == null)
            {
                return a == b ? 0 : (int?)null;
            }

            if (a.GetType() != b.GetType())
            {
                a = Convert.ToString(a, CultureInfo.InvariantCulture);
                b = Convert.ToString(b, CultureInfo.InvariantCulture);
            }

            return a is string s ? string.Compare(s, (string)b, StringComparison.OrdinalIgnoreCase) : ((IComparable)a).CompareTo(b);
        }

        // Numbers and enums compare by value, chars as one-letter strings.
        private static object Normalize(object x) =>
            x is char c ? c.ToString()
            : x is IConvertible v && v.GetTypeCode() >= TypeCode.SByte && v.GetTypeCode() <= TypeCode.Decimal ? v.ToDecimal(CultureInfo.InvariantCulture)
            : x;
    }
}

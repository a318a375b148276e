/*
 * Reads typed field values out of the current search result row. The untyped GetValue checks the
 * runtime type of the stored value and hands off to the matching typed overload, single or
 * multi-value, so every read follows the same conversion rules. Single-value accessors return a
 * type default for missing values. When the field holds a collection, they log an info message and
 * take its first element. Multi-value accessors return an empty list for missing values and throw
 * InvalidResultFieldException when the value is not the expected collection type.
 */
namespace Jallavik.Cms.Find.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jallavik.Cms.Instrumentation;
    using Jallavik.Cms.Search;
    using Jallavik.Cms.Search.Exceptions;
    using Jallavik.Cms.Search.Expressions;

    public class EpiFindSearchResultBuilder : SearchResultBuilder
    {
        /// <summary>
        /// Returns null for a missing or DBNull value and also for any runtime type outside the
        /// listed ones. A boxed Int32, Single or Decimal is therefore indistinguishable here from
        /// an absent field.
        /// </summary>
        public override object GetValue(string propertyName)
        {
            object returnValue;

            if (this.row[propertyName] == null || this.row[propertyName] is DBNull)
            {
                returnValue = null;
            }
            else if (this.row[propertyName] is string)
            {
                // A string goes to the string overload. Strings are IEnumerable<char>, not
                // IEnumerable<string>, so this check and the collection check below never both
                // match.
                returnValue = this.GetValue(PropertyExpression.CreateStringProperty(propertyName));
            }
            else if (this.row[propertyName] is IEnumerable<string>)
            {
                returnValue = this.GetValue(new StringMultiValuePropertyExpression(propertyName));
            }
            else if (this.row[propertyName] is Int64)
            {
                // Only Int64 matches here; a boxed Int32 is not an Int64, so it falls through to
                // the final null branch.
                returnValue = this.GetValue(PropertyExpression.CreateIntegerProperty(propertyName));
            }
            else if (this.row[propertyName] is IEnumerable<Int64>)
            {
                returnValue = this.GetValue(new IntegerMultiValuePropertyExpression(propertyName));
            }
            else if (this.row[propertyName] is Double)
            {
                returnValue = this.GetValue(PropertyExpression.CreateDecimalProperty(propertyName));
            }
            else if (this.row[propertyName] is IEnumerable<Double>)
            {
                returnValue = this.GetValue(new DecimalMultiValuePropertyExpression(propertyName));
            }
            else if (this.row[propertyName] is DateTime)
            {
                returnValue = this.GetValue(PropertyExpression.CreateDateProperty(propertyName));
            }
            else if (this.row[propertyName] is IEnumerable<DateTime>)
            {
                returnValue = this.GetValue(new DateMultiValuePropertyExpression(propertyName));                
            }
            else if (this.row[propertyName] is Boolean)
            {
                returnValue = this.GetValue(PropertyExpression.CreateBooleanProperty(propertyName));
            }
            else if (this.row[propertyName] is IEnumerable<Boolean>)
            {
                returnValue = this.GetValue(new BooleanMultiValuePropertyExpression(propertyName));
            }
            else
            {
                returnValue = null;
            }

            return returnValue;
        }

        #region Advanced Value Accessors

        /// <summary>
        /// Parses the value's text with Boolean.TryParse, so a stored true and the string "True"
        /// both give true. A collection's ToString is its type name, which fails to parse, and only
        /// then is the value tried as IEnumerable&lt;Boolean&gt;. Missing values, unparsable text
        /// such as "yes" and empty collections all give false, because TryParse writes false into
        /// returnValue on failure.
        /// </summary>
        public override bool GetValue(BooleanPropertyExpression property)
        {
            var returnValue = false;

            var value = this.row[property.Name];
            if (value != null && !(value is DBNull) && !Boolean.TryParse(this.row[property.Name].ToString(), out returnValue))
            {
                var enumerable = this.row[property.Name] as IEnumerable<Boolean>;

                // Checking Count() > 0 first keeps First() from throwing on an empty collection.
                if (enumerable != null && enumerable.Count() > 0)
                {
                    Log.WriteInfo(String.Format("The property '{0}' was accessed using a single-value property expression but it contains a collection as a value. The first entry in that collection was returned. Consider using the multi-value form of this property expression (see: BooleanPropertyExpression.AsMultiValue()) to avoid an unintentional loss of data.", property.Name));
                    returnValue = enumerable.First();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the stored collection object itself rather than building a list. A single bool
        /// value is not wrapped; it throws instead.
        /// </summary>
        public override IEnumerable<Boolean> GetValue(BooleanMultiValuePropertyExpression property)
        {
            var returnValue = row[property.Name];
            if (returnValue == null || returnValue is DBNull)
            {
                return new List<Boolean>();
            }
            else if (this.row[property.Name] is IEnumerable<Boolean>)
            {
                return this.row[property.Name] as IEnumerable<Boolean>;
            }
            else
            {
                throw new InvalidResultFieldException(String.Format("The value associated with property '{0}' is not of type 'IEnumerable<bool>'. If this property represents a traditional single-value field, please use the corresponding PropertyExpression to access its value.", property.Name));
            }
        }

        /// <summary>
        /// Works like the Boolean accessor. The value's text goes through Int64.TryParse, so a
        /// stored 42 or "42" gives 42. Text such as "4.5", or a number out of range, fails to parse
        /// and, not being a collection, gives 0.
        /// </summary>
        public override long GetValue(IntegerPropertyExpression property)
        {
            var returnValue = 0L;

            var value = this.row[property.Name];
            if (value != null && !(value is DBNull) && !Int64.TryParse(this.row[property.Name].ToString(), out returnValue))
            {
                var enumerable = this.row[property.Name] as IEnumerable<Int64>;

                if (enumerable != null && enumerable.Count() > 0)
                {
                    Log.WriteInfo(String.Format("The property '{0}' was accessed using a single-value property expression but it contains a collection as a value. The first entry in that collection was returned. Consider using the multi-value form of this property expression (see: IntegerPropertyExpression.AsMultiValue()) to avoid an unintentional loss of data.", property.Name));
                    returnValue = enumerable.First();
                }
            }

            return returnValue;
        }

        public override IEnumerable<Int64> GetValue(IntegerMultiValuePropertyExpression property)
        {
            var returnValue = row[property.Name];
            if (returnValue == null || returnValue is DBNull)
            {
                return new List<Int64>();
            }
            else if (this.row[property.Name] is IEnumerable<Int64>)
            {
                return this.row[property.Name] as IEnumerable<Int64>;
            }
            else
            {
                throw new InvalidResultFieldException(String.Format("The value associated with property '{0}' is not of type 'IEnumerable<long>'. If this property represents a traditional single-value field, please use the corresponding PropertyExpression to access its value.", property.Name));
            }
        }

        /// <summary>
        /// A boxed Double is returned directly, skipping the text round trip. Other values are
        /// parsed with Double.TryParse under the current culture. A failed parse that is not a
        /// non-empty IEnumerable&lt;Double&gt; gives 0.0.
        /// </summary>
        public override double GetValue(DecimalPropertyExpression property)
        {
            var returnValue = 0.0;

            var value = this.row[property.Name];
            if (value is Double number)
            {
                returnValue = number;
            }
            else if (value != null && !(value is DBNull) && !Double.TryParse(this.row[property.Name].ToString(), out returnValue))
            {
                var enumerable = this.row[property.Name] as IEnumerable<Double>;

                if (enumerable != null && enumerable.Count() > 0)
                {
                    Log.WriteInfo(String.Format("The property '{0}' was accessed using a single-value property expression but it contains a collection as a value. The first entry in that collection was returned. Consider using the multi-value form of this property expression (see: DecimalPropertyExpression.AsMultiValue()) to avoid an unintentional loss of data.", property.Name));
                    returnValue = enumerable.First();
                }
            }

            return returnValue;
        }

        public override IEnumerable<Double> GetValue(DecimalMultiValuePropertyExpression property)
        {
            var returnValue = row[property.Name];
            if (returnValue == null || returnValue is DBNull)
            {
                return new List<Double>();
            }
            else if (this.row[property.Name] is IEnumerable<Double>)
            {
                return this.row[property.Name] as IEnumerable<Double>;
            }
            else
            {
                throw new InvalidResultFieldException(String.Format("The value associated with property '{0}' is not of type 'IEnumerable<double>'. If this property represents a traditional single-value field, please use the corresponding PropertyExpression to access its value.", property.Name));
            }
        }

        /// <summary>
        /// Missing values give DateTime.MinValue. A boxed DateTime is used as is; otherwise the
        /// text is parsed with DateTime.TryParse. The pattern variable date is assigned on both
        /// sides of the ||, so it can be used in the branch below.
        /// </summary>
        public override DateTime GetValue(DatePropertyExpression property)
        {
            var returnValue = DateTime.MinValue;

            var value = this.row[property.Name];
            if (value != null && !(value is DBNull))
            {
                if (value is DateTime date || DateTime.TryParse(this.row[property.Name].ToString(), out date))
                {
                    returnValue = ToLocalTime(date);
                }
                else
                {                    
                    // Reached when the text does not parse, which is what happens for a collection
                    // whose ToString is its type name. Unparsable text that is not a collection
                    // leaves MinValue.
                    var enumerable = this.row[property.Name] as IEnumerable<DateTime>;

                    if (enumerable != null && enumerable.Count() > 0)
                    {
                        Log.WriteInfo(String.Format("The property '{0}' was accessed using a single-value property expression but it contains a collection as a value. The first entry in that collection was returned. Consider using the multi-value form of this property expression (see: DatePropertyExpression.AsMultiValue()) to avoid an unintentional loss of data.", property.Name));
                        returnValue = ToLocalTime(enumerable.First());
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Unlike the other multi-value accessors, this one builds a new list, because each entry
        /// passes through ToLocalTime. The projection is materialised at once, so later changes to
        /// the row's collection do not show up in the returned list.
        /// </summary>
        public override IEnumerable<DateTime> GetValue(DateMultiValuePropertyExpression property)
        {
            IEnumerable<DateTime> returnValue;

            var value = row[property.Name];
            if (value == null || value is DBNull)
            {
                returnValue = new List<DateTime>();
            }
            else if (this.row[property.Name] is IEnumerable<DateTime>)
            {
                returnValue = new List<DateTime>(((IEnumerable<DateTime>)this.row[property.Name]).Select(d => ToLocalTime(d)));                
            }
            else
            {
                throw new InvalidResultFieldException(String.Format("The value associated with property '{0}' is not of type 'IEnumerable<DateTime>'. If this property represents a traditional single-value field, please use the corresponding PropertyExpression to access its value.", property.Name));
            }

            return returnValue;
        }

        /// <summary>
        /// Any non-collection value is turned into text with ToString, so numbers and dates come
        /// back in their default string form. An empty collection, null or DBNull gives
        /// string.Empty rather than null.
        /// </summary>
        public override string GetValue(StringPropertyExpression property)
        {
            string returnValue = string.Empty;

            var value = this.row[property.Name];
            if (value != null && !(value is DBNull))
            {
                if (this.row[property.Name] is IEnumerable<string>)
                {
                    var enumerable = this.row[property.Name] as IEnumerable<string>;
                    if (enumerable.Count() > 0)
                    {
                        Log.WriteInfo(String.Format("The property '{0}' was accessed using a single-value property expression but it contains a collection as a value. The first entry in that collection was returned. Consider using the multi-value form of this property expression (see: StringPropertyExpression.AsMultiValue()) to avoid an unintentional loss of data.", property.Name));
                        returnValue = enumerable.First();
                    }
                }
                else
                {
                    returnValue = this.row[property.Name].ToString();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Tests the local copy of the value instead of reading the row again. A plain string fails
        /// the IEnumerable&lt;string&gt; test and throws rather than being wrapped in a list.
        /// </summary>
        public override IEnumerable<string> GetValue(StringMultiValuePropertyExpression property)
        {
            var returnValue = row[property.Name];
            if (returnValue == null || returnValue is DBNull)
            {
                return new List<string>();
            }
            else if (returnValue is IEnumerable<string>)
            {
                return returnValue as IEnumerable<string>;
            }
            else
            {
                throw new InvalidResultFieldException(String.Format("The value associated with property '{0}' is not of type 'IEnumerable<String>'. If this property represents a traditional single-value field, please use the corresponding PropertyExpression to access its value.", property.Name));
            }
        }

        /// <summary>
        /// Returns its argument unchanged. Both date accessors call it, so single and multi-value
        /// date reads give matching results.
        /// </summary>
        private static DateTime ToLocalTime(DateTime value)
        {
            return value;
        }

        #endregion
    }
}

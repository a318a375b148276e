/*
 * Translates a search expression tree into an EPiServer Find filter lambda of type Func<Content,
 * Filter>, and gathers boost weights along the way. It works as a stack machine: each leaf visit
 * pushes a LINQ member or constant expression, and each operator visit pops its operands and
 * pushes one combined Filter call. A null entry on the stack marks a clause that cannot be
 * translated; AND and OR drop such clauses, and most other operators pass the null upward. The
 * Find Filters and Filter operator methods are found by reflection and emitted as static calls.
 * The entry overload resets all state, so Filter and Boosts describe only the most recent
 * top-level visit.
 */
using EPiServer.Find;
using EPiServer.Find.Api.Querying;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Search;
using Jallavik.Cms.Search.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Expression = System.Linq.Expressions.Expression;

namespace Jallavik.Cms.Find.Provider
{
    using Jallavik.Cms.Find.Models;
    public class EpiFindExpressionVisitor : Jallavik.Cms.Search.ExpressionVisitor
    {
        /// <summary>
        /// Working stack shared by every visit. A binary visit accepts Left and then Right, so the
        /// value ends up above the property; that is why value handlers pop the constant first and
        /// the member second.
        /// </summary>
        private Stack<Expression> Stack { get; set; }
        /// <summary>
        /// Parameter used for the final Filter lambda and for each boost lambda. It is recreated on
        /// every top-level visit.
        /// </summary>
        private ParameterExpression ParameterExpression { get; set; }
        /// <summary>
        /// The translated filter. It is only assigned when the root clause translates to a non-null
        /// expression.
        /// </summary>
        public Expression<Func<Content, Filter>> Filter { get; set; }
        /// <summary>
        /// True only while the phrase of a plain-string Contains is visited. It makes HandleValue
        /// append a trailing space to the value.
        /// </summary>
        public bool IsHandleContains { get; set; }
        /// <summary>
        /// Maps each boosted clause, wrapped as its own lambda, to its numeric weight. Lambdas are
        /// distinct objects compared by reference, so Add does not collide.
        /// </summary>
        public Dictionary<Expression<Func<Content, Filter>>, double> Boosts { get; set; }

        /// <summary>
        /// Entry point for a whole query. It resets the shared state, lets the tree push its single
        /// result, and wraps that result as x =&gt; result.
        /// </summary>
        public override void Visit(Jallavik.Cms.Search.Expressions.Expression expression)
        {
            this.Stack = new Stack<Expression>();
            this.Boosts = new Dictionary<Expression<Func<Content, Filter>>, double>();
            this.ParameterExpression = Expression.Parameter(typeof(Content), "x");
            this.IsHandleContains = false;

            expression.Accept(this);

            var result = this.Stack.Pop();
            if (result != null)
            {
               this.Filter = Expression.Lambda<Func<Content, Filter>>(result, this.ParameterExpression);
            }
        }

        /// <summary>
        /// Calls Accept again so that the tree dispatches to the overload for the concrete property
        /// type.
        /// </summary>
        public override void Visit(PropertyExpression expression)
        {
            expression.Accept(this);
        }

        public override void Visit(DecimalPropertyExpression expression)
        {
            HandleProperty(expression);
        }

        public override void Visit(IntegerPropertyExpression expression)
        {
            HandleProperty(expression);
        }

        public override void Visit(BooleanPropertyExpression expression)
        {
            HandleProperty(expression);
        }

        public override void Visit(DatePropertyExpression expression)
        {
            HandleProperty(expression);
        }

        public override void Visit(StringPropertyExpression expression)
        {
            HandleProperty(expression);
        }

        /// <summary>
        /// Multi-value properties have no mapping here. Pushing null makes any comparison on them
        /// collapse to null, and AND/OR then drop that clause.
        /// </summary>
        public override void Visit(BooleanMultiValuePropertyExpression expression)
        {
            this.Stack.Push(null);
        }

        public override void Visit(DateMultiValuePropertyExpression expression)
        {
            this.Stack.Push(null);
        }

        public override void Visit(DecimalMultiValuePropertyExpression expression)
        {
            this.Stack.Push(null);
        }

        public override void Visit(IntegerMultiValuePropertyExpression expression)
        {
            this.Stack.Push(null);
        }

        public override void Visit(StringMultiValuePropertyExpression expression)
        {
            this.Stack.Push(null);
        }

        /// <summary>
        /// Value overloads all defer to HandleValue. It converts the constant to the type of the
        /// property that sits just below it on the stack.
        /// </summary>
        public override void Visit(IntegerValueExpression expression)
        {
            this.HandleValue(expression);
        }

        public override void Visit(StringValueExpression expression)
        {
            this.HandleValue(expression);
        }

        public override void Visit(DecimalValueExpression expression)
        {
            this.HandleValue(expression);
        }

        public override void Visit(BooleanValueExpression expression)
        {
            this.HandleValue(expression);
        }

        public override void Visit(DateValueExpression expression)
        {
            this.HandleValue(expression);
        }

        public override void Visit(QuotedStringValueExpression expression)
        {
            this.HandleValue(expression);
        }

        /// <summary>
        /// Both children are visited first so that their two results are on the stack when
        /// HandleAndOrOperator pops them.
        /// </summary>
        public override void Visit(AndExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
            HandleAndOrOperator(expression, true);
        }

        public override void Visit(OrExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
            HandleAndOrOperator(expression, false);
        }

        /// <summary>
        /// Negates a translated clause with Filter's ! operator. If the operand is null, the result
        /// stays null, so an untranslatable clause is not turned into its opposite.
        /// </summary>
        public override void Visit(NotExpression expression)
        {
            expression.Expression.Accept(this);
            var operand = this.Stack.Pop();
            if (operand == null)
            {
                this.Stack.Push(null);
                return;
            }

            var notMethodInfo = typeof(Filter).GetMethod("op_LogicalNot", new[] { typeof(Filter) });
            if (notMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var notMethodCall = Expression.Call(null, notMethodInfo, operand);
            this.Stack.Push(notMethodCall);
        }

        /// <summary>
        /// Builds Match(member, value), or MatchCaseInsensitive for strings. If either side failed
        /// to translate, or no overload fits the member type, it pushes null.
        /// </summary>
        public override void Visit(EqualsExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodInfo = GetMatchMethodByType(memberExpression.Type);
            if (matchMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodCall = Expression.Call(null, matchMethodInfo, memberExpression, valueExpression);

            // A match on IsPrivate is widened or narrowed through the folder's own IsPrivate flag
            // by GetPrivateExpression.
            if (memberExpression.Member.Name == "IsPrivate")
            {
                this.Stack.Push(GetPrivateExpression(valueExpression, matchMethodCall));
            }
            else
            {
                this.Stack.Push(matchMethodCall);
            }
        }

        /// <summary>
        /// Same as Equals, but negated. For IsPrivate the whole folder-aware expression is negated,
        /// not only the plain match.
        /// </summary>
        public override void Visit(NotEqualsExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodInfo = GetMatchMethodByType(memberExpression.Type);
            if (matchMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodCall = Expression.Call(null, matchMethodInfo, memberExpression, valueExpression);

            var notMethodInfo = typeof(Filter).GetMethod("op_LogicalNot", new[] { typeof(Filter) });
            if (notMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var notMethodCall = Expression.Call(null, notMethodInfo, matchMethodCall);
            if (memberExpression.Member.Name == "IsPrivate")
            {
                this.Stack.Push(Expression.Call(null, notMethodInfo, GetPrivateExpression(valueExpression, matchMethodCall)));
            }
            else
            {
                this.Stack.Push(notMethodCall);

            }
        }

        /// <summary>
        /// Builds a text-containment filter. The field is resolved through the mapping, and only
        /// string fields or List&lt;object&gt; fields with a string sub-field are accepted;
        /// anything else throws.
        /// </summary>
        public override void Visit(ContainsExpression expression)
        {

            var fieldInfo = FieldMappingUtility.GetFieldNameWithType(expression.Property.Name);
            if(fieldInfo.Value != typeof(string) && fieldInfo.Value != typeof(List<object>))
            {
                throw new Exception("Contain expression only work with string field or list object with string field");
            }

            // Member chain on Content for the mapped field. It is the first argument of the final
            // filter call in both branches.
            var exp = GetPropertyExpressionByFieldName(fieldInfo.Key, typeof(Content));
            if (fieldInfo.Value == typeof(List<object>))
            {
                // For list fields, the sub-field expression on the parent item type is pushed
                // instead. HandleValue then converts the phrase to the sub-field's type.
                var listObjectInfo = FieldMappingUtility.GetListObjectSearchFieldByName(fieldInfo.Key);
                var subFieldExp = GetPropertyExpressionByFieldName(listObjectInfo.SubFieldName, listObjectInfo.ParentFieldType);
                this.Stack.Push(subFieldExp);
            }
            else
            {
                this.Stack.Push(exp);
                // The trailing-space mode is turned on only for plain string fields whose mapped
                // name does not contain IdPath.
                this.IsHandleContains = !fieldInfo.Key.Contains("IdPath");
            }
            expression.Phrase.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            // The flag is reset as soon as the phrase has been consumed, so later values in the
            // same tree are not padded.
            this.IsHandleContains = false;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            MethodCallExpression matchMethodCall = null;

            if (fieldInfo.Value == typeof(List<object>))
            {
                var listObjectInfo = FieldMappingUtility.GetListObjectSearchFieldByName(fieldInfo.Key);
                // GetStringFieldSelector is generic in the parent item type, so it is closed over
                // that type and invoked by reflection to get the selector expression for the
                // sub-field.
                var field = typeof(FieldMappingUtility).GetMethod("GetStringFieldSelector").MakeGenericMethod(listObjectInfo.ParentFieldType).
                    Invoke(null, new object[] { listObjectInfo.SubFieldName, listObjectInfo.SubFieldType }) as Expression;
                var matchContainMethodInfo = typeof(Filters).GetMethod("MatchContainedCaseInsensitive").MakeGenericMethod(listObjectInfo.ParentFieldType);
                if (matchContainMethodInfo == null)
                {
                    this.Stack.Push(null);
                    return;
                }
                matchMethodCall = Expression.Call(null, matchContainMethodInfo, exp, field, valueExpression);
            }
            else
            {
                // IdPath fields are matched by case-insensitive prefix. Other string fields match
                // when any word begins with the phrase.
                var containsMethodInfo = fieldInfo.Key.Contains("IdPath")
                    ? typeof(Filters).GetMethod("PrefixCaseInsensitive", new[] { typeof(string), typeof(string) })
                    : typeof(Filters).GetMethod("AnyWordBeginsWith", new[] { typeof(string), typeof(string) });
                if (containsMethodInfo == null)
                {
                    this.Stack.Push(null);
                    return;
                }
                matchMethodCall = Expression.Call(null, containsMethodInfo, exp, valueExpression);
            }
            
            this.Stack.Push(matchMethodCall);
        }

        /// <summary>
        /// Translates member &lt; value into Filters.LessThan. The overload is looked up with the
        /// member type for both parameters, so the value constant must already have been converted
        /// to that type.
        /// </summary>
        public override void Visit(LessThanExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var ltMethodInfo = typeof(Filters).GetMethod("LessThan", new[] { memberExpression.Type, memberExpression.Type });
            if (ltMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var ltMethodCall = Expression.Call(null, ltMethodInfo, memberExpression, valueExpression);

            this.Stack.Push(ltMethodCall);
        }

        /// <summary>
        /// Left is the clause being boosted and Right is the weight. The weight's value visit sees
        /// a method call on top of the stack rather than a member, so it pushes the raw constant.
        /// </summary>
        public override void Visit(BoostExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var boostNumber = this.Stack.Pop() as ConstantExpression;
            var criteria = this.Stack.Pop();
            if (criteria == null || boostNumber == null)
            {
                this.Stack.Push(null);
                return;
            }

            // hardcode parameter is x
            var filterExp = Expression.Lambda<Func<Content, Filter>>(criteria, this.ParameterExpression);
            // The weight is converted to double whatever numeric type the value expression
            // carried. For example, an integer weight of 3 is stored as 3.0.
            this.Boosts.Add(filterExp, Convert.ToDouble(boostNumber.Value));

            // The clause is pushed back unchanged, so the boosted clause still filters as well as
            // adding weight.
            this.Stack.Push(criteria);

        }

        /// <summary>
        /// Translates member &gt; value into Filters.GreaterThan. The value is popped before the
        /// member because Right was visited last.
        /// </summary>
        public override void Visit(GreaterThanExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var gtMethodInfo = typeof(Filters).GetMethod("GreaterThan", new[] { memberExpression.Type, memberExpression.Type });
            if (gtMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var gtMethodCall = Expression.Call(null, gtMethodInfo, memberExpression, valueExpression);

            this.Stack.Push(gtMethodCall);
        }

        /// <summary>
        /// There is no dedicated greater-or-equal call; it is composed from two filters. For
        /// example, Size &gt;= 10 becomes GreaterThan(x.Size, 10) | Match(x.Size, 10).
        /// </summary>
        public override void Visit(GreaterThanOrEqualsExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var gtMethodInfo = typeof(Filters).GetMethod("GreaterThan", new[] { memberExpression.Type, memberExpression.Type });
            if (gtMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var gtMethodCall = Expression.Call(null, gtMethodInfo, memberExpression, valueExpression);

            var matchMethodInfo = GetMatchMethodByType(memberExpression.Type);
            if (matchMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodCall = Expression.Call(null, matchMethodInfo, memberExpression, valueExpression);

            var orMethodInfo = typeof(Filter).GetMethod("op_BitwiseOr", new[] { typeof(Filter), typeof(Filter) });
            if (orMethodInfo == null)
            {
                return;
            }

            var orMethodCall = Expression.Call(null, orMethodInfo, gtMethodCall, matchMethodCall);

            this.Stack.Push(orMethodCall);
        }

        /// <summary>
        /// Mirror of greater-or-equal: LessThan(member, value) | Match(member, value). For example,
        /// Size &lt;= 5 also admits Size == 5.
        /// </summary>
        public override void Visit(LessThanOrEqualsExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);

            var valueExpression = this.Stack.Pop() as ConstantExpression;
            var memberExpression = this.Stack.Pop() as MemberExpression;
            if (memberExpression == null || valueExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var ltMethodInfo = typeof(Filters).GetMethod("LessThan", new[] { memberExpression.Type, memberExpression.Type });
            if (ltMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var ltMethodCall = Expression.Call(null, ltMethodInfo, memberExpression, valueExpression);

            var matchMethodInfo = GetMatchMethodByType(memberExpression.Type);
            if (matchMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var matchMethodCall = Expression.Call(null, matchMethodInfo, memberExpression, valueExpression);

            var orMethodInfo = typeof(Filter).GetMethod("op_BitwiseOr", new[] { typeof(Filter), typeof(Filter) });
            if (orMethodInfo == null)
            {
                return;
            }

            var orMethodCall = Expression.Call(null, orMethodInfo, ltMethodCall, matchMethodCall);

            this.Stack.Push(orMethodCall);
        }

        /// <summary>
        /// Maps a non-null test to Filters.Exists. The overload is chosen by the property's type,
        /// so a type without an Exists overload yields null.
        /// </summary>
        public override void Visit(IsNotNullExpression expression)
        {
            expression.Property.Accept(this);
            var propertyExpression = this.Stack.Pop();
            if (propertyExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var methodInfo = typeof(Filters).GetMethod("Exists", new[] { propertyExpression.Type });
           
            if (methodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var methodCall = Expression.Call(null, methodInfo, propertyExpression);
            this.Stack.Push(methodCall);
        }

        /// <summary>
        /// A null test is expressed as !Exists(member), because the filter API offers an existence
        /// test but no direct missing test.
        /// </summary>
        public override void Visit(IsNullExpression expression)
        {
            expression.Property.Accept(this);
            var propertyExpression = this.Stack.Pop();
            if (propertyExpression == null)
            {
                this.Stack.Push(null);
                return;
            }

            var methodInfo = typeof(Filters).GetMethod("Exists", new[] { propertyExpression.Type });
            if (methodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var methodCall = Expression.Call(null, methodInfo, propertyExpression);
            var notMethodInfo = typeof(Filter).GetMethod("op_LogicalNot", new[] { typeof(Filter) });
            if (notMethodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var notMethodCall = Expression.Call(null, notMethodInfo, methodCall);

            this.Stack.Push(notMethodCall);
        }

        /// <summary>
        /// Splits the phrase on single spaces and builds one Contains per keyword for each target
        /// property. Keywords are combined with &amp; in All mode and with | otherwise, and the
        /// per-property results are ORed. For example, "red car" in All mode gives (Title contains
        /// red &amp; Title contains car) | (Description …) | and so on.
        /// </summary>
        public override void Visit(KeywordExpression expression)
        {
            if (expression.Property != null && expression.Property as StringPropertyExpression == null)
            {
                throw new Exception("Keyword expression only work with text field");
            }

            // With no property given, the search spans these six string properties of the search
            // content.
            var properties = expression.Property != null ? new List<StringPropertyExpression>() { expression.Property as StringPropertyExpression } :
                new List<StringPropertyExpression>()
                {
                    SearchContentProperty.Title,
                    SearchContentProperty.Description,
                    SearchContentProperty.HighlightedSummary,
                    SearchContentProperty.Author,
                    SearchContentProperty.FolderName,
                    SearchContentProperty.QuickLink,
                };
            var orMethodInfo = typeof(Filter).GetMethod("op_BitwiseOr", new[] { typeof(Filter), typeof(Filter) });

            MethodCallExpression combinedFilter = null;
            var keywords = expression.Phrase.Value.Split(' ').ToList();
            
            foreach (var property in properties)
            {
                Jallavik.Cms.Search.Expressions.Expression keywordExpression = null;
                foreach (var keyword in keywords)
                {
                    if (keywordExpression == null)
                    {
                        keywordExpression = property.Contains(keyword);
                    }
                    else
                    {
                        switch (expression.Mode)
                        {
                            case KeywordMode.All:
                                keywordExpression &= property.Contains(keyword);
                                break;
                            default:
                                keywordExpression |= property.Contains(keyword);
                                break;
                        }
                    }
                }
                
                // The composed keyword expression is visited through this same visitor, so each
                // Contains goes through the Contains translation above.
                keywordExpression.Accept(this);
                var propertyFilter = this.Stack.Pop() as MethodCallExpression;
                // The first property seeds the combined filter; each later property is ORed onto
                // it.
                if (property == properties.First())
                {
                    combinedFilter = propertyFilter;
                    continue;
                }

                combinedFilter = Expression.Call(null, orMethodInfo, combinedFilter, propertyFilter);
            }

            this.Stack.Push(combinedFilter);
        }

        /// <summary>
        /// Scope expressions have no Find translation. They throw rather than being silently
        /// ignored.
        /// </summary>
        public override void Visit(ScopeExpression expression)
        {
            throw new ArgumentException("Scope is not supported");
        }

        public override void Visit(DefaultScopeExpression expression)
        {
            throw new ArgumentException("Default scope is not supported");
        }

        /// <summary>
        /// Strings are matched case-insensitively; every other type uses Match. Both are looked up
        /// with exactly (type, type), so GetMethod returns null when no overload has those exact
        /// parameter types.
        /// </summary>
        private MethodInfo GetMatchMethodByType(Type type)
        {
            return type != typeof(string) ? 
                typeof(Filters).GetMethod("Match", new[] { type, type }) : 
                typeof(Filters).GetMethod("MatchCaseInsensitive", new[] { type, type });
        }

        /// <summary>
        /// Pops right before left, because right was pushed last. A null side is dropped and the
        /// other side passes through unchanged, for example A &amp; null becomes A. Only when both
        /// sides are present is Filter's &amp; or | operator applied.
        /// </summary>
        private void HandleAndOrOperator(Jallavik.Cms.Search.Expressions.Expression expression, bool isAndOperator)
        {
            var right = this.Stack.Pop();
            var left = this.Stack.Pop();
            if (left == null && right == null)
            {
                this.Stack.Push(null);
                return;
            }

            if (left == null)
            {
                this.Stack.Push(right);
                return;
            }
            else if (right == null)
            {
                this.Stack.Push(left);
                return;
            }

            var methodInfo = typeof(Filter).GetMethod(isAndOperator ? "op_BitwiseAnd" : "op_BitwiseOr", new[] { typeof(Filter), typeof(Filter) });
            if (methodInfo == null)
            {
                this.Stack.Push(null);
                return;
            }

            var methodCall = Expression.Call(null, methodInfo, left, right);

            this.Stack.Push(methodCall);
        }

        /// <summary>
        /// Builds a member access chain from a dotted field name. For example, "Folder.IsPrivate"
        /// on Content gives x.Folder.IsPrivate.
        /// </summary>
        private Expression GetPropertyExpressionByFieldName(string fieldName, Type type)
        {
            Expression exp = Expression.Parameter(type, "x");
            var fieldNames = fieldName.Split('.');
            foreach (var field in fieldNames)
            {
                exp = Expression.PropertyOrField(exp, field);
            }

            return exp;
        }

        /// <summary>
        /// Peeks without popping, so the property stays on the stack for the operator visit.
        /// Without a member below, the raw value is pushed; with one, the value is converted to the
        /// member's type.
        /// </summary>
        private void HandleValue<T>(ValueExpression<T> expression)
        {
            var memberExpression = this.Stack.Peek() as MemberExpression;
            if (memberExpression == null)
            {
                this.Stack.Push(Expression.Constant(expression.Value));
                return;
            }

            if (memberExpression.Type == null)
            {
                this.Stack.Push(null);
                return;
            }

            if (this.IsHandleContains)
            {
                // In Contains mode the value gets a trailing space and is then converted to the
                // member's type. For example, "news" becomes "news ".
                var value = expression.Value + " ";
                this.Stack.Push(Expression.Constant(Convert.ChangeType(value, memberExpression.Type)));
            }
            else if (memberExpression.Type == typeof(string))
            {
                // Ordinary string comparisons pass the value through
                // FieldMappingUtility.AddEndCharacterToString before it becomes a constant.
                string value = FieldMappingUtility.AddEndCharacterToString(expression.Value.ToString());
                this.Stack.Push(Expression.Constant(Convert.ChangeType(value, memberExpression.Type)));
            }
            else
            {
                this.Stack.Push(Expression.Constant(Convert.ChangeType(expression.Value, memberExpression.Type)));
            }
        }

        /// <summary>
        /// Resolves a search property name to its mapped field. A null name throws, an empty name
        /// pushes null so the clause is dropped, and any other name pushes a member chain on
        /// Content.
        /// </summary>
        private void HandleProperty(PropertyExpression expression)
        {
            var field = FieldMappingUtility.GetFieldNameWithType(expression.Name);
           
            if (field.Key == null)
            {
                throw new ArgumentException(expression.Name + " is not supported");
            }

            this.Stack.Push(field.Key.Length == 0 ? null : GetPropertyExpressionByFieldName(field.Key, typeof(Content)));
        }

        /// <summary>
        /// Combines the given IsPrivate match with a match on the folder's IsPrivate flag using the
        /// same value. It uses OR when the value is true and AND when it is false. For example,
        /// true gives Folder.IsPrivate == true | IsPrivate == true.
        /// </summary>
        private Expression GetPrivateExpression(ConstantExpression valueExpression, MethodCallExpression methodCall)
        {
            var isPrivateExp = GetPropertyExpressionByFieldName("Folder.IsPrivate", typeof(Content));
            var matchMethodInfo = GetMatchMethodByType(isPrivateExp.Type);
            if (matchMethodInfo == null)
            {
                this.Stack.Push(null);
                return null;
            }
            var matchMethodCall = Expression.Call(null, matchMethodInfo, isPrivateExp, valueExpression);

            var methodInfo = typeof(Filter).GetMethod(Convert.ToBoolean(valueExpression.Value)? "op_BitwiseOr": "op_BitwiseAnd", new[] { typeof(Filter), typeof(Filter) });
            if (methodInfo == null)
            {
                return null;
            }

            return Expression.Call(null, methodInfo, matchMethodCall,methodCall);
        }


    }
}

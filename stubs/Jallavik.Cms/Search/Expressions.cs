// Stand-in for the Jallavik CMS (host program): search expression tree, its visitor and the CMS's search properties.
using System;
using Jallavik.Cms.Search.Expressions;

namespace Jallavik.Cms.Search.Expressions
{
    public abstract class Expression
    {
        public abstract void Accept(ExpressionVisitor visitor);

        public static Expression operator &(Expression left, Expression right) => new AndExpression(left, right);

        public static Expression operator |(Expression left, Expression right) => new OrExpression(left, right);
    }

    public abstract class OperatorExpression : Expression
    {
        protected OperatorExpression(Expression left, Expression right)
        {
            Left = left;
            Right = right;
        }

        public Expression Left { get; }
        public Expression Right { get; }
    }

    public class AndExpression : OperatorExpression
    {
        public AndExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class OrExpression : OperatorExpression
    {
        public OrExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class EqualsExpression : OperatorExpression
    {
        public EqualsExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class NotEqualsExpression : OperatorExpression
    {
        public NotEqualsExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class LessThanExpression : OperatorExpression
    {
        public LessThanExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class LessThanOrEqualsExpression : OperatorExpression
    {
        public LessThanOrEqualsExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class GreaterThanExpression : OperatorExpression
    {
        public GreaterThanExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class GreaterThanOrEqualsExpression : OperatorExpression
    {
        public GreaterThanOrEqualsExpression(Expression left, Expression right) : base(left, right) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class BoostExpression : OperatorExpression
    {
        public BoostExpression(Expression expression, double boost) : base(expression, new DecimalValueExpression(boost)) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class NotExpression : Expression
    {
        public NotExpression(Expression expression)
        {
            Expression = expression;
        }

        public Expression Expression { get; }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class IsNullExpression : Expression
    {
        public IsNullExpression(PropertyExpression property)
        {
            Property = property;
        }

        public PropertyExpression Property { get; }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class IsNotNullExpression : Expression
    {
        public IsNotNullExpression(PropertyExpression property)
        {
            Property = property;
        }

        public PropertyExpression Property { get; }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class ContainsExpression : Expression
    {
        public ContainsExpression(PropertyExpression property, Expression phrase)
        {
            Property = property;
            Phrase = phrase;
        }

        public PropertyExpression Property { get; }
        public Expression Phrase { get; }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public enum KeywordMode
    {
        All,
        Any
    }

    public class KeywordExpression : Expression
    {
        public KeywordExpression(string phrase, KeywordMode mode = KeywordMode.All, PropertyExpression property = null)
        {
            Phrase = new StringValueExpression(phrase);
            Mode = mode;
            Property = property;
        }

        public StringValueExpression Phrase { get; }
        public KeywordMode Mode { get; }
        public PropertyExpression Property { get; }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class ScopeExpression : Expression
    {
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DefaultScopeExpression : Expression
    {
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public abstract class ValueExpression<T> : Expression
    {
        protected ValueExpression(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class StringValueExpression : ValueExpression<string>
    {
        public StringValueExpression(string value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class QuotedStringValueExpression : ValueExpression<string>
    {
        public QuotedStringValueExpression(string value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class IntegerValueExpression : ValueExpression<long>
    {
        public IntegerValueExpression(long value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DecimalValueExpression : ValueExpression<double>
    {
        public DecimalValueExpression(double value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class BooleanValueExpression : ValueExpression<bool>
    {
        public BooleanValueExpression(bool value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DateValueExpression : ValueExpression<DateTime>
    {
        public DateValueExpression(DateTime value) : base(value) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public abstract class PropertyExpression : Expression
    {
        protected PropertyExpression(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal virtual bool IsMultiValue => false;

        public static StringPropertyExpression CreateStringProperty(string name) => new StringPropertyExpression(name);

        public static IntegerPropertyExpression CreateIntegerProperty(string name) => new IntegerPropertyExpression(name);

        public static DecimalPropertyExpression CreateDecimalProperty(string name) => new DecimalPropertyExpression(name);

        public static DatePropertyExpression CreateDateProperty(string name) => new DatePropertyExpression(name);

        public static BooleanPropertyExpression CreateBooleanProperty(string name) => new BooleanPropertyExpression(name);
    }

    public class StringPropertyExpression : PropertyExpression
    {
        public StringPropertyExpression(string name) : base(name) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
        public Expression Contains(string phrase) => new ContainsExpression(this, new StringValueExpression(phrase));
    }

    public class IntegerPropertyExpression : PropertyExpression
    {
        public IntegerPropertyExpression(string name) : base(name) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DecimalPropertyExpression : PropertyExpression
    {
        public DecimalPropertyExpression(string name) : base(name) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DatePropertyExpression : PropertyExpression
    {
        public DatePropertyExpression(string name) : base(name) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class BooleanPropertyExpression : PropertyExpression
    {
        public BooleanPropertyExpression(string name) : base(name) { }
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class RankPropertyExpression : IntegerPropertyExpression
    {
        public RankPropertyExpression() : base("rank") { }
    }

    public class StringMultiValuePropertyExpression : PropertyExpression
    {
        public StringMultiValuePropertyExpression(string name) : base(name) { }
        internal override bool IsMultiValue => true;
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class IntegerMultiValuePropertyExpression : PropertyExpression
    {
        public IntegerMultiValuePropertyExpression(string name) : base(name) { }
        internal override bool IsMultiValue => true;
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DecimalMultiValuePropertyExpression : PropertyExpression
    {
        public DecimalMultiValuePropertyExpression(string name) : base(name) { }
        internal override bool IsMultiValue => true;
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class DateMultiValuePropertyExpression : PropertyExpression
    {
        public DateMultiValuePropertyExpression(string name) : base(name) { }
        internal override bool IsMultiValue => true;
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }

    public class BooleanMultiValuePropertyExpression : PropertyExpression
    {
        public BooleanMultiValuePropertyExpression(string name) : base(name) { }
        internal override bool IsMultiValue => true;
        public override void Accept(ExpressionVisitor visitor) => visitor.Visit(this);
    }
}

namespace Jallavik.Cms.Search
{
    public static class SearchContentProperty
    {
        public static StringPropertyExpression Title { get; } = new StringPropertyExpression("title");
        public static StringPropertyExpression Description { get; } = new StringPropertyExpression("ebtdescription");
        public static StringPropertyExpression HighlightedSummary { get; } = new StringPropertyExpression("hithighlightedsummary");
        public static StringPropertyExpression Author { get; } = new StringPropertyExpression("ebtcmsauthor");
        public static StringPropertyExpression FolderName { get; } = new StringPropertyExpression("ebtfoldername");
        public static StringPropertyExpression QuickLink { get; } = new StringPropertyExpression("ebtquicklink");
    }

    // The default visit walks the whole tree; every concrete property reaches Visit(PropertyExpression).
    public abstract class ExpressionVisitor
    {
        public virtual void Visit(Expression expression) => expression.Accept(this);

        public virtual void Visit(AndExpression expression) => VisitOperands(expression);
        public virtual void Visit(OrExpression expression) => VisitOperands(expression);
        public virtual void Visit(EqualsExpression expression) => VisitOperands(expression);
        public virtual void Visit(NotEqualsExpression expression) => VisitOperands(expression);
        public virtual void Visit(LessThanExpression expression) => VisitOperands(expression);
        public virtual void Visit(LessThanOrEqualsExpression expression) => VisitOperands(expression);
        public virtual void Visit(GreaterThanExpression expression) => VisitOperands(expression);
        public virtual void Visit(GreaterThanOrEqualsExpression expression) => VisitOperands(expression);
        public virtual void Visit(BoostExpression expression) => VisitOperands(expression);
        public virtual void Visit(NotExpression expression) => expression.Expression.Accept(this);
        public virtual void Visit(IsNullExpression expression) => expression.Property.Accept(this);
        public virtual void Visit(IsNotNullExpression expression) => expression.Property.Accept(this);

        public virtual void Visit(ContainsExpression expression)
        {
            expression.Property.Accept(this);
            expression.Phrase.Accept(this);
        }

        public virtual void Visit(KeywordExpression expression)
        {
            expression.Property?.Accept(this);
            expression.Phrase.Accept(this);
        }

        public virtual void Visit(ScopeExpression expression) { }
        public virtual void Visit(DefaultScopeExpression expression) { }

        public virtual void Visit(PropertyExpression expression) { }
        public virtual void Visit(StringPropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(IntegerPropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(DecimalPropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(DatePropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(BooleanPropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(StringMultiValuePropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(IntegerMultiValuePropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(DecimalMultiValuePropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(DateMultiValuePropertyExpression expression) => Visit((PropertyExpression)expression);
        public virtual void Visit(BooleanMultiValuePropertyExpression expression) => Visit((PropertyExpression)expression);

        public virtual void Visit(StringValueExpression expression) { }
        public virtual void Visit(QuotedStringValueExpression expression) { }
        public virtual void Visit(IntegerValueExpression expression) { }
        public virtual void Visit(DecimalValueExpression expression) { }
        public virtual void Visit(BooleanValueExpression expression) { }
        public virtual void Visit(DateValueExpression expression) { }

        private void VisitOperands(OperatorExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }
    }
}

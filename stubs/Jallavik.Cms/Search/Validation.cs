// Stand-in for the Jallavik CMS (host program): validation of search criteria before a provider runs them.
using System.Collections.Generic;
using Jallavik.Cms.Search.Expressions;

namespace Jallavik.Cms.Search.Validation
{
    public interface IValidationRule
    {
        void Validate();
    }

    public class CriteriaValidator
    {
        private readonly List<IValidationRule> rules = new List<IValidationRule>();

        public void AddRule(IValidationRule rule) => rules.Add(rule);

        public void Validate() => rules.ForEach(r => r.Validate());
    }

    // Every property the expression tree filters on must be named and must not be the computed rank.
    public class QueryablePropertyValidationRule : IValidationRule
    {
        private readonly SearchCriteria criteria;

        public QueryablePropertyValidationRule(SearchCriteria criteria)
        {
            this.criteria = criteria;
        }

        public void Validate()
        {
            if (criteria.ExpressionTree == null)
            {
                return;
            }

            var collector = new PropertyCollector();
            collector.Visit(criteria.ExpressionTree);
            foreach (var property in collector.Properties)
            {
                if (string.IsNullOrWhiteSpace(property.Name) || property is RankPropertyExpression)
                {
                    throw new InvalidPropertyException($"The property '{property.Name}' is not queryable.");
                }
            }
        }

        private class PropertyCollector : ExpressionVisitor
        {
            public List<PropertyExpression> Properties { get; } = new List<PropertyExpression>();

            public override void Visit(PropertyExpression expression) => Properties.Add(expression);
        }
    }

    // Every order-by entry must name a single-value property.
    public class SortablePropertyValidationRule : IValidationRule
    {
        private readonly SearchCriteria criteria;

        public SortablePropertyValidationRule(SearchCriteria criteria)
        {
            this.criteria = criteria;
        }

        public void Validate()
        {
            foreach (var order in criteria.OrderBy)
            {
                var property = order.Property;
                if (property == null || string.IsNullOrWhiteSpace(property.Name) || property.IsMultiValue)
                {
                    throw new InvalidPropertyException($"The property '{property?.Name}' is not sortable.");
                }
            }
        }
    }
}

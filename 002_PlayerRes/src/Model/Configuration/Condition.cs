/*
 * Conditions form a tree that is evaluated against a target object and an ActionContext.
 * ConditionDecorator wraps a single child and is false when it has none. ConditionsGroup holds any
 * number of children, set as XAML content. And is true only when every child is true.
 * ConstraintType is the result of a Threshold comparison, which SizeCondition matches against its
 * chosen constraint.
 */
using System.Windows;
using System.Windows.Markup;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
    public enum ConstraintType 
    {
        GreaterThan,
        LessThan, 
        Equal,
    };

    [ContentProperty("Child")]
    public class ConditionDecorator : Condition
    {
        public Condition Child { get; set; }

        internal override bool Evaluate(object target, ActionContext context)
        {
            return Child != null && Child.Evaluate(target, context);
        }
    }

    public abstract class Condition : ConfigObject
    {
        internal abstract bool Evaluate(object target, ActionContext context);
    }

    [ContentProperty("Children")]
    public class ConditionsGroup : Condition
    {
        public ConditionsGroup()
        {
            Children = new XamlCollection<Condition>();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public XamlCollection<Condition> Children { get; private set; }

        internal override bool Evaluate(object target, ActionContext context)
        {
            // The plain group is false whatever its children are; subclasses such as And supply
            // the real combination.
            return false;
        }
    }

    public sealed class And : ConditionsGroup
    {
        internal override bool Evaluate(object target, ActionContext context)
        {
            // Stops at the first false child, so later children are not evaluated; this matters
            // for stateful children such as IntervalCondition.
            foreach (var condition in Children)
            {
                if (!condition.Evaluate(target, context))
                {
                    return false;
                }
            }
            // An empty Children collection yields true.
            return true;
        }
    }
}

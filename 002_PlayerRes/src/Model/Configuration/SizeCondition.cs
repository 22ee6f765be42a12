/*
 * True for an AdItem when both its bounding-box width and height compare to the visible rect with
 * the same ConstraintType, measured through a Threshold.
 */
using System;
using System.Windows;

namespace WelteRio.Player.Model.Configuration
{
    public sealed class SizeCondition : Condition
    {
        public Threshold Width { get; set; }
        public Threshold Height { get; set; }
        public ConstraintType Constraint { get; set; }

        internal override bool Evaluate(object target, ActionContext context)
        {
            if (!(target is AdItem)) return false;

            var item = target as AdItem;
            var size = context.State.DisplayedImageSize;

            // Both axes must give exactly Constraint. For example, with Constraint GreaterThan and
            // Width "50%", the box must be wider than 50% of the visible rect.
            return (Width.CompareTo(item.BBox.Width, context.State.VisibleRect.Width, size.Width) == Constraint)
                && (Height.CompareTo(item.BBox.Height, context.State.VisibleRect.Height, size.Height) == Constraint); 
        }
    }
}

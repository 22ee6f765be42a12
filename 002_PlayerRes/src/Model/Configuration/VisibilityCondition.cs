/*
 * True for an AdItem when the visible part of its bounding box exceeds both thresholds. Horizontal
 * is measured against the box width and Vertical against the box height.
 */
using System;
using System.Windows;

namespace WelteRio.Player.Model.Configuration
{
    public sealed class VisibilityCondition : Condition
    {
        public Threshold Horizontal { get; set; }    // visible rect relative to target width
        public Threshold Vertical { get; set; }      // visible rect relative to target height

        internal override bool Evaluate(object target, ActionContext context)
        {
            if (!(target is AdItem)) return false;

            var item = target as AdItem;
            var visibleRect = context.State.VisibleRect;
            // Rect is a struct, so this clips the local copy to the item's box and leaves the
            // state unchanged.
            visibleRect.Intersect(item.BBox);

            if (visibleRect.IsEmpty) return false;

            var size = context.State.DisplayedImageSize;

            // Both axes must be strictly above their band. For example, "50%" means more than half
            // of the box width is visible.
            return (Horizontal.CompareTo(visibleRect.Width, item.BBox.Width, size.Width) == ConstraintType.GreaterThan)
                && (Vertical.CompareTo(visibleRect.Height, item.BBox.Height, size.Height) == ConstraintType.GreaterThan);
        }
    }
}

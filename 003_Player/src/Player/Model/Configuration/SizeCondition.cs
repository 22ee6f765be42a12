/*
 * True only when the target is an AdItem and both the width and height thresholds give the
 * configured constraint. Each threshold compares the item's bounding box against the visible
 * rectangle and the displayed image size.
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
      var adItem = target as AdItem;
      if (adItem == null)
      {
        return false;
      }
      var displayedImageSize = context.State.DisplayedImageSize;
      return Width.CompareTo(adItem.BBox.Width, context.State.VisibleRect.Width, displayedImageSize.Width) == Constraint
        && Height.CompareTo(adItem.BBox.Height, context.State.VisibleRect.Height, displayedImageSize.Height) == Constraint;
    }
  }
}

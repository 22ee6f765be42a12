/*
 * True for an AdItem only when the part of its bounding box inside the visible rectangle exceeds
 * both the Horizontal and the Vertical threshold. Width and height are checked separately: percent
 * thresholds use the share of the box, and pixel thresholds scale by the displayed image size.
 */
using System.Windows;

namespace WelteRio.Player.Model.Configuration
{
  public sealed class VisibilityCondition : Condition
  {
    public Threshold Horizontal { get; set; }
    public Threshold Vertical { get; set; }

    internal override bool Evaluate(object target, ActionContext context)
    {
      var adItem = target as AdItem;
      if (adItem == null)
      {
        return false;
      }

      var intersectRect = context.State.VisibleRect;
      intersectRect.Intersect(adItem.BBox);

      if (intersectRect.IsEmpty)
      {
        return false;
      }

      var displayedImageSize = context.State.DisplayedImageSize;
      // A result of Equal, meaning within tolerance, counts as not visible enough; only
      // GreaterThan on both axes passes.
      return Horizontal.CompareTo(intersectRect.Width, adItem.BBox.Width, displayedImageSize.Width) == ConstraintType.GreaterThan
        && Vertical.CompareTo(intersectRect.Height, adItem.BBox.Height, displayedImageSize.Height) == ConstraintType.GreaterThan;
    }
  }
}

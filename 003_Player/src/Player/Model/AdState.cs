/*
 * A mutable snapshot of the ad's view geometry, which conditions such as SizeCondition read
 * through the action context.
 */
using System.Windows;

namespace WelteRio.Player.Model
{
  public sealed class AdState
  {
    // Attribues
    public Ad Ad { get; set; }
    public Rect CurrentRect { get; set; }
    // Helpers
    public Rect VisibleRect { get; set; }
    public Size ViewportSize { get; set; }
    public Size DisplayedImageSize { get; set; }
  }
}

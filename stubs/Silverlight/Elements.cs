// Stand-in for the Silverlight runtime (System.Windows elements): UIElement, FrameworkElement, Style. No layout engine: an element fills its parent unless Width/Height are set.
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
  public class UIElement : DependencyObject
  {
    public Visibility Visibility { get; set; }

    public event KeyEventHandler KeyDown;
    public event MouseButtonEventHandler MouseLeftButtonDown;

    // The parent in the visual tree
    internal UIElement VisualParent { get; set; }

    // This element's top left in root coordinates
    internal virtual Point Offset
    {
      get { return VisualParent != null ? VisualParent.Offset : new Point(); }
    }

    internal virtual IEnumerable<UIElement> VisualChildren
    {
      get { yield break; }
    }

    internal Point FromRoot(Point p)
    {
      var offset = Offset;
      return new Point(p.X - offset.X, p.Y - offset.Y);
    }
  }

  public class FrameworkElement : UIElement
  {
    public string Name { get; set; }
    public Style Style { get; set; }
    public object Tag { get; set; }

    // The named element at or below this one
    public object FindName(string name)
    {
      if (Name == name)
      {
        return this;
      }
      foreach (var child in VisualChildren)
      {
        var element = child as FrameworkElement;
        var found = element != null ? element.FindName(name) : null;
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }
  }

  public sealed class Style
  {
    public Type TargetType { get; set; }
  }
}

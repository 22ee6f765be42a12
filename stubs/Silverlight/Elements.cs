// Stand-in for the Silverlight runtime (System.Windows elements): UIElement, FrameworkElement, Style. No layout engine: an element fills its parent unless Width/Height are set.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
  public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

  public sealed class SizeChangedEventArgs : RoutedEventArgs
  {
    public Size PreviousSize { get; internal set; }
    public Size NewSize { get; internal set; }
  }

  public class UIElement : DependencyObject
  {
    public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
    public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement));

    public Visibility Visibility
    {
      get { return (Visibility)GetValue(VisibilityProperty); }
      set { SetValue(VisibilityProperty, value); }
    }

    public double Opacity
    {
      get { return (double)GetValue(OpacityProperty); }
      set { SetValue(OpacityProperty, value); }
    }

    public Size RenderSize { get; internal set; }

    public event KeyEventHandler KeyDown;
    public event MouseButtonEventHandler MouseLeftButtonDown;
    public event MouseButtonEventHandler MouseLeftButtonUp;
    public event MouseEventHandler MouseMove;
    public event MouseEventHandler MouseEnter;
    public event MouseEventHandler MouseLeave;
    public event MouseWheelEventHandler MouseWheel;
    public event MouseEventHandler LostMouseCapture;

    // The element that has captured the mouse, and where the mouse last was (root coordinates)
    internal static UIElement Captured { get; set; }
    internal static Point MousePosition { get; set; }

    // Whether the mouse is over this element
    internal bool MouseOver { get; set; }

    /// <summary>
    /// Always takes capture and returns true, even from another element, and the element that loses
    /// it gets no LostMouseCapture; Silverlight's CaptureMouse can return false, for example while
    /// another element holds capture.
    /// </summary>
    public bool CaptureMouse()
    {
      Captured = this;
      return true;
    }

    public void ReleaseMouseCapture()
    {
      if (Captured == this)
      {
        Captured = null;
        if (LostMouseCapture != null) LostMouseCapture(this, new MouseEventArgs { Position = MousePosition });
      }
    }

    /// <summary>
    /// Gives only the difference of the two elements' Canvas offsets; Silverlight's transform also
    /// takes in layout placement and render transforms.
    /// </summary>
    public GeneralTransform TransformToVisual(UIElement visual)
    {
      var from = Offset;
      var to = visual != null ? visual.Offset : new Point();
      return new GeneralTransform(new Point(from.X - to.X, from.Y - to.Y));
    }

    // The parent in the visual tree
    internal UIElement VisualParent { get; set; }

    internal virtual IEnumerable<UIElement> VisualChildren
    {
      get { yield break; }
    }

    // This element's top left in root coordinates: its parent's, moved by its Canvas position
    internal virtual Point Offset
    {
      get
      {
        var parent = VisualParent != null ? VisualParent.Offset : new Point();
        return new Point(parent.X + Canvas.GetLeft(this), parent.Y + Canvas.GetTop(this));
      }
    }

    internal Point FromRoot(Point p)
    {
      var offset = Offset;
      return new Point(p.X - offset.X, p.Y - offset.Y);
    }

    // Raises an input event here only (the host bubbles it)
    internal void Raise(string name, RoutedEventArgs e)
    {
      if (this is Control)
      {
        ((Control)this).OnInput(name, e);
      }
      switch (name)
      {
        case "down": if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, (MouseButtonEventArgs)e); break;
        case "up": if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, (MouseButtonEventArgs)e); break;
        case "move": if (MouseMove != null) MouseMove(this, (MouseEventArgs)e); break;
        case "enter": if (MouseEnter != null) MouseEnter(this, (MouseEventArgs)e); break;
        case "leave": if (MouseLeave != null) MouseLeave(this, (MouseEventArgs)e); break;
        case "wheel": if (MouseWheel != null) MouseWheel(this, (MouseWheelEventArgs)e); break;
      }
    }
  }

  public class FrameworkElement : UIElement
  {
    public FrameworkElement()
    {
      Resources = new ResourceDictionary();
    }

    public string Name { get; set; }
    public Style Style { get; set; }
    public object Tag { get; set; }
    public Cursor Cursor { get; set; }
    public ResourceDictionary Resources { get; set; }
    public DependencyObject Parent { get { return VisualParent; } }

    /// <summary>
    /// Width and Height here accept any value without checking, whereas Silverlight throws on
    /// negative values; ActualWidth and ActualHeight only repeat the size handed down by Layout.
    /// </summary>
    public double Width { get; set; } = Double.NaN;
    public double Height { get; set; } = Double.NaN;

    public double ActualWidth { get { return RenderSize.Width; } }
    public double ActualHeight { get { return RenderSize.Height; } }

    public event SizeChangedEventHandler SizeChanged;
    public event RoutedEventHandler Loaded;
    public event EventHandler LayoutUpdated;

    internal bool IsLoaded { get; private set; }

    // Layout pass: templates from the root down, then the size (the parent's unless Width/Height are set), Loaded, SizeChanged, LayoutUpdated
    internal virtual void Layout(Size available)
    {
      var size = new Size(Double.IsNaN(Width) ? available.Width : Width, Double.IsNaN(Height) ? available.Height : Height);
      foreach (var storyboard in Resources.Values.OfType<Media.Animation.Storyboard>())
      {
        storyboard.NameScopeOwner = this;
      }
      var previous = RenderSize;
      RenderSize = size;
      foreach (var child in VisualChildren)
      {
        child.VisualParent = this;
        var element = child as FrameworkElement;
        if (element != null)
        {
          element.Layout(size);
        }
      }
      if (!IsLoaded)
      {
        IsLoaded = true;
        if (Loaded != null) Loaded(this, new RoutedEventArgs());
      }
      if (previous != size && SizeChanged != null)
      {
        SizeChanged(this, new SizeChangedEventArgs { PreviousSize = previous, NewSize = size });
      }
      if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
    }

    // The named element in this element's tree
    public object FindName(string name)
    {
      UIElement root = this;
      while (root.VisualParent != null)
      {
        root = root.VisualParent;
      }
      return FindNameBelow(name) ?? (root as FrameworkElement ?? this).FindNameBelow(name);
    }

    // The named element at or below this one
    internal object FindNameBelow(string name)
    {
      if (Name == name)
      {
        return this;
      }
      foreach (var child in VisualChildren)
      {
        var element = child as FrameworkElement;
        var found = element != null ? element.FindNameBelow(name) : null;
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }
  }

  public sealed class ResourceDictionary : Dictionary<object, object>
  {
  }

  /// <summary>
  /// Empty here; Silverlight's Style carries TargetType and Setters, so assigning a Style to an
  /// element changes nothing in this stub.
  /// </summary>
  public sealed class Style
  {
  }

  [Flags]
  public enum FrameworkPropertyMetadataOptions
  {
    AffectsRender = 16
  }

  // WPF-shaped metadata that 001 uses
  public class FrameworkPropertyMetadata : PropertyMetadata
  {
    /// <summary>
    /// The flags argument is dropped, unlike WPF, where AffectsRender makes a change to the
    /// property invalidate rendering.
    /// </summary>
    public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback)
      : base(defaultValue, propertyChangedCallback)
    {
    }
  }
}

namespace System.Windows.Input
{
  public sealed class Cursor
  {
    internal Cursor(string name)
    {
      Name = name;
    }

    internal string Name { get; private set; }
    public override string ToString() { return Name; }
  }

  /// <summary>
  /// Only Arrow and None exist here; Silverlight also offers others such as Hand, IBeam and Wait.
  /// </summary>
  public static class Cursors
  {
    public static readonly Cursor Arrow = new Cursor("Arrow");
    public static readonly Cursor None = new Cursor("None");
  }

  public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

  public sealed class MouseWheelEventArgs : MouseEventArgs
  {
    public int Delta { get; internal set; }
    public bool Handled { get; set; }
  }
}

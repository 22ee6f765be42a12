// Stand-in for the Silverlight runtime (System.Windows.Controls, .Primitives, .Shapes): controls with templates, buttons, popups, panels, images, tooltips.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
  public delegate void StartupEventHandler(object sender, StartupEventArgs e);

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class TemplateVisualStateAttribute : Attribute
  {
    public string Name { get; set; }
    public string GroupName { get; set; }
  }

  public static class VisualStateManager
  {
    // No visual states are drawn: the control keeps the name of the state it went to
    public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
    {
      control.VisualState = stateName;
      // Always true in this stub; Silverlight returns false when the control's template defines no
      // state of that name.
      return true;
    }
  }
}

namespace System.Windows.Controls
{
  [ContentProperty("Content")]
  public sealed class ControlTemplate
  {
    public FrameworkElement Content { get; set; }
  }

  public class Control : FrameworkElement
  {
    FrameworkElement _templateRoot;

    public ControlTemplate Template { get; set; }
    internal string VisualState { get; set; }

    public bool ApplyTemplate()
    {
      if (_templateRoot != null || Template == null || Template.Content == null)
      {
        return false;
      }
      // The template's own element becomes the root, so two controls given one template share one
      // tree; Silverlight builds a fresh copy of the template for each control.
      _templateRoot = Template.Content;
      _templateRoot.VisualParent = this;
      OnApplyTemplate();
      return true;
    }

    public virtual void OnApplyTemplate()
    {
    }

    protected DependencyObject GetTemplateChild(string childName)
    {
      return _templateRoot != null ? _templateRoot.FindNameBelow(childName) as DependencyObject : null;
    }

    internal override IEnumerable<UIElement> VisualChildren
    {
      get { return _templateRoot != null ? new UIElement[] { _templateRoot } : new UIElement[0]; }
    }

    internal override void Layout(Size available)
    {
      ApplyTemplate();
      base.Layout(available);
    }

    // Silverlight calls these before the events' handlers
    internal void OnInput(string name, RoutedEventArgs e)
    {
      switch (name)
      {
        case "down": OnMouseLeftButtonDown((MouseButtonEventArgs)e); break;
        case "up": OnMouseLeftButtonUp((MouseButtonEventArgs)e); break;
        case "move": OnMouseMove((MouseEventArgs)e); break;
        case "enter": OnMouseEnter((MouseEventArgs)e); break;
        case "leave": OnMouseLeave((MouseEventArgs)e); break;
      }
    }

    protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
    protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
    protected virtual void OnMouseMove(MouseEventArgs e) { }
    protected virtual void OnMouseEnter(MouseEventArgs e) { }
    protected virtual void OnMouseLeave(MouseEventArgs e) { }
  }

  [ContentProperty("Content")]
  public class ContentControl : Control
  {
    public object Content { get; set; }

    internal override IEnumerable<UIElement> VisualChildren
    {
      get { return Content is UIElement ? base.VisualChildren.Concat(new[] { (UIElement)Content }) : base.VisualChildren; }
    }
  }

  public class Button : ButtonBase
  {
  }

  public class ItemCollection : List<object>
  {
  }

  [ContentProperty("Items")]
  public class ItemsControl : Control
  {
    public ItemsControl()
    {
      Items = new ItemCollection();
    }

    public ItemCollection Items { get; private set; }

    internal override IEnumerable<UIElement> VisualChildren
    {
      get { return base.VisualChildren.Concat(Items.OfType<UIElement>()); }
    }
  }

  public class UIElementCollection : List<UIElement>
  {
  }

  [ContentProperty("Children")]
  public class Panel : FrameworkElement
  {
    public Panel()
    {
      Children = new UIElementCollection();
    }

    public UIElementCollection Children { get; private set; }

    internal override IEnumerable<UIElement> VisualChildren
    {
      get { return Children; }
    }
  }

  public class Canvas : Panel
  {
    public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas));
    public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas));

    public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
    public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
    public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
    public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
  }

  public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
  {
  }

  public sealed class Image : FrameworkElement
  {
    public ImageSource Source { get; set; }
    /// <summary>
    /// Never raised in this stub.
    /// </summary>
    public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
  }

  public class ToolTip : ContentControl
  {
    bool _isOpen;

    public bool IsOpen
    {
      get { return _isOpen; }
      set { _isOpen = value; Popup.Show(this, value); }
    }
  }

  public static class ToolTipService
  {
    static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService));

    public static void SetToolTip(DependencyObject element, object value)
    {
      // The value is only stored; nothing in this stub opens it on hover as Silverlight does.
      element.SetValue(ToolTipProperty, value);
    }
  }
}

namespace System.Windows.Controls.Primitives
{
  public class ButtonBase : ContentControl
  {
    bool _pressed;

    public event RoutedEventHandler Click;

    public bool IsMouseOver
    {
      get { return MouseOver; }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      e.Handled = true;
      _pressed = true;
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      e.Handled = true;
      if (_pressed)
      {
        _pressed = false;
        OnClick();
      }
    }

    protected virtual void OnClick()
    {
      if (Click != null)
      {
        Click(this, new RoutedEventArgs());
      }
    }
  }

  // Shown above the visual tree, at its offsets from the root
  public sealed class Popup : FrameworkElement
  {
    // Open popups and tooltips, in the order they opened
    internal static readonly List<FrameworkElement> Opened = new List<FrameworkElement>();

    UIElement _child;
    bool _isOpen;

    public double HorizontalOffset { get; set; }
    public double VerticalOffset { get; set; }

    public UIElement Child
    {
      get { return _child; }
      set { _child = value; _child.VisualParent = this; }
    }

    public bool IsOpen
    {
      get { return _isOpen; }
      set { _isOpen = value; Show(this, value); }
    }

    internal override Point Offset
    {
      get { return new Point(HorizontalOffset, VerticalOffset); }
    }

    static void LeaveAll(UIElement element)
    {
      element.MouseOver = false;
      foreach (var child in element.VisualChildren)
      {
        LeaveAll(child);
      }
    }

    internal override IEnumerable<UIElement> VisualChildren
    {
      get { return _child != null ? new[] { _child } : new UIElement[0]; }
    }

    // Opens or closes a popup or tooltip; an opened one gets a layout pass in the root's size, a closed one has the mouse over none of it
    internal static void Show(FrameworkElement element, bool open)
    {
      Opened.Remove(element);
      LeaveAll(element);
      if (open)
      {
        Opened.Add(element);
        var root = Application.Current != null ? Application.Current.RootVisual : null;
        element.Layout(root != null ? root.RenderSize : new Size());
      }
    }
  }
}

namespace System.Windows.Shapes
{
  public sealed class Rectangle : FrameworkElement
  {
  }
}

namespace System.Windows.Media
{
  public abstract class ImageSource : DependencyObject
  {
  }

  public class GeneralTransform
  {
    readonly Point _offset;

    internal GeneralTransform(Point offset)
    {
      _offset = offset;
    }

    public Point Transform(Point point)
    {
      // Only a shift by the offset is applied, while Silverlight's transforms can also scale and
      // rotate.
      return new Point(point.X + _offset.X, point.Y + _offset.Y);
    }
  }
}

namespace System.Windows.Media.Imaging
{
  // Requests its UriSource as Silverlight does, relative URIs from where the application came
  public sealed class BitmapImage : ImageSource
  {
    Uri _uriSource;

    public BitmapImage()
    {
    }

    public BitmapImage(Uri uriSource)
    {
      UriSource = uriSource;
    }

    public Uri UriSource
    {
      get { return _uriSource; }
      set
      {
        _uriSource = value;
        var uri = value;
        if (uri != null && !uri.IsAbsoluteUri && Application.Current != null && Application.Current.Host.Source != null)
        {
          uri = new Uri(Application.Current.Host.Source, uri);
        }
        if (uri != null && uri.IsAbsoluteUri)
        {
          // The download is started but its result is never read, so no image data or load events
          // follow, unlike Silverlight, which decodes the bitmap.
          new System.Net.WebClient().OpenReadAsync(uri);
        }
      }
    }
  }
}

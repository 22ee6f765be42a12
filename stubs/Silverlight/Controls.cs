// Stand-in for the Silverlight runtime (System.Windows.Controls): panels, images, tooltips.
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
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

  public sealed class Image : FrameworkElement
  {
    public ImageSource Source { get; set; }
  }

  public class ToolTip : FrameworkElement
  {
    public object Content { get; set; }
    public bool IsOpen { get; set; }
  }

  public static class ToolTipService
  {
    static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService));

    public static void SetToolTip(DependencyObject element, object value)
    {
      element.SetValue(ToolTipProperty, value);
    }
  }
}

namespace System.Windows.Media
{
  public abstract class ImageSource : DependencyObject
  {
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
          new System.Net.WebClient().OpenReadAsync(uri);
        }
      }
    }
  }
}

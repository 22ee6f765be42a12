// Stand-in for the Silverlight plug-in (not in Silverlight's API): the host logic that starts an application, runs the dispatcher, lays out, delivers input and describes the screen.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows.Hosting
{
  public static class PluginHost
  {
    static Size _size;

    // Starts the application from the given .xap with init params "a=b,c=d"; the root gets the size
    public static void Start(Application application, Uri source, Size size, string initParams)
    {
      _size = size;
      Popup.Opened.Clear();
      UIElement.Captured = null;
      application.Host.Source = source;
      var parameters = new Dictionary<string, string>();
      foreach (var pair in (initParams ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var parts = pair.Split(new[] { '=' }, 2);
        parameters[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "";
      }
      Dispatcher.CurrentDispatcher.BeginInvoke(() => application.RaiseStartup(parameters));
      Dispatcher.CurrentDispatcher.RunPending();
    }

    // A layout pass over the tree below the root, which gets the given size
    public static void Layout(FrameworkElement root, Size size)
    {
      root.Layout(size);
    }

    // A layout pass over the application's root and its open popups
    internal static void Layout()
    {
      var root = Application.Current.RootVisual as FrameworkElement;
      if (root != null)
      {
        root.Layout(_size);
      }
      foreach (var popup in Popup.Opened.ToArray())
      {
        popup.Layout(_size);
      }
    }

    // Runs the dispatcher for the given time
    public static void Wait(int milliseconds)
    {
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(milliseconds));
    }

    // Carries out the commands, one a line, until the end of the input
    public static void Run(TextReader input, TextWriter output)
    {
      string line;
      while ((line = input.ReadLine()) != null)
      {
        Command(line, output);
      }
    }

    // wait MS | click|down|move|up NAME X Y | wheel NAME DELTA X Y | enter|leave|press NAME | dump
    public static void Command(string line, TextWriter output)
    {
      var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0)
      {
        return;
      }
      Func<int, double> number = i => Double.Parse(words[i], CultureInfo.InvariantCulture);
      var element = words.Length > 1 && words[0] != "wait" ? Find(words[1]) : null;
      if (words.Length > 1 && words[0] != "wait" && element == null)
      {
        output.WriteLine("no element {0}", words[1]);
        return;
      }
      switch (words[0])
      {
        case "wait": Wait((int)number(1)); break;
        case "dump": Dump(output); break;
        case "enter": Enter(element); break;
        case "leave": Leave(element); break;
        case "click": Click(element, number(2), number(3)); break;
        case "press": Click(element, element.ActualWidth / 2, element.ActualHeight / 2); break;
        case "wheel": Mouse(element, "wheel", number(3), number(4), (int)number(2)); break;
        case "down":
        case "move":
        case "up": Mouse(element, words[0], number(2), number(3), 0); break;
        default: output.WriteLine("unknown command {0}", words[0]); break;
      }
      Dispatcher.CurrentDispatcher.RunPending();
      Layout();
    }

    static IEnumerable<FrameworkElement> Roots()
    {
      var root = Application.Current.RootVisual as FrameworkElement;
      return (root != null ? new[] { root } : new FrameworkElement[0]).Concat(Popup.Opened.Where(p => p is Popup));
    }

    static FrameworkElement Find(string name)
    {
      return Roots().Select(r => r.FindNameBelow(name)).OfType<FrameworkElement>().FirstOrDefault();
    }

    static void Enter(UIElement element)
    {
      for (var e = element; e != null; e = e.VisualParent)
      {
        if (!e.MouseOver)
        {
          e.MouseOver = true;
          e.Raise("enter", new MouseEventArgs { Position = UIElement.MousePosition });
        }
      }
    }

    static void Leave(UIElement element)
    {
      for (var e = element; e != null; e = e.VisualParent)
      {
        if (e.MouseOver)
        {
          e.MouseOver = false;
          e.Raise("leave", new MouseEventArgs { Position = UIElement.MousePosition });
        }
      }
    }

    static void Click(UIElement element, double x, double y)
    {
      Mouse(element, "down", x, y, 0);
      Mouse(element, "up", x, y, 0);
    }

    // A mouse event at (x, y) of the element, to the element that has captured the mouse if any; it bubbles until handled
    static void Mouse(UIElement element, string kind, double x, double y, int delta)
    {
      var offset = element.Offset;
      UIElement.MousePosition = new Point(offset.X + x, offset.Y + y);
      Enter(element);
      var target = UIElement.Captured != null && kind != "wheel" ? UIElement.Captured : element;
      MouseEventArgs args = kind == "wheel" ? new MouseWheelEventArgs { Delta = delta } : kind == "move" ? new MouseEventArgs() : new MouseButtonEventArgs();
      args.Position = UIElement.MousePosition;
      for (var e = target; e != null; e = e.VisualParent)
      {
        e.Raise(kind, args);
        var button = args as MouseButtonEventArgs;
        var wheel = args as MouseWheelEventArgs;
        if ((button != null && button.Handled) || (wheel != null && wheel.Handled))
        {
          break;
        }
      }
    }

    // What the screen would show
    public static void Dump(TextWriter output)
    {
      foreach (var root in Roots())
      {
        if (root is Popup)
        {
          output.WriteLine("popup {0}", Format(root.Offset));
        }
        Dump(root, output);
      }
      foreach (var tip in Popup.Opened.OfType<ToolTip>())
      {
        output.WriteLine("tooltip {0}", tip.Content);
      }
      output.WriteLine("fullscreen {0}", Application.Current.Host.Content.IsFullScreen ? "on" : "off");
    }

    static void Dump(UIElement element, TextWriter output)
    {
      if (element.Visibility != Visibility.Visible)
      {
        return;
      }
      var framework = element as FrameworkElement;
      if (framework != null && !String.IsNullOrEmpty(framework.Name))
      {
        var line = String.Format("{0} {1} {2}", framework.Name, Format(element.Offset), Format(new Point(framework.ActualWidth, framework.ActualHeight)));
        var origin = element.GetType().GetProperty("ViewportOrigin");
        if (origin != null)
        {
          line += String.Format(" origin={0} width={1}", Format((Point)origin.GetValue(element, null)), Format(element.GetType().GetProperty("ViewportWidth").GetValue(element, null)));
        }
        if (element.Opacity != 1)
        {
          line += " opacity=" + Format(element.Opacity);
        }
        var control = element as Control;
        if (control != null && control.VisualState != null)
        {
          line += " state=" + control.VisualState;
        }
        var image = element as Image;
        if (image != null && image.Source is BitmapImage)
        {
          line += " source=" + ((BitmapImage)image.Source).UriSource;
        }
        output.WriteLine(line);
      }
      foreach (var child in element.VisualChildren)
      {
        Dump(child, output);
      }
    }

    static string Format(object value)
    {
      if (value is Point)
      {
        var p = (Point)value;
        return Format(p.X) + "," + Format(p.Y);
      }
      return Math.Round((double)value, 4).ToString(CultureInfo.InvariantCulture);
    }
  }
}

// Stand-in for the Silverlight runtime (System.Windows.Application and its host): the plug-in's side of starting a player.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
  public class Application
  {
    UIElement _rootVisual;

    public Application()
    {
      Current = this;
      Host = new SilverlightHost();
      Dispatcher.UnhandledException = Report;
    }

    public static Application Current { get; private set; }
    public SilverlightHost Host { get; private set; }

    public event StartupEventHandler Startup;
    public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

    // Setting it queues a layout pass, as Silverlight lays out after the current code returns
    public UIElement RootVisual
    {
      get { return _rootVisual; }
      set
      {
        _rootVisual = value;
        Dispatcher.CurrentDispatcher.BeginInvoke(() => Hosting.PluginHost.Layout());
      }
    }

    // An entry of the .xap the application came from; null when there is no such file or entry
    public static StreamResourceInfo GetResourceStream(Uri uriResource)
    {
      var source = Current.Host.Source;
      if (source == null || !source.IsFile || !File.Exists(source.LocalPath))
      {
        return null;
      }
      return GetResourceStream(new StreamResourceInfo(File.OpenRead(source.LocalPath), null), uriResource);
    }

    // An entry of a zip package
    public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
    {
      using (var zip = new ZipArchive(zipPackageStreamResourceInfo.Stream, ZipArchiveMode.Read))
      {
        var entry = zip.GetEntry(uriResource.OriginalString.TrimStart('/'));
        if (entry == null)
        {
          return null;
        }
        var copy = new MemoryStream();
        using (var stream = entry.Open())
        {
          stream.CopyTo(copy);
        }
        copy.Position = 0;
        return new StreamResourceInfo(copy, null);
      }
    }

    internal void RaiseStartup(IDictionary<string, string> initParams)
    {
      if (Startup != null)
      {
        Startup(this, new StartupEventArgs { InitParams = initParams });
      }
    }

    // An exception out of a handler the runtime called; true when the application handled it
    internal bool Report(Exception e)
    {
      var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
      if (UnhandledException != null)
      {
        UnhandledException(this, args);
      }
      return args.Handled;
    }
  }

  public sealed class StartupEventArgs : EventArgs
  {
    public IDictionary<string, string> InitParams { get; internal set; }
  }

  public sealed class ApplicationUnhandledExceptionEventArgs : EventArgs
  {
    public Exception ExceptionObject { get; internal set; }
    public bool Handled { get; set; }
  }
}

namespace System.Windows.Interop
{
  public sealed class SilverlightHost
  {
    public SilverlightHost()
    {
      Content = new Content();
    }

    public Uri Source { get; internal set; }
    public Content Content { get; private set; }
  }

  public sealed class Content
  {
    public bool IsFullScreen { get; set; }
  }
}

namespace System.Windows.Resources
{
  public class StreamResourceInfo
  {
    public StreamResourceInfo(Stream stream, string contentType)
    {
      Stream = stream;
    }

    public Stream Stream { get; private set; }
  }
}

namespace System.Windows.Browser
{
  public static class HtmlPage
  {
    static readonly HtmlWindow _window = new HtmlWindow();

    public static HtmlWindow Window
    {
      get { return _window; }
    }
  }

  // The browser window: what the page is asked to do is printed
  public sealed class HtmlWindow
  {
    public void Navigate(Uri navigateToUri, string target)
    {
      Console.WriteLine("navigate {0} {1}", navigateToUri, target);
    }

    public object Eval(string code)
    {
      Console.WriteLine("eval {0}", code);
      return null;
    }
  }
}

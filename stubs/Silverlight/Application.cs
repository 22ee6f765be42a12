// Stand-in for the Silverlight runtime (System.Windows.Application and its host): the plug-in's side of starting a player.
using System.Windows.Interop;

namespace System.Windows
{
  public class Application
  {
    public Application()
    {
      Current = this;
      Host = new SilverlightHost();
    }

    public static Application Current { get; private set; }
    public SilverlightHost Host { get; private set; }
  }
}

namespace System.Windows.Interop
{
  public sealed class SilverlightHost
  {
    public Uri Source { get; set; }
  }
}

namespace System.Windows.Resources
{
  public class StreamResourceInfo
  {
    public StreamResourceInfo(IO.Stream stream, string contentType)
    {
      Stream = stream;
      ContentType = contentType;
    }

    public IO.Stream Stream { get; private set; }
    public string ContentType { get; private set; }
  }
}

// Stand-in for the Silverlight plug-in: starts the player's App from a .xap, then carries out the commands on standard input.
// SilverlightHost.exe --source PATH-OR-URL-OF-THE-XAP [--size 800x600] [--init name=value,...] [--app Type,Assembly]
using System;
using System.IO;
using System.Windows;
using System.Windows.Hosting;

static class Program
{
  static int Main(string[] args)
  {
    string source = null, init = null, app = "WelteRio.Player.App, WelteRio.Player";
    var size = new Size(800, 600);
    for (int i = 0; i + 1 < args.Length; i += 2)
    {
      switch (args[i])
      {
        case "--source": source = args[i + 1]; break;
        case "--init": init = args[i + 1]; break;
        case "--app": app = args[i + 1]; break;
        case "--size":
          var parts = args[i + 1].Split('x');
          size = new Size(double.Parse(parts[0]), double.Parse(parts[1]));
          break;
      }
    }
    if (source == null)
    {
      Console.Error.WriteLine("usage: SilverlightHost.exe --source PATH-OR-URL-OF-THE-XAP [--size 800x600] [--init name=value,...]");
      return 2;
    }
    var uri = Uri.IsWellFormedUriString(source, UriKind.Absolute) ? new Uri(source) : new Uri(Path.GetFullPath(source));
    PluginHost.Start((Application)Activator.CreateInstance(Type.GetType(app, true)), uri, size, init);
    PluginHost.Run(Console.In, Console.Out);
    return 0;
  }
}

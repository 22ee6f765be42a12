using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Hosting;
using WelteRio.Player;
using WelteRio.Player.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Player.Tests
{
  // Starts the player as the stand-in plug-in does, and drives it with the host's commands
  sealed class Player
  {
    public static readonly string ClientBin = Path.Combine(FindRoot(), "examples", "ClientBin");
    readonly StringWriter _console = new StringWriter();

    // A client folder whose ad folder ads/x holds the example's collection and its scene with more XAML in it; also returns the scene
    public static string Folder(string moreXaml, out string scene)
    {
      // The folder name is random, so each call gets a fresh folder under the temp path.
      var dir = Path.Combine(Path.GetTempPath(), "player" + Path.GetRandomFileName());
      var demo = Path.Combine(ClientBin, "ads", "demo");
      Directory.CreateDirectory(Path.Combine(dir, "ads", "x"));
      File.Copy(Path.Combine(demo, "dzc_output.xml"), Path.Combine(dir, "ads", "x", "dzc_output.xml"));
      // The extra XAML goes just before the closing Ad tag, so it becomes part of the ad.
      scene = File.ReadAllText(Path.Combine(demo, "scene.xml")).Replace("</m:Ad>", moreXaml + "</m:Ad>");
      return dir;
    }

    // The player on the example ad with more XAML in its scene, and its text oldXaml (when given) replaced by newXaml
    public static Player With(string moreXaml, string init = "", string oldXaml = null, string newXaml = null)
    {
      string scene;
      var dir = Folder(moreXaml, out scene);
      File.WriteAllText(Path.Combine(dir, "ads", "x", "scene.xml"), oldXaml == null ? scene : scene.Replace(oldXaml, newXaml));
      return new Player("adFile=ads/x," + init, dir);
    }

    static string FindRoot()
    {
      var dir = AppDomain.CurrentDomain.BaseDirectory;
      // Walks up from the test binaries to the folder that holds "examples".
      while (!Directory.Exists(Path.Combine(dir, "examples")))
      {
        dir = Path.GetDirectoryName(dir);
      }
      return dir;
    }

    // The example ad, or the ad in another folder holding WelteRio.Player.xap's place
    public Player(string init = "adFile=ads/demo", string clientBin = null, Uri xap = null)
    {
      // The host and the browser print to the console, so capturing it lets Run return what they
      // printed.
      Console.SetOut(_console);
      // Ref, the console and the running application are shared statics. Each player starts with
      // an empty Ref, and tests must not run in parallel.
      Ref.Clear();
      PluginHost.Start(new App(), xap ?? new Uri(Path.Combine(clientBin ?? ClientBin, "WelteRio.Player.xap")), new Size(800, 600), init);
      // Waits up to 100 × 20 ms = 2 s, until either the root visual is set or something is
      // printed, such as an error report.
      for (int i = 0; i < 100 && Application.Current.RootVisual == null && _console.ToString() == ""; i++)
      {
        PluginHost.Wait(20);
      }
      Settle();
    }

    // All the host and the browser printed
    public string Output
    {
      get { return _console.ToString(); }
    }

    // Carries out the commands; returns what the host and the browser printed
    public string Run(params string[] commands)
    {
      // Only what is printed from this point on is returned.
      var before = _console.ToString().Length;
      foreach (var command in commands)
      {
        PluginHost.Command(command, _console);
      }
      return _console.ToString().Substring(before);
    }

    // The dump line of the named element
    public string Line(string name)
    {
      // Requiring a space or "\r" after the name keeps "Overlay" from matching "OverlayImage".
      return Run("dump").Split('\n').FirstOrDefault(l => l.StartsWith(name + " ") || l.StartsWith(name + "\r"));
    }

    // Waits until the view stands still
    public void Settle()
    {
      var last = Line("MSI");
      // Polls at most 40 × 200 ms = 8 s. The view counts as still when two MSI dumps 200 ms apart
      // are the same.
      for (int i = 0; i < 40; i++)
      {
        PluginHost.Wait(200);
        var now = Line("MSI");
        if (now == last)
        {
          return;
        }
        last = now;
      }
    }

    // After the view settles: its origin and width
    public void AssertView(double x, double y, double width)
    {
      Settle();
      var view = Viewport();
      // The tolerance is 0.002 logical units. On failure the MSI line is shown.
      Assert.True(Math.Abs(view[0] - x) < 0.002 && Math.Abs(view[1] - y) < 0.002 && Math.Abs(view[2] - width) < 0.002, Line("MSI"));
    }

    public void AssertView(double[] view)
    {
      AssertView(view[0], view[1], view[2]);
    }

    // The MultiScaleImage's aspect ratio
    public double AspectRatio
    {
      get { return ((FrameworkElement)Application.Current.RootVisual).FindName("MSI") is SeadragonDeepZoom.MultiScaleImage image ? image.AspectRatio : 0; }
    }

    // The MultiScaleImage's viewport: origin x, origin y, width
    public double[] Viewport()
    {
      // In the MSI dump line, word 3 is "origin=x,y" and word 4 is "width=w".
      var words = Line("MSI").Trim().Split(' ');
      var origin = words[3].Substring("origin=".Length).Split(',');
      return new[] { double.Parse(origin[0]), double.Parse(origin[1]), double.Parse(words[4].Substring("width=".Length)) };
    }
  }
}

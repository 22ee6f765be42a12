using System.IO;
using System.IO.Compression;
using System.Windows;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using Xunit;

namespace Player.Tests
{
  public class StartTests
  {
    static string Copy(string name, bool zipScene, bool sceneInXap)
    {
      var dir = Path.Combine(Path.GetTempPath(), name + Path.GetRandomFileName());
      var demo = Path.Combine(Player.ClientBin, "ads", "demo");
      Directory.CreateDirectory(Path.Combine(dir, "ads", "x"));
      File.Copy(Path.Combine(demo, "dzc_output.xml"), Path.Combine(dir, "ads", "x", "dzc_output.xml"));
      var zip = sceneInXap ? Path.Combine(dir, "WelteRio.Player.xap") : zipScene ? Path.Combine(dir, "ads", "x", "scene.zip") : null;
      if (zip != null)
      {
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
          archive.CreateEntryFromFile(Path.Combine(demo, "scene.xml"), "scene.xml");
        }
      }
      return dir;
    }

    [Fact]
    public void StartsFromTheXapTheSceneZipOrTheSceneXml()
    {
      foreach (var clientBin in new[] { null, Copy("zip", true, false), Copy("xap", false, true) })
      {
        var player = new Player(clientBin == null ? "adFile=ads/demo" : "adFile=ads/x", clientBin);
        var dump = player.Run("dump");
        Assert.Contains("Root 0,0 800,600", dump);
        Assert.Contains("ButtonPlay ", dump);
        Assert.InRange(player.Viewport()[2], 0.98, 1.0);
        Assert.Contains("Overlay.png", dump);
      }
    }

    [Fact]
    public void InitParamNamedAfterAnActionSetsItsUrl()
    {
      new Player("adFile=ads/demo,offerUrl=http://init.example/");
      Assert.Equal("http://init.example/", Ref.Resolve<ClickThroughAction>("offerUrl").URL);
    }

    [Fact]
    public void WrongVersionHeaderIsReportedToTheBrowser()
    {
      var dir = Copy("bad", false, false);
      var scene = File.ReadAllText(Path.Combine(Player.ClientBin, "ads", "demo", "scene.xml"));
      File.WriteAllText(Path.Combine(dir, "ads", "x", "scene.xml"), scene.Replace("v1.0.0.1", "v0.9"));
      var output = new Player("adFile=ads/x", dir).Output;
      Assert.Null(Application.Current.RootVisual);
      Assert.Contains("eval throw new Error(\"Unhandled Error in Silverlight 2 Application Incorrect XAML version", output);
    }
  }
}

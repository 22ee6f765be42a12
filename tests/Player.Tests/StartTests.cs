/*
 * Start-up tests. The player must load its scene from the example's scene.xml, from a scene.zip in
 * the ad folder, or from scene.xml packed in the xap's place. An init parameter named after an
 * action sets that action's URL, and a scene whose version text is altered must be reported to the
 * browser with no root visual.
 */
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
    /// <summary>
    /// Player.Folder copies only dzc_output.xml, so the scene exists only inside this archive. The
    /// archive is written either as the client folder's WelteRio.Player.xap or as ads/x/scene.zip.
    /// </summary>
    static string Copy(bool zipScene, bool sceneInXap)
    {
      string scene;
      var dir = Player.Folder("", out scene);
      var zip = sceneInXap ? Path.Combine(dir, "WelteRio.Player.xap") : Path.Combine(dir, "ads", "x", "scene.zip");
      using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
      using (var writer = new StreamWriter(archive.CreateEntry("scene.xml").Open()))
      {
        writer.Write(scene);
      }
      return dir;
    }

    [Fact]
    public void StartsFromTheXapTheSceneZipOrTheSceneXml()
    {
      // null means the example client folder with its plain scene.
      foreach (var clientBin in new[] { null, Copy(true, false), Copy(false, true) })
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
      // offerUrl matches an action registered under that name, so its URL comes from the init
      // string.
      new Player("adFile=ads/demo,offerUrl=http://init.example/");
      Assert.Equal("http://init.example/", Ref.Resolve<ClickThroughAction>("offerUrl").URL);
    }

    [Fact]
    public void WrongVersionHeaderIsReportedToTheBrowser()
    {
      var output = Player.With("", "", "v1.0.0.1", "v0.9").Output;
      Assert.Null(Application.Current.RootVisual);
      Assert.Contains("eval throw new Error(\"Unhandled Error in Silverlight 2 Application Incorrect XAML version", output);
    }
  }
}

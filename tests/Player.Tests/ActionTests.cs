/*
 * Runs the whole player through the Player helper, which sends commands such as click, move,
 * enter, press and wait and returns the output lines. Lines starting with "navigate" record
 * browser navigation. A local HttpListener server records the paths asked of it, so tracking and
 * Atlas deployment can be checked. Other tests pass extra trigger markup to Player.With and check
 * click-through, conditional triggers, BeforeNavigate filtering, ControlStoryboard and
 * TimerService ticks. Ref.Resolve reaches the loaded objects from the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using WelteRio.Player.Platform;
using Xunit;

namespace Player.Tests
{
  public class ActionTests
  {
    // Whole view: left page at element (200, 250), offer at (545, 90), bottom right page at (600, 400)
    [Fact]
    public void ClickThroughNavigatesTheBrowserToTheInitParamUrlAndNotTheView()
    {
      // Init parameters are comma-separated name=value pairs, and offerUrl supplies the
      // click-through target.
      var player = new Player("adFile=ads/demo,offerUrl=http://init.example/");
      var before = player.Viewport();
      Assert.Contains("navigate http://init.example/ _blank", player.Run("click MSI 545 90"));
      // The click navigates the browser and leaves the view unchanged.
      player.AssertView(before);
    }

    [Fact]
    public void ConditionalTriggerActsOnlyWhileTheItemIsShownLargeEnough()
    {
      var player = new Player();
      // A click on the bottom page first does nothing. It navigates only after the menu has
      // brought that page up large enough and the view has settled.
      Assert.DoesNotContain("navigate", player.Run("click MSI 600 400"));
      player.Run("enter MainMenuButton", "press MenuBottom");
      player.Settle();
      Assert.Contains("navigate http://www.example.com/bottom _blank", player.Run("click MSI 400 300"));
    }

    // A server on this machine that records the paths asked of it and answers them from the given files (else 404)
    sealed class Server : IDisposable
    {
      readonly HttpListener _listener = new HttpListener();
      public readonly List<string> Asked = new List<string>();
      public readonly string Url;

      public Server(IDictionary<string, string> files)
      {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Binding to port 0 lets the system choose a free loopback port. The probe stops so that
        // HttpListener can take the port.
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        AsyncCallback next = null;
        next = result =>
        {
          // After Dispose closes the listener, the pending EndGetContext throws
          // ObjectDisposedException or HttpListenerException, and both are swallowed so the
          // callback ends quietly.
          try
          {
            var context = _listener.EndGetContext(result);
            // Accepts the next request before answering this one, so the listener keeps serving.
            _listener.BeginGetContext(next, null);
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            // The callbacks run on pool threads, so additions to Asked and the test's reads of it
            // both take this lock.
            lock (Asked) Asked.Add(path);
            string text;
            // A path not among the files gets 404 with an empty body.
            context.Response.StatusCode = files.TryGetValue(path, out text) ? 200 : 404;
            using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(text ?? "");
          }
          catch (ObjectDisposedException) { }
          catch (HttpListenerException) { }
        };
        _listener.BeginGetContext(next, null);
      }

      public void Dispose()
      {
        _listener.Close();
      }
    }

    [Fact]
    public void TrackingActionRequestsItsUrl()
    {
      using (var server = new Server(new Dictionary<string, string>()))
      {
        var player = new Player("adFile=ads/demo,trackUrl=" + server.Url + "track");
        // The wait gives the tracking request time to reach the server.
        player.Run("click MSI 545 90", "wait 500");
        Assert.Contains("track", server.Asked);
      }
    }

    [Fact]
    public void AtlasDeploymentReadsTheSceneBesideTheXapAndAsksItsTiles()
    {
      var scene = File.ReadAllText(Path.Combine(Player.ClientBin, "ads", "demo", "scene.xml"));
      using (var server = new Server(new Dictionary<string, string> { { "scene.xml", scene } }))
      {
        // The xap URL points at the server, so scene.xml is asked for in the same folder as the
        // xap.
        var player = new Player("deployment=Atlas", null, new Uri(server.Url + "WelteRio.Player.xap"));
        Assert.Contains("Root 0,0 800,600", player.Run("dump"));
        Assert.Equal(1.5, player.AspectRatio, 6);
        player.Run("wait 500");
        lock (server.Asked)
        {
          Assert.Contains("scene.xml", server.Asked);
          // Tile names are level/column_row. At level 11, column 4 of row 3 is requested but row 4
          // is not.
          Assert.Contains("11/0_0.jpg", server.Asked);
          Assert.Contains("11/4_3.jpg", server.Asked);
          Assert.DoesNotContain("11/0_4.jpg", server.Asked);
        }
      }
    }

    [Fact]
    public void AnActiveActionOnBeforeNavigateStopsTheNavigationWithinItsFilterInterval()
    {
      var player = Player.With(@"<c:EventTrigger Source='item1' EventName='BeforeNavigate'>
        <c:FilteredAction Interval='0:0:5'><c:ClickThroughAction URL='http://www.example.com/left' /></c:FilteredAction>
      </c:EventTrigger>");
      var before = player.Viewport();
      Assert.Contains("navigate http://www.example.com/left _blank", player.Run("click MSI 200 250"));
      player.AssertView(before);
      // The second click comes within the 5 s filter interval: no navigation follows, and the view
      // moves instead.
      Assert.DoesNotContain("navigate", player.Run("wait 400", "click MSI 200 250"));
      player.AssertView(-0.1056, 0.0667, 0.7111);
    }

    [Fact]
    public void ControlStoryboardStartsAndStopsTheSlideshow()
    {
      var player = Player.With(@"<c:EventTrigger Source='viewer' EventName='InitComplete'>
        <c:ControlStoryboard Storyboard='slideshow' Action='Start' />
      </c:EventTrigger>
      <p:TimerService p:Ref.Key='stopTimer' Interval='0:0:1.5' IsEnabled='True' />
      <c:EventTrigger Source='stopTimer' EventName='Tick'>
        <c:ControlStoryboard Storyboard='slideshow' Action='Stop' />
      </c:EventTrigger>");
      var slideshow = Ref.Resolve<Storyboard>("slideshow");
      Assert.Equal(ClockState.Active, slideshow.GetCurrentState());
      player.AssertView(-0.1056, 0.0667, 0.7111);
      // The StopIcon line shows no opacity while the slideshow runs.
      Assert.DoesNotContain("opacity", player.Line("StopIcon"));
      player.Run("wait 1500");
      // The 1.5 s timer has stopped the slideshow, and two more seconds leave the view where it
      // was.
      Assert.Equal(ClockState.Stopped, slideshow.GetCurrentState());
      player.Run("wait 2000");
      player.AssertView(-0.1056, 0.0667, 0.7111);
    }

    [Fact]
    public void ControlStoryboardOnClickedRunsOnTheClickAndNotOnHover()
    {
      var player = Player.With(@"<c:EventTrigger Source='item2' EventName='Clicked'><c:ControlStoryboard Storyboard='slideshow' Action='Start' /></c:EventTrigger>");
      var slideshow = Ref.Resolve<Storyboard>("slideshow");
      player.Run("move MSI 683 185");
      // Moving the pointer over the item does not start the slideshow. Only the click does.
      Assert.Equal(ClockState.Stopped, slideshow.GetCurrentState());
      player.Run("click MSI 683 185");
      Assert.Equal(ClockState.Active, slideshow.GetCurrentState());
    }

    [Fact]
    public void TimerServiceTickRunsItsActionWhileEnabled()
    {
      var player = Player.With(@"<p:TimerService p:Ref.Key='timer' Interval='0:0:0.2' IsEnabled='True' />
      <c:EventTrigger Source='timer' EventName='Tick'><c:ClickThroughAction URL='http://www.example.com/tick' /></c:EventTrigger>");
      // One second at 0.2 s allows about 5 ticks. The range 2 to 6 allows for timing.
      Assert.InRange(Regex.Matches(player.Run("wait 1000"), "navigate http://www.example.com/tick").Count, 2, 6);
      Ref.Resolve<TimerService>("timer").IsEnabled = false;
      // Disabling the timer from the test stops further navigation.
      Assert.DoesNotContain("navigate", player.Run("wait 500"));
    }
  }
}

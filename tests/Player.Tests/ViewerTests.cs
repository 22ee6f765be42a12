/*
 * End-to-end tests of the example ad on an 800x600 control, driven by the host's text commands:
 * click, move, drag, wheel, button presses, menu, slideshow and overlay. Most tests check the
 * settled viewport against the view constants, within 0.002, or read named lines from the dump. At
 * turns logical ad points into control pixels using the current viewport, and Numbers reads a box
 * from a dump line. Several tests wait on the player's timing: the tooltip and menu-close delays,
 * the double-click window and the slide interval.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using WelteRio.Player.Model;
using WelteRio.Player.Platform;
using Xunit;

namespace Player.Tests
{
  public class ViewerTests
  {
    // The example ad's views: the whole ad, and each item centred to the 800x600 control
    static readonly double[] Home = { 0, -0.0417, 1 }, Left = { -0.1056, 0.0667, 0.7111 }, TopRight = { 0.55, 0.0167, 0.4 }, BottomRight = { 0.55, 0.35, 0.4 }, Offer = { 0.6, 0.0604, 0.15 };

    static void AssertView(Player player, double[] view)
    {
      player.AssertView(view[0], view[1], view[2]);
    }

    // The element point over a logical point of the ad image (y in units of the image height)
    static string At(Player player, double x, double y)
    {
      // Scale is pixels per logical unit, 800 px across the view width. Dividing y by 1.5 turns
      // image-height units into width units. In Home, (0.25, 0.5) gives x 200 and y
      // (0.3333+0.0417)*800 = 300.
      var view = player.Viewport();
      var scale = 800 / view[2];
      return ((x - view[0]) * scale).ToString(CultureInfo.InvariantCulture) + " " + ((y / 1.5 - view[1]) * scale).ToString(CultureInfo.InvariantCulture);
    }

    static double[] Numbers(string line, int from)
    {
      // Splits on spaces and commas, skips the words before the box and takes x, y, width and
      // height.
      return line.Trim().Split(' ', ',').Skip(from).Take(4).Select(double.Parse).ToArray();
    }

    [Fact]
    public void ClickOnAnItemZoomsToItAndRecordsIt()
    {
      var player = new Player();
      // Back starts disabled and enables once the click's zoom is recorded.
      Assert.Contains("state=MyDisabled", player.Line("ButtonBack"));
      player.Run("click MSI " + At(player, 0.25, 0.5));
      AssertView(player, Left);
      Assert.Contains("state=MyEnabled", player.Line("ButtonBack"));
    }

    [Fact]
    public void HoverHighlightsTheItemAndOpensItsTooltipAfterItsDelay()
    {
      var player = new Player();
      var view = player.Viewport();
      var scale = 800 / view[2];
      var dump = player.Run("move MSI 200 250", "dump");
      // The expected box is the item at x 0.05 and y 0.1 (height units), 0.4 wide and 0.8 high,
      // scaled to pixels and compared within half a pixel.
      var box = Numbers(player.Line("Highlighting"), 1);
      Assert.Equal(new[] { (0.05 - view[0]) * scale, (0.1 / 1.5 - view[1]) * scale, 0.4 * scale, 0.8 / 1.5 * scale }, box, new Near());
      // The 16x16 cursor is drawn 8 px up and left of the mouse at 200,250.
      Assert.Contains("ActionCursor 192,242 16,16", dump);
      Assert.DoesNotContain("tooltip", dump);
      Assert.Contains("tooltip The left page", player.Run("wait 700", "dump"));
      dump = player.Run("move MSI 795 595", "dump");
      Assert.DoesNotContain("Highlighting", dump);
      Assert.DoesNotContain("tooltip", dump);

      player.Run("move MSI 200 250");
      // The tooltip is cleared while its delay runs, so neither a tooltip nor an error through
      // eval may appear.
      MyToolTipService.SetToolTip(Ref.Resolve<AdItem>("item1"), null);
      dump = player.Run("wait 700", "dump");
      Assert.DoesNotContain("tooltip", dump);
      Assert.DoesNotContain("eval", dump);
    }

    [Fact]
    public void DragPansTheViewWithoutAClick()
    {
      var player = new Player();
      var before = player.Viewport();
      // Dragging 100 px left and 50 up moves the origin the other way by 100*width/800 and
      // 50*width/800. Back stays disabled, so the drag was neither a click nor recorded.
      player.Run("down MSI 400 300", "move MSI 401 301", "move MSI 300 250", "up MSI 300 250");
      player.AssertView(before[0] + 100 * before[2] / 800, before[1] + 50 * before[2] / 800, before[2]);
      Assert.Contains("state=MyDisabled", player.Line("ButtonBack"));
    }

    [Fact]
    public void SecondClickWithinTheDoubleClickTimeIsNotAClick()
    {
      var player = new Player();
      // Both clicks fall inside the double-click time, so only one navigation is expected. After
      // 350 ms a click counts again.
      var offer = At(player, 0.675, 0.175);
      var output = player.Run("click MSI " + offer, "click MSI " + offer);
      Assert.Single(Regex.Matches(output, "navigate http://www.example.com/offer _blank"));
      Assert.Contains("navigate", player.Run("wait 350", "click MSI " + offer));
    }

    [Fact]
    public void WheelZoomsAboutTheMouseNoFurtherOutThanTheLimit()
    {
      var player = new Player();
      var before = player.Viewport();
      player.Run("wheel MSI 120 200 150");
      // The wheel keeps the logical point under the mouse fixed. The new origin is that point
      // minus 200 or 150 px at the new width, and one notch divides the width by 1.4.
      var fixedX = before[0] + 200 * before[2] / 800;
      var fixedY = before[1] + 150 * before[2] / 800;
      var width = before[2] / 1.4;
      player.AssertView(fixedX - 200 * width / 800, fixedY - 150 * width / 800, width);
      for (int i = 0; i < 6; i++)
      {
        // Six notches out would pass the limit, so the width must end between 1.4 and 2.
        player.Run("wheel MSI -120 200 150");
      }
      player.Settle();
      Assert.InRange(player.Viewport()[2], 1.4, 2);
    }

    [Fact]
    public void ZoomButtonsZoomAboutTheCentreAndExpandTogglesFullScreen()
    {
      var player = new Player();
      var before = player.Viewport();
      player.Run("press ButtonZoomIn");
      var width = before[2] / 1.4;
      // The centre (400, 300 px) stays fixed, so the origin moves by 400 and 300 px times the
      // width lost.
      player.AssertView(before[0] + 400 * (before[2] - width) / 800, before[1] + 300 * (before[2] - width) / 800, width);
      player.Run("press ButtonZoomOut");
      player.AssertView(before[0], before[1], before[2]);
      player.Run("press ButtonHome");
      AssertView(player, Home);
      // Home after a zoom and a 2 s wait still returns to Home.
      player.Run("press ButtonZoomIn", "wait 2000", "press ButtonHome");
      AssertView(player, Home);
      Assert.Contains("fullscreen on", player.Run("press ButtonExpand", "dump"));
      Assert.Contains("fullscreen off", player.Run("press ButtonExpand", "dump"));
    }

    [Fact]
    public void UpHomeBackAndForthNavigate()
    {
      var player = new Player();
      player.Run("click MSI " + At(player, 0.3, 0.2));
      AssertView(player, Left);
      // Up goes to the parent. From Left that is the whole ad, and from Offer it is TopRight,
      // which holds it.
      player.Run("press ButtonUp");
      AssertView(player, Home);
      player.Run("enter MainMenuButton", "press MenuOffer");
      AssertView(player, Offer);
      player.Run("press ButtonUp");
      AssertView(player, TopRight);
      player.Run("press ButtonBack");
      AssertView(player, Offer);
      // Forth enables after Back and disables again at the end of the history.
      Assert.Contains("state=MyEnabled", player.Line("ButtonForth"));
      player.Run("press ButtonForth");
      AssertView(player, TopRight);
      Assert.Contains("state=MyDisabled", player.Line("ButtonForth"));
      player.Run("press ButtonHome");
      AssertView(player, Home);
    }

    [Fact]
    public void MenuOpensItsSubmenuNavigatesToTheTaggedItemAndCloses()
    {
      var player = new Player();
      var dump = player.Run("enter MainMenuButton", "dump");
      Assert.Contains("popup 150,40", dump);
      Assert.Contains("MenuOffer ", dump);
      dump = player.Run("press MenuOffer", "dump");
      Assert.DoesNotContain("popup", dump);
      AssertView(player, Offer);

      // Right after leaving, the popup stays open, and it closes after the delay.
      player.Run("leave MainMenuButton", "enter MainMenuButton", "leave MainMenuButton");
      Assert.Contains("popup", player.Run("dump"));
      Assert.DoesNotContain("popup", player.Run("wait 700", "dump"));

      // A Rectangle is inserted before MenuOffer in the submenu, and the press must still reach
      // MenuOffer.
      player = Player.With("", "", "<menu:MenuItemBtn x:Name=\"MenuOffer\"", "<Rectangle Height=\"2\" /><menu:MenuItemBtn x:Name=\"MenuOffer\"");
      player.Run("enter MainMenuButton", "press MenuOffer");
      AssertView(player, Offer);
    }

    [Fact]
    public void PlayGoesThroughTheSlidesUntilTheUserActs()
    {
      var player = new Player();
      Assert.Contains("ButtonPlay ", player.Run("dump"));
      // The stop icon is hidden until the slideshow plays.
      Assert.Contains("opacity=0", player.Line("StopIcon"));
      player.Run("press ButtonPlay");
      AssertView(player, TopRight);
      Assert.DoesNotContain("opacity", player.Line("StopIcon"));
      player.Run("wait 3000");
      AssertView(player, BottomRight);
      // Any click on the image stops the slideshow, so the view stays at BottomRight.
      player.Run("click MSI 10 10");
      Assert.Contains("opacity=0", player.Line("StopIcon"));
      player.Run("wait 3000");
      AssertView(player, BottomRight);

      // With no ButtonPlay, InitComplete starts the slideshow, and the first settled view is Left.
      // Home must still work without an error through eval.
      player = Player.With(@"<c:EventTrigger Source='viewer' EventName='InitComplete'><c:ControlStoryboard Storyboard='slideshow' Action='Start' /></c:EventTrigger>",
        "", "x:Name=\"ButtonPlay\"", "x:Name=\"NoPlayButton\"");
      AssertView(player, Left);
      player.Run("press ButtonHome");
      AssertView(player, Home);
      Assert.DoesNotContain("eval", player.Output);
    }

    [Fact]
    public void OverlayHidesWhileTheMouseIsOverTheRoot()
    {
      var player = new Player();
      Assert.EndsWith("ads/demo/Overlay.png", player.Line("OverlayImage").Trim());
      Assert.DoesNotContain("opacity", player.Line("Overlay"));
      // Entering the root fades the overlay out within 500 ms, and leaving brings it back.
      player.Run("enter Root", "wait 500");
      Assert.Contains("opacity=0", player.Line("Overlay"));
      player.Run("leave Root", "wait 500");
      Assert.DoesNotContain("opacity", player.Line("Overlay"));
    }

    /// <summary>
    /// Treats values within half a pixel as equal. The constant hash keeps such values hashing
    /// alike.
    /// </summary>
    sealed class Near : System.Collections.Generic.IEqualityComparer<double>
    {
      public bool Equals(double a, double b) { return System.Math.Abs(a - b) < 0.5; }
      public int GetHashCode(double d) { return 0; }
    }
  }
}

/*
 * Tests platform and shared helpers: XElement read helpers that keep defaults, building XAML
 * namespaces, TreeNode sibling links, the AdItems collection through the non-generic IList,
 * TimerService, and the open delay of MyToolTipService. InGerman switches the thread culture
 * around one call, and ConditionTests uses it too. The timer and tooltip tests move time forward
 * by running the current Dispatcher for fixed spans.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using WelteRio.Player.Model;
using WelteRio.Player.Platform;
using WelteRio.Shared;
using Xunit;

namespace Model.Tests
{
  public class PlatformTests
  {
    [Fact]
    public void SafeReadHelpersKeepDefaultsForMissingParts()
    {
      var e = XElement.Parse("<a n='3'><s>text</s><d>2.5</d></a>");
      string s = "x";
      e.SafeReadValue("s", ref s);
      double d = 0;
      e.SafeReadValue("d", ref d);
      int n = 0;
      e.SafeReadAttributeValue("n", ref n);
      Assert.Equal(new object[] { "text", 2.5, 3 }, new object[] { s, d, n });
      Assert.Equal("none", e.SafeReadValue("missing", "none"));
      Assert.Equal(7.0, e.SafeReadValue("missing", 7.0));
      Assert.Equal(9, e.SafeIntAttributeValue("missing", 9));
      Assert.Equal("dflt", e.SafeAttributeValue("missing", "dflt"));

      // Under German culture "2.5" still reads as 2.5, so the helper does not parse with the
      // current culture.
      InGerman(() => Assert.Equal(2.5, e.SafeReadValue("d", 0.0)));
    }

    // Runs the action with a comma as the decimal separator
    internal static void InGerman(Action action)
    {
      var culture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        action();
      }
      finally
      {
        // Restored in finally so that a failing assert inside the action does not leave later
        // tests in German.
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void BuildXamlNamespaceMapsDeclaredNamespacesToTheirPrefix()
    {
      var ns = XmlExtensions.BuildXamlNamespace("WelteRio.Player.Model", "Asm");
      Assert.Equal("clr-namespace:WelteRio.Player.Model;assembly=Asm", ns.XmlNamespace);
      Assert.Equal("p", ns.Prefix);
      // A namespace that has no declared prefix yields null.
      Assert.Null(XmlExtensions.BuildXamlNamespace("Nowhere", "Asm"));
    }

    [Fact]
    public void TreeNodeInsertsAndRemovesSubtrees()
    {
      var root = new TreeNode<int>();
      var b = root.AddChild(2);
      var a = root.AddChild(1);
      // AddChild puts its node first, so adding 2 and then 1 gives the order 1, 2. InsertChild(3,
      // b) then places 3 after b.
      var c = root.InsertChild(3, b);
      Assert.Equal(new[] { 1, 2, 3 }, root.Children.Select(n => n.Data));
      b.RemoveSubtree();
      Assert.Equal(new[] { 1, 3 }, root.Children.Select(n => n.Data));
      // Removing b relinks its neighbours, so c's Prev becomes a. Removing a then makes c the
      // first child.
      Assert.Same(a, c.Prev);
      a.RemoveSubtree();
      Assert.Same(c, root.FirstChild);
    }

    [Fact]
    public void XamlCollectionWorksThroughIList()
    {
      IList list = new AdItems();
      var one = new AdItem();
      var two = new AdItem();
      Assert.Equal(0, list.Add(one));
      // Insert at 0 moves the earlier item to index 1.
      list.Insert(0, two);
      Assert.Equal(1, list.IndexOf(one));
      Assert.True(list.Contains(two));
      list.Remove(two);
      Assert.Same(one, list[0]);
      // A value that is not an AdItem is refused with an InvalidCastException.
      Assert.Throws<InvalidCastException>(() => list.Add("not an item"));
    }

    [Fact]
    public void TimerServiceTicksOnlyWhileEnabled()
    {
      var ticks = 0;
      var timer = new TimerService { Interval = TimeSpan.FromMilliseconds(20) };
      timer.Tick += (s, e) => ticks++;
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(60));
      Assert.Equal(0, ticks);
      timer.IsEnabled = true;
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(200));
      // 200 ms at 20 ms allows about 10 ticks. The range 2 to 11 allows for dispatcher timing.
      Assert.InRange(ticks, 2, 11);
      timer.IsEnabled = false;
      var stopped = ticks;
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(60));
      Assert.Equal(stopped, ticks);
    }

    [Fact]
    public void ToolTipOpensAfterItsDelayAndClosesOnLeave()
    {
      var removed = new Image();
      MyToolTipService.SetToolTip(removed, "gone");
      // The tooltip is cleared while its open delay is still running, so the pending timer must
      // cope with finding none.
      MyToolTipService.OnOwnerMouseEnter(removed, null);
      MyToolTipService.SetToolTip(removed, null);
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(650)); // its open timer finds no tooltip

      var owner = new Image();
      MyToolTipService.SetToolTip(owner, "hint");
      var tip = (ToolTip)owner.GetValue(MyToolTipService.ToolTipObjectProperty);
      MyToolTipService.OnOwnerMouseEnter(owner, null);
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(200));
      Assert.False(tip.IsOpen);
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(450));
      // Not open after 200 ms but open after 650 ms in all, so the open delay lies between those
      // two times.
      Assert.True(tip.IsOpen);
      MyToolTipService.OnOwnerMouseEnter(new Image(), null);
      // Entering another owner closes this tooltip at once.
      Assert.False(tip.IsOpen);
    }
  }
}

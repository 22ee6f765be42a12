/*
 * Tests of the rule model: threshold parsing and comparison, the size, visibility and interval
 * conditions, filtered actions, assignments, action groups and the MultiScaleImage's viewport
 * animation. The test class is its own IAdStateProvider. Context puts a fresh AdState with the
 * given visible rect and a 1000x1000 displayed image on this object, registers the object with
 * Ref.Add, and wraps new ActionEventArgs in an ActionContext. The conditions and actions under
 * test are then evaluated against that context. The interval and filter tests rely on Thread.Sleep
 * of 80 or 150 ms against intervals of 50 or 100 ms, so they depend on wall-clock timing.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Hosting;
using System.Windows.Markup;
using SeadragonDeepZoom;
using WelteRio.Player.Model;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using Xunit;

namespace Player.Tests
{
  // The rules the player's actions and conditions rest on
  public class RuleTests : IAdStateProvider
  {
    /// <summary>
    /// Replaced on every Context call, so it always holds the rect passed to the latest call, not
    /// one per context object.
    /// </summary>
    public AdState AdState { get; private set; }

    /// <summary>
    /// The visible rect is in the ad's logical units, and simulate becomes
    /// ActionEventArgs.Simulate. The Assign test shows that a simulated Assign leaves its target
    /// unchanged but still reports ActiveAction.
    /// </summary>
    ActionContext Context(Rect visible, bool simulate = false)
    {
      AdState = new AdState { VisibleRect = visible, DisplayedImageSize = new Size(1000, 1000) };
      Ref.Add<IAdStateProvider>(this);
      return new ActionContext(new ActionEventArgs { Simulate = simulate });
    }

    /// <summary>
    /// Uses the same converter whose invariant round trip the first test checks.
    /// </summary>
    static Threshold Parse(string s)
    {
      return (Threshold)new ThresholdConverter().ConvertFromInvariantString(s);
    }

    [Fact]
    public void ThresholdParsesAndComparesPercentsAndPixelsWithTolerance()
    {
      // The first two CompareTo arguments act as part and whole. For example, 4 of 10 is 40%,
      // below 50-5=45, so LessThan; 5.4 is 54%, inside 45..55, so Equal; 6 is 60%, above 55, so
      // GreaterThan.
      var percents = Parse("50±5%");
      Assert.Equal(new[] { 50.0, 5.0 }, new[] { percents.Value, percents.Tolerance });
      Assert.Equal(ConstraintType.LessThan, percents.CompareTo(4, 10, 0));
      Assert.Equal(ConstraintType.Equal, percents.CompareTo(5.4, 10, 0));
      Assert.Equal(ConstraintType.GreaterThan, percents.CompareTo(6, 10, 0));

      // A bare number is read as pixels. The asserted outcomes fit 0.05 of a whole of 1 at 1000
      // pixels being 50 px, below 100, and 0.2 being 200 px, above it.
      var pixels = Parse("100");
      Assert.Equal(ThresholdUnitType.Pixels, pixels.UnitType);
      Assert.Equal(ConstraintType.LessThan, pixels.CompareTo(0.05, 1, 1000));
      Assert.Equal(ConstraintType.GreaterThan, pixels.CompareTo(0.2, 1, 1000));

      // German formatting uses a comma as the decimal separator. The parse, the XAML load and the
      // back-conversion must still read and write '.', and the finally block restores the culture
      // for later tests.
      var culture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        var decimals = Parse("0.5±0.25%");
        Assert.Equal(new[] { 0.5, 0.25 }, new[] { decimals.Value, decimals.Tolerance });
        // The XAML attribute goes through the Threshold type's own conversion, so a
        // culture-dependent parse would misread 0.5 here.
        Assert.Equal(0.5, ((SizeCondition)XamlReader.Load("<SizeCondition xmlns='clr-namespace:WelteRio.Player.Model.Configuration;assembly=WelteRio.Player' Width='0.5%' />")).Width.Value);
        Assert.Equal("0.5±0.25%", new ThresholdConverter().ConvertToInvariantString(decimals));
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void SizeAndVisibilityConditionsJudgeEachSide()
    {
      // The item spans 0.2 to 0.4 on both axes. In a 0.4x0.4 view it takes 50% of each side, above
      // 40%. When either side of the view is 1, the item takes only 20% of that side, so one
      // failing side is enough to fail.
      var item = new AdItem { X = 0.2, Y = 0.2, Width = 0.2, Height = 0.2 };
      var large = new SizeCondition { Width = Parse("40%"), Height = Parse("40%"), Constraint = ConstraintType.GreaterThan };
      Assert.True(large.Evaluate(item, Context(new Rect(0, 0, 0.4, 0.4))));
      Assert.False(large.Evaluate(item, Context(new Rect(0, 0, 0.4, 1))));
      Assert.False(large.Evaluate(item, Context(new Rect(0, 0, 1, 0.4))));

      // In the full view the item is wholly visible. A view starting at 0.35 shows only 0.35..0.4,
      // which is 0.05 of 0.2, or 25%, on that axis. A view starting at 0.5 on both axes misses the
      // item entirely.
      var visible = new VisibilityCondition { Horizontal = Parse("50%"), Vertical = Parse("50%") };
      Assert.True(visible.Evaluate(item, Context(new Rect(0, 0, 1, 1))));
      Assert.False(visible.Evaluate(item, Context(new Rect(0.35, 0, 1, 1))));
      Assert.False(visible.Evaluate(item, Context(new Rect(0, 0.35, 1, 1))));
      Assert.False(visible.Evaluate(item, Context(new Rect(0.5, 0.5, 1, 1))));
    }

    [Fact]
    public void IntervalConditionHoldsOnlyAfterItsIntervalOnceOrRepeating()
    {
      // The whole ad is visible, and the loop runs the once case first, then the repeating case.
      var context = Context(new Rect(0, 0, 1, 1));
      foreach (var repeat in new[] { false, true })
      {
        var item = new AdItem();
        // Zero thresholds make the child true whenever the 1x1 item is in view, so only the
        // interval decides the result.
        var always = new VisibilityCondition { Horizontal = Parse("0%"), Vertical = Parse("0%") };
        var condition = new IntervalCondition { Child = always, Interval = TimeSpan.FromMilliseconds(50), AutoRepeat = repeat };
        item.Width = item.Height = 1;
        // The first evaluation only starts the interval. After 80 ms it holds once, is false
        // straight after, and after another 80 ms holds again only when AutoRepeat is set.
        Assert.False(condition.Evaluate(item, context));
        Thread.Sleep(80);
        Assert.True(condition.Evaluate(item, context));
        Assert.False(condition.Evaluate(item, context));
        Thread.Sleep(80);
        Assert.Equal(repeat, condition.Evaluate(item, context));
      }

      // Two conditions on the same item keep separate clocks. In the first assertion the first
      // call is false, so || evaluates the second too. In the second assertion the first is true,
      // so && evaluates the second as well.
      var both = new AdItem { Width = 1, Height = 1 };
      var first = new IntervalCondition { Child = new VisibilityCondition(), Interval = TimeSpan.FromMilliseconds(50) };
      var second = new IntervalCondition { Child = new VisibilityCondition(), Interval = TimeSpan.FromMilliseconds(50) };
      Assert.False(first.Evaluate(both, context) || second.Evaluate(both, context));
      Thread.Sleep(80);
      Assert.True(first.Evaluate(both, context) && second.Evaluate(both, context));
    }

    [Fact]
    public void FilteredActionRunsNotAgainWithinItsInterval()
    {
      var target = new Button();
      var filtered = new FilteredAction { Interval = TimeSpan.FromMilliseconds(100), Child = new Assign { Target = target, Property = "Tag", Value = "set" } };
      // The first run goes through the filter and sets Tag.
      filtered.Execute(Context(new Rect()));
      Assert.Equal("set", target.Tag);
      // Tag is cleared so a second run would show. Within 100 ms the child is skipped, and after
      // 150 ms it runs again.
      target.Tag = null;
      filtered.Execute(Context(new Rect()));
      Assert.Null(target.Tag);
      Thread.Sleep(150);
      filtered.Execute(Context(new Rect()));
      Assert.Equal("set", target.Tag);
    }

    [Fact]
    public void AssignConvertsTheValueResolvesReferencesAndGroupsRunInOrder()
    {
      // Registering the timer under "timer" lets an Assign name its target by string. The other
      // Assign passes the object itself.
      var timer = new TimerService();
      Ref.Add(null, "timer", timer);
      var group = new ActionsGroup();
      // "True" and "False" are strings converted to bool, while the TimeSpan goes in as is.
      // Children run in order, so the final False wins.
      group.Children.Add(new Assign { Target = "timer", Property = "IsEnabled", Value = "True" });
      group.Children.Add(new Assign { Target = timer, Property = "Interval", Value = TimeSpan.FromSeconds(2) });
      group.Children.Add(new Assign { Target = "timer", Property = "IsEnabled", Value = "False" });
      var context = Context(new Rect());
      group.Execute(context);
      Assert.False(timer.IsEnabled);
      Assert.Equal(TimeSpan.FromSeconds(2), timer.Interval);
      Assert.Equal(ActionEventResult.ActiveAction, context.Result);

      var simulated = Context(new Rect(), true);
      new Assign { Target = timer, Property = "IsEnabled", Value = "True" }.Execute(simulated);
      Assert.False(timer.IsEnabled);
      Assert.Equal(ActionEventResult.ActiveAction, simulated.Result);

      // An unknown property must not throw. A null Value must set Tag to null rather than being
      // skipped.
      var button = new Button { Tag = "old" };
      new Assign { Target = button, Property = "Missing", Value = "x" }.Execute(Context(new Rect()));
      new Assign { Target = button, Property = "Tag", Value = null }.Execute(Context(new Rect()));
      Assert.Null(button.Tag);
    }

    [Fact]
    public void ViewportAnimationEndsAtTheLastRectAskedAndGivesTheSpringsBack()
    {
      var image = new MultiScaleImage();
      // The 800x600 layout gives the image a size, so rects can be laid out against it.
      PluginHost.Layout(image, new Size(800, 600));
      // The first rect lies far outside the image and is superseded at once by the second, so the
      // animation must end at the second.
      image.AnimateToRect(new Rect(40, 30, 0.01, 0.0075));
      image.AnimateToRect(new Rect(0.25, 0.25, 0.5, 0.375));
      // Waits up to 100 x 50 ms for the animation to end, then 300 ms more for the view to rest.
      for (int i = 0; i < 100 && MultiScaleImageExtensions.IsAnimationInProgress; i++)
      {
        PluginHost.Wait(50);
      }
      PluginHost.Wait(300);
      Assert.Equal(0.5, image.ViewportWidth, 3);
      Assert.Equal(0.25, image.ViewportOrigin.X, 3);
      Assert.True(image.UseSprings);

      // Stopping part way through must also give the springs back.
      image.AnimateToRect(new Rect(0, 0, 1, 0.75));
      image.StopAnimation();
      Assert.True(image.UseSprings);
    }
  }
}

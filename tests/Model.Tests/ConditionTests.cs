/*
 * Tests Threshold and the ad conditions. The class is its own IAdStateProvider: Context stores a
 * new AdState with the given visible rectangle and a 1000x1000 displayed image, registers this
 * instance with Ref, and returns the ActionContext passed to Evaluate or Execute. The cases cover
 * Threshold parsing and printing, also under a German culture, and comparisons with tolerance.
 * They also cover the size, visibility, And and interval conditions, and Assign.
 */
using System;
using System.Threading;
using System.Windows;
using WelteRio.Player.Model;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using Xunit;

namespace Model.Tests
{
  public class ConditionTests : IAdStateProvider
  {
    public AdState AdState { get; private set; }

    /// <summary>
    /// Replaces AdState on each call, so a test calls it again for each visible rectangle it
    /// checks.
    /// </summary>
    ActionContext Context(Rect visible)
    {
      AdState = new AdState { VisibleRect = visible, DisplayedImageSize = new Size(1000, 1000) };
      // The instance is registered with Ref under IAdStateProvider, while the ActionContext itself
      // is built with null.
      Ref.Add<IAdStateProvider>(this);
      return new ActionContext(null);
    }

    static Threshold Parse(string s)
    {
      return (Threshold)new ThresholdConverter().ConvertFromInvariantString(s);
    }

    [Fact]
    public void ThresholdParsesAndPrintsBothWays()
    {
      var t = Parse("50±5%");
      Assert.Equal(new[] { 50.0, 5.0 }, new[] { t.Value, t.Tolerance });
      Assert.Equal(ThresholdUnitType.Percents, t.UnitType);
      Assert.Equal("50±5%", new ThresholdConverter().ConvertToInvariantString(t));

      var pixels = Parse("120");
      Assert.Equal(ThresholdUnitType.Pixels, pixels.UnitType);
      Assert.Equal("120", new ThresholdConverter().ConvertToInvariantString(pixels));

      PlatformTests.InGerman(() =>
      {
        // German culture uses a comma for decimals, yet the invariant conversion still reads and
        // writes "0.5±0.25%" with a dot.
        var decimals = Parse("0.5±0.25%");
        Assert.Equal(new[] { 0.5, 0.25 }, new[] { decimals.Value, decimals.Tolerance });
        Assert.Equal("0.5±0.25%", new ThresholdConverter().ConvertToInvariantString(decimals));
      });
    }

    [Fact]
    public void ThresholdComparesPercentsAndPixelsWithTolerance()
    {
      var percents = Parse("50±5%");
      // 50±5% of 10 gives a band from 45% to 55%, that is 4.5 to 5.5. So 4 is below, 5.4 inside
      // and 6 above.
      Assert.Equal(ConstraintType.LessThan, percents.CompareTo(4, 10, 0));
      Assert.Equal(ConstraintType.Equal, percents.CompareTo(5.4, 10, 0));
      Assert.Equal(ConstraintType.GreaterThan, percents.CompareTo(6, 10, 0));

      Threshold pixels = 100;
      // A plain number converts to a pixel threshold. The asserts fit 0.05 × 1000 = 50 pixels
      // (below 100) and 0.2 × 1000 = 200 pixels (above).
      Assert.Equal(ConstraintType.LessThan, pixels.CompareTo(0.05, 1, 1000));
      Assert.Equal(ConstraintType.GreaterThan, pixels.CompareTo(0.2, 1, 1000));
    }

    [Fact]
    public void SizeAndVisibilityConditionsJudgeTheItemInTheView()
    {
      var item = new AdItem { X = 0.2, Y = 0.2, Width = 0.2, Height = 0.2 };
      var large = new SizeCondition { Width = Parse("40%"), Height = Parse("40%"), Constraint = ConstraintType.GreaterThan };
      // The item is 0.2 wide. In a view 0.4 wide it fills 50%, which is more than 40%. In the full
      // view it fills 20%, and a null item fails.
      Assert.True(large.Evaluate(item, Context(new Rect(0, 0, 0.4, 0.4))));
      Assert.False(large.Evaluate(item, Context(new Rect(0, 0, 1, 1))));
      Assert.False(large.Evaluate(null, Context(new Rect(0, 0, 1, 1))));

      var visible = new VisibilityCondition { Horizontal = Parse("50%"), Vertical = Parse("50%") };
      Assert.True(visible.Evaluate(item, Context(new Rect(0, 0, 1, 1))));
      // A view starting at x 0.35 shows only 0.35 to 0.4 of the item's 0.2 to 0.4, which is 25%. A
      // view starting at (0.5, 0.5) shows none of it.
      Assert.False(visible.Evaluate(item, Context(new Rect(0.35, 0, 1, 1))));
      Assert.False(visible.Evaluate(item, Context(new Rect(0.5, 0.5, 1, 1))));

      var both = new And();
      both.Children.Add(large);
      both.Children.Add(visible);
      // The view from 0.1 to 0.5 shows the whole item at 50% of its width, so both children hold.
      // The full view fails the size child.
      Assert.True(both.Evaluate(item, Context(new Rect(0.1, 0.1, 0.4, 0.4))));
      Assert.False(both.Evaluate(item, Context(new Rect(0, 0, 1, 1))));
    }

    [Fact]
    public void IntervalConditionHoldsOnlyAfterItsIntervalOnceOrRepeating()
    {
      var context = Context(new Rect(0, 0, 1, 1));
      foreach (var repeat in new[] { false, true })
      {
        var item = new AdItem();
        var condition = new IntervalCondition { Child = new And(), Interval = TimeSpan.FromMilliseconds(50), AutoRepeat = repeat };
        Assert.False(condition.Evaluate(item, context));
        Thread.Sleep(80);
        // After 80 ms the 50 ms interval has passed, so the condition holds once, and the next
        // call right after fails again.
        Assert.True(condition.Evaluate(item, context));
        Assert.False(condition.Evaluate(item, context));
        Thread.Sleep(80);
        // A second wait of 80 ms makes the condition hold again only when AutoRepeat is set.
        Assert.Equal(repeat, condition.Evaluate(item, context));
      }

      var both = new AdItem();
      var first = new IntervalCondition { Child = new And(), Interval = TimeSpan.FromMilliseconds(50) };
      var second = new IntervalCondition { Child = new And(), Interval = TimeSpan.FromMilliseconds(50) };
      // Two conditions on the same item keep separate timings. The || evaluates both here because
      // the first returns false.
      Assert.False(first.Evaluate(both, context) || second.Evaluate(both, context));
      Thread.Sleep(80);
      Assert.True(first.Evaluate(both, context) && second.Evaluate(both, context));
    }

    [Fact]
    public void AssignSetsNullAndLeavesAMissingPropertyAlone()
    {
      var target = new AdItem { Title = "old" };
      // A property name the target lacks is passed over without an exception, and a null Value
      // does set Title to null.
      new Assign { Target = target, Property = "Missing", Value = "x" }.Execute(Context(new Rect()));
      new Assign { Target = target, Property = "Title", Value = null }.Execute(Context(new Rect()));
      Assert.Null(target.Title);
    }
  }
}

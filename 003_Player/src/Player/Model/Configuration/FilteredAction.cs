/*
 * Throttles its child action to at most one run per Interval.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace WelteRio.Player.Model.Configuration
{
  public sealed class FilteredAction : ActionDecorator
  {
    /// <summary>
    /// MinValue makes the first call always pass the interval check.
    /// </summary>
    private DateTime _lastExecuted = DateTime.MinValue;

    [TypeConverter(typeof(DurationConverter))]
    public Duration Interval { get; set; }

    internal override void Execute(ActionContext context)
    {
      // With a 5-second interval, a call 3 seconds after the last run is dropped and does not
      // restart the timer. A Duration without a time span lets the child run on every call.
      if (!Interval.HasTimeSpan || DateTime.Now - _lastExecuted >= Interval.TimeSpan)
      {
        _lastExecuted = DateTime.Now;
        base.Execute(context);
      }
    }
  }
}

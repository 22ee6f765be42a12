/*
 * Wraps a child condition so that it reports true only after the child has stayed true for
 * Interval, tracked separately for each target object. The first true evaluation records a
 * timestamp and returns false, and any false result drops it. Without AutoRepeat, the stored
 * MaxValue blocks further true results until the child turns false; with AutoRepeat, the wait
 * starts over.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
  public sealed class IntervalCondition : ConditionDecorator
  {
    readonly Dictionary<object, DateTime> _lastTrue = new Dictionary<object, DateTime>();

    [TypeConverter(typeof(DurationConverter))]
    public Duration Interval { get; set; }

    public bool AutoRepeat { get; set; }

    internal override bool Evaluate(object target, ActionContext context)
    {
      bool isTrue = base.Evaluate(target, context);

      // An Automatic or Forever duration has no TimeSpan, so the child's result passes through
      // unchanged.
      if (Interval.HasTimeSpan == false)
      {
        return isTrue;
      }

      if (!isTrue)
      {
        if (_lastTrue.ContainsKey(target))
        {
          _lastTrue.Remove(target);
        }
        return false;
      }

      // child condition is true now
      DateTime timestamp;
      if (!_lastTrue.TryGetValue(target, out timestamp))
      {
        // was false, record the time
        _lastTrue[target] = DateTime.Now;
        return false;
      }

      // After a one-shot firing the stored MaxValue makes this difference negative, so the result
      // stays false here.
      if (DateTime.Now - timestamp < Interval.TimeSpan)
      {
        return false;
      }

      if (AutoRepeat == false)
      {
        _lastTrue[target] = DateTime.MaxValue;
      }
      else
      {
        Utils.TryRemove(_lastTrue, target);
      }
      return true;
    }
  }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
    public sealed class IntervalCondition : ConditionDecorator
    {
        // last time condition evaluated to true
        private readonly Dictionary<object, DateTime> _lastTrue = new Dictionary<object, DateTime>();

        internal override bool Evaluate(object target, ActionContext context)
        {
            bool bMatch = base.Evaluate(target, context);
            DateTime lastTrue;
            if (!Interval.HasTimeSpan)
            {
                return bMatch;
            }

            if (!bMatch)
            {
                if (_lastTrue.ContainsKey(target))
                {
                    _lastTrue.Remove(target);
                }
                return false;
            }

            // condition is true, first time it is true
            if (!_lastTrue.TryGetValue(target, out lastTrue))
            {
                _lastTrue[target] = DateTime.Now;
                return false;
            }

            // condition is true, but not enough time has passed
            if (DateTime.Now - lastTrue < Interval.TimeSpan)
            {
                return false;
            }

            // condition is true and enough time has passed
            if (!AutoRepeat)
            {
                _lastTrue[target] = DateTime.MaxValue; // never reset
            }
            else
            {
                _lastTrue.TryRemove(target);  // only once in Interval
            }

            return true;
        }

        [TypeConverter(typeof(DurationConverter))]
        public Duration Interval { get; set; }
        public bool AutoRepeat { get; set; }
    }
}

/*
 * Limits how often the decorated action runs to at most once per Interval.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace WelteRio.Player.Model.Configuration
{
    public sealed class FilteredAction : ActionDecorator
    {
        [TypeConverter(typeof(DurationConverter))]
        public Duration Interval { get; set; }

        DateTime _lastExecuted = DateTime.MinValue;

        internal override void Execute(ActionContext context)
        {
            var interval = Interval;
            // An Interval with no time span always passes; with 2 seconds, calls at 0 s and 2.5 s
            // run but a call at 1 s is skipped.
            if (!interval.HasTimeSpan || (DateTime.Now - _lastExecuted) >= Interval.TimeSpan)
            {
                _lastExecuted = DateTime.Now;
                base.Execute(context);
            }
        }
    }
}

/*
 * Wraps a DispatcherTimer and re-raises its ticks as a RoutedEventHandler Tick with null
 * arguments. IsEnabled starts the timer only when an interval is set, and Interval stops the timer
 * and restarts it if enabled, so either property can be set first.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace WelteRio.Player.Platform
{
	public sealed class TimerService : DependencyObject
	{
		public event RoutedEventHandler Tick;

		readonly DispatcherTimer        _timer;
		bool                            _isEnabled;

		// ctor
		public TimerService()
		{
			_timer = new DispatcherTimer();
			_timer.Tick += Timer_Tick;
		}

		// fire event
		private void Timer_Tick( object sender, EventArgs e )
		{
			if (Tick != null)
			{
				Tick( this, null );
			}
		}

		#region Properties

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				_isEnabled = value;
				// Enabling with a zero interval leaves the timer stopped until Interval is
				// assigned.
				if (_isEnabled && _timer.Interval != TimeSpan.Zero)
				{
					_timer.Start();
				}
				else if (!_isEnabled)
				{
					_timer.Stop();
				}
			}
		}

		public TimeSpan Interval
		{
			get { return _timer.Interval; }
			set
			{
				// Stopping first makes the new interval apply from now; the restart skips the zero
				// check used by IsEnabled.
				_timer.Stop();
				_timer.Interval = value;
				if (_isEnabled)
				{
					_timer.Start();
				}
			}
		}

		#endregion
	}
}

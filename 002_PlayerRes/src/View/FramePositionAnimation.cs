/*
 * Repeats an empty, zero-length storyboard until 1.5 seconds have passed since the last Start
 * call, then discards it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace WelteRio.Player.View
{
    public class FramePositionAnimation
    {
        DateTime _startTime;
        static readonly TimeSpan ANIMATION_DURATION = new TimeSpan(0, 0, 0, 0, 1500);
        Storyboard _storyboard;

        public void Start()
        {
            if (_storyboard == null)
            {
                _storyboard = new Storyboard()
                {
                    Duration = new Duration(new TimeSpan(0))
                };

                _storyboard.Completed += Storyboard_Completed;
            }
            _startTime = DateTime.Now;
            _storyboard.Begin();
        }

        public void Stop()
        {
            // A MinValue start time makes the elapsed time exceed the duration at the next
            // completion, so the loop ends and the storyboard is dropped.
            _startTime = DateTime.MinValue;
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            if ((DateTime.Now - _startTime) //exact animation duration
                >= ANIMATION_DURATION)
            {
                // Clearing the field makes the next Start build a new storyboard.
                _storyboard = null;
            }
            else
            {
                _storyboard.Begin();
            }
        }
    }
}

/*
 * Decides whether a left click completes a double click by comparing it with the stored previous
 * click.
 */
namespace WelteRio.Player.Platform
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    internal sealed class DoubleClickProcessor
    {
        private const int DOUBLE_CLICK_DIST = 5;

        private static readonly TimeSpan DOUBLE_CLICK_TIME = TimeSpan.FromMilliseconds(300);

        private Point? _lastClickPos;
        private DateTime? _lastClickTime;

        public bool CheckDoubleClick(MouseButtonEventArgs e)
        {
            bool isDoubleClick = false;
            bool isCloseToPrevious = false;

            DateTime now = DateTime.Now;
            Point eventPos = e.GetPosition(Application.Current.RootVisual);

            if (_lastClickTime.HasValue)
            {
                isDoubleClick = now - _lastClickTime < DOUBLE_CLICK_TIME;
            }
            if (_lastClickPos.HasValue)
            {
                // Both tests must pass: the clicks are under 300 ms apart, and the squared
                // distance is below 25, meaning within 5 units in root visual coordinates.
                isCloseToPrevious = Utils.DistSqr(_lastClickPos.Value, eventPos) < DOUBLE_CLICK_DIST * DOUBLE_CLICK_DIST;
            }

            // Every click becomes the new reference. After a match the state is cleared, so a
            // third quick click starts a new pair.
            _lastClickPos = eventPos;
            _lastClickTime = now;

            if (isDoubleClick && isCloseToPrevious)
            {
                _lastClickPos = null;
                _lastClickTime = null;
                return true;
            }
            return false;
        }
    }
}

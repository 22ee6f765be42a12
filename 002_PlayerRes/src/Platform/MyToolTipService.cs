/*
 * Provides its own tooltip attached properties: setting ToolTip wraps any non-ToolTip value in a
 * ToolTip, applies a style resolved by name and stores the result in ToolTipObject. Entering an
 * owner opens its tooltip at once if another opened within the last 100 ms, and otherwise after a
 * 500 ms timer. An open tooltip closes when its 5 s close timer fires, when the pointer enters a
 * different owner, or on key or left-button input to an element passed to Initialize. All state is
 * static and shared, so at most one tooltip is tracked at a time, and _locker guards the owner and
 * enter-source fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WelteRio.Player.Platform
{
    public static class MyToolTipService
    {
        private static readonly TimeSpan _betweenShowDelay;

        private static DispatcherTimer _closeTimer;
        private static ToolTip _currentToolTip;
        /// <summary>
        /// Cleared whenever a tooltip closes and set again when the pointer leaves;
        /// OpenAutomaticToolTip does nothing while it is false, so a tooltip closed by its timer or
        /// by input stays closed until the pointer moves to another owner.
        /// </summary>
        private static bool _fShouldOpenAgain;

        private static readonly TimeSpan _initialShowDelay;
        private static DateTime _lastToolTipOpenedTime;
        private static object _lastEnterSource;

        private static readonly object _locker;

        private static DispatcherTimer _openTimer;
        private static DependencyObject _owner;

        internal static readonly DependencyProperty ToolTipObjectProperty;

        private static Style _overrideTooltipStyle;
        public static readonly DependencyProperty ToolTipProperty;
        private static readonly TimeSpan _showDuration;

        /// <summary>
        /// Works around the tooltip problem with clipped elements and closes the tooltip on key or mouse input.
        /// </summary>
        /// <param name="element">Element to initialize (ex: DataGrid).</param>
        public static void Initialize(UIElement element)
        {
            // The stock tooltip is set and then cleared at once, so no stock tooltip remains on
            // the element afterwards.
            ToolTipService.SetToolTip(element, "workaround");
            ToolTipService.SetToolTip(element, null);
            element.KeyDown += CloseToolTipInternal;
            element.MouseLeftButtonDown += CloseToolTipInternal;
        }

        private static void CloseAutomaticToolTip(object sender, EventArgs e)
        {
            _closeTimer.Stop();
            _currentToolTip.IsOpen = false;
            _currentToolTip = null;
            lock (_locker)
            {
                _owner = null;
                _lastEnterSource = null;
            }
            _fShouldOpenAgain = false;
        }

        internal static void CloseToolTipInternal(object sender, EventArgs e)
        {
            // Nothing is done until some owner has been entered, because the open timer is created
            // lazily on first use.
            if (_openTimer != null)
            {
                // If no tooltip is open yet, this only cancels the pending open; otherwise the
                // open tooltip closes unless the input is one of the navigation keys in
                // _specialKeys. Mouse arguments are never KeyEventArgs, so a left click always
                // closes it.
                if (_currentToolTip == null)
                {
                    _openTimer.Stop();
                    lock (_locker)
                    {
                        _owner = null;
                        _lastEnterSource = null;
                    }
                }
                else
                {
                    KeyEventArgs args = e as KeyEventArgs;
                    if ((args == null) || !IsSpecialKey(args.Key))
                    {
                        CloseAutomaticToolTip(null, EventArgs.Empty);
                    }
                }
            }
        }

        private static bool IsTooltipStyleLoaded()
        {
            // The resolved style is cached; while the lookup keeps returning null, it is retried
            // on every call.
            if (_overrideTooltipStyle == null)
            {
                _overrideTooltipStyle = Ref.Resolve<Style>("TransparentToolTipStyle");
            }
            return (_overrideTooltipStyle != null);
        }

        public static object GetToolTip(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return element.GetValue(ToolTipProperty);
        }

        private static bool IsSpecialKey(Key key)
        {
            for (int i = 0; i < _specialKeys.Length; i++)
            {
                if (key == _specialKeys[i])
                {
                    return true;
                }
            }
            return false;
        }

        public static void OnOwnerMouseEnter(object sender, MouseEventArgs e)
        {
            // Entering a different element than the last one first runs the leave logic, which
            // cancels a pending open or closes the open tooltip.
            if (_lastEnterSource != null && !ReferenceEquals(sender, _lastEnterSource))
            {
                OnOwnerMouseLeave();
            }
            if ((sender != null) && (sender is DependencyObject))
            {
                DependencyObject target = sender as DependencyObject;
                // Only elements whose ToolTip property produced a ToolTipObject go on to open
                // anything.
                ToolTip toolTip = target.GetValue(ToolTipObjectProperty) as ToolTip;
                if (toolTip != null)
                {
                    OnOwnerMouseEnterInternal(target);
                }
            }
        }

        private static void OnOwnerMouseEnterInternal(DependencyObject sender)
        {
            if (_lastEnterSource != null)
            {
                return;//this code is called by accident, for some reason
            }

            if (_currentToolTip != null)
            {
                // Re-entering the owner of the tooltip that is already open leaves it open and
                // restarts no timers.
                if (sender.GetValue(ToolTipObjectProperty) == _currentToolTip)
                {
                    return;
                }
                CloseAutomaticToolTip(null, EventArgs.Empty);
            }
            lock (_locker)
            {
                _owner = sender;
                _lastEnterSource = sender;
            }
            // Because _lastToolTipOpenedTime starts at DateTime.MinValue, the first entry always
            // waits for the timer. Example: if a tooltip opened 80 ms ago, 80 ≤ 100 and the new
            // one opens immediately; if it opened 300 ms ago, the 500 ms timer starts instead.
            TimeSpan span = (DateTime.Now - _lastToolTipOpenedTime);
            if (TimeSpan.Compare(span, _betweenShowDelay) <= 0)
            {
                OpenAutomaticToolTip(null, EventArgs.Empty);
            }
            else
            {
                if (_openTimer == null)
                {
                    _openTimer = new DispatcherTimer();
                    _openTimer.Tick += OpenAutomaticToolTip;
                }
                _openTimer.Interval = _initialShowDelay;
                _openTimer.Start();
            }
        }

        private static void OnOwnerMouseLeave()
        {
            if (_currentToolTip == null)
            {
                // Cancels an open that is still pending and forgets the owner, so a late tick
                // finds no owner and returns.
                _openTimer.Stop();
                lock (_locker)
                {
                    _owner = null;
                    _lastEnterSource = null;
                }
            }
            else
            {
                CloseAutomaticToolTip(null, EventArgs.Empty);
            }
            _fShouldOpenAgain = true;
        }

        private static void OnToolTipPropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            object newValue = e.NewValue;
            // When the value is replaced, the old ToolTip is closed and detached first. If it was
            // the current one, its close timer and the shared state are cleared as well, so no
            // later tick acts on it.
            if ((e.OldValue != null) && (owner.GetValue(ToolTipObjectProperty) != null))
            {
                ToolTip toolTip = (ToolTip)owner.GetValue(ToolTipObjectProperty);
                if (toolTip.IsOpen)
                {
                    if (toolTip == _currentToolTip)
                    {
                        _closeTimer.Stop();
                        lock (_locker)
                        {
                            _currentToolTip = null;
                            _owner = null;
                            _lastEnterSource = null;
                        }
                    }
                    toolTip.IsOpen = false;
                }
                owner.ClearValue(ToolTipObjectProperty);
            }
            if (newValue != null)
            {
                // Non-ToolTip content, such as a string, is wrapped. Setting the value to null
                // leaves no ToolTipObject, so later mouse entries ignore the element.
                var toolTip = newValue as ToolTip ?? new ToolTip() { Content = newValue };
                if (IsTooltipStyleLoaded())
                    toolTip.Style = _overrideTooltipStyle;
                owner.SetValue(ToolTipObjectProperty, toolTip);
            }
        }

        private static void OpenAutomaticToolTip(object sender, EventArgs e)
        {
            // This runs either as the open timer's tick or directly. Stopping the timer first
            // makes every delayed open happen only once.
            if (_fShouldOpenAgain)
            {
                _openTimer.Stop();
                lock (_locker)
                {
                    // The owner may have been cleared by a leave or by input while the timer was
                    // running; in that case nothing opens.
                    if (_owner == null)
                        return;
                    _currentToolTip = (ToolTip)_owner.GetValue(ToolTipObjectProperty);
                    if (_currentToolTip == null)
                        return;
                    if (IsTooltipStyleLoaded() && (_currentToolTip.Style != _overrideTooltipStyle))
                        _currentToolTip.Style = _overrideTooltipStyle;
                    _currentToolTip.IsOpen = true;
                    // Recording the open time feeds the 100 ms window in
                    // OnOwnerMouseEnterInternal.
                    _lastToolTipOpenedTime = DateTime.Now;
                }
                if (_closeTimer == null)
                {
                    _closeTimer = new DispatcherTimer();
                    _closeTimer.Tick += CloseAutomaticToolTip;
                }
                // The close timer is reused and restarted, so each opening gets a full 5000 ms
                // before it closes automatically.
                _closeTimer.Interval = _showDuration;
                _closeTimer.Start();
            }
        }

        public static void SetToolTip(DependencyObject element, object value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(ToolTipProperty, value);
        }

        private static readonly Key[] _specialKeys;

        static MyToolTipService()
        {
            _specialKeys = new[] { Key.Alt, Key.Back, Key.Delete, Key.Down, Key.End, Key.Home, 
                                   Key.Insert, Key.Left, Key.PageDown, Key.PageUp, Key.Right, 
                                   Key.Space, Key.Up };
            _showDuration = TimeSpan.FromMilliseconds(5000.0);
            _initialShowDelay = TimeSpan.FromMilliseconds(500.0);
            _betweenShowDelay = TimeSpan.FromMilliseconds(100.0);
            _fShouldOpenAgain = true;
            _lastToolTipOpenedTime = DateTime.MinValue;
            _locker = new object();
            // ToolTipObject has no change callback; all wrapping and styling happens in the
            // ToolTip property's callback.
            ToolTipObjectProperty = DependencyProperty.RegisterAttached("ToolTipObject", typeof(object), typeof(MyToolTipService), null);
            ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(MyToolTipService), new PropertyMetadata(new PropertyChangedCallback(OnToolTipPropertyChanged)));
        }
    }
}

/*
 * Provides its own tooltip handling with static shared state. A value set through the attached
 * ToolTip property is wrapped into a ToolTip and stored in ToolTipObject. OnOwnerMouseEnter then
 * starts a 500 ms open timer, or opens at once if a tooltip opened within the last 100 ms. A shown
 * tooltip closes after 5 seconds, when another element is entered, or on a key press or left click
 * on an initialized element. Because the state is static, only one tooltip is tracked at a time,
 * and _owner and _lastEnterSource are written under a lock.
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
    private static readonly TimeSpan _betweenShowDelay = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan _showDuration = TimeSpan.FromMilliseconds(5000);
    private static readonly TimeSpan _initialShowDelay = TimeSpan.FromMilliseconds(500);
    private static DispatcherTimer _closeTimer;
    /// <summary>
    /// Cleared by every close through CloseAutomaticToolTip and set again only in
    /// OnOwnerMouseLeave; while it is false, OpenAutomaticToolTip does nothing.
    /// </summary>
    private static bool _fShouldOpenAgain = true;
    /// <summary>
    /// Time of the last open; entering an owner within 100 ms of it opens without delay.
    /// </summary>
    private static DateTime _lastToolTipOpenedTime = DateTime.MinValue;
    private static ToolTip _currentToolTip;
    /// <summary>
    /// Element that last received an enter; entering a different one first closes or cancels what
    /// this one had.
    /// </summary>
    private static object _lastEnterSource;
    private static readonly object _locker = new object();
    private static DispatcherTimer _openTimer;
    /// <summary>
    /// Element whose ToolTipObject the pending open will show.
    /// </summary>
    private static DependencyObject _owner;
    private static Style _overrideTooltipStyle;

    #region Dependency Properties

    internal static readonly DependencyProperty ToolTipObjectProperty =
      DependencyProperty.RegisterAttached(
      "ToolTipObject",
      typeof(object),
      typeof(MyToolTipService)
      );

    public static readonly DependencyProperty ToolTipProperty =
      DependencyProperty.RegisterAttached(
      "ToolTip",
      typeof(object),
      typeof(MyToolTipService),
      new PropertyMetadata(
        OnToolTipPropertyChanged)
      );

    #endregion

    // Private methods
    #region Private methods

    // For some UI elements ToolTip is hidden when tooltip-element is attached
    // to visual tree and appending this pattern to Element.Loaded event handler fixes the problem.
    public static void Initialize(UIElement element)
    {
      ToolTipService.SetToolTip(element, "workaround");
      ToolTipService.SetToolTip(element, null);

      // Key presses and left clicks on the element cancel a pending open or close the shown
      // tooltip.
      element.KeyDown += CloseToolTipInternal;
      element.MouseLeftButtonDown += CloseToolTipInternal;
    }

    /// <summary>
    /// Serves as the close timer's tick handler and is also called directly; it expects a tooltip
    /// to be open and the close timer to exist.
    /// </summary>
    private static void CloseAutomaticToolTip(object sender, EventArgs e)
    {
      // close tooltip
      _closeTimer.Stop();
      _currentToolTip.IsOpen = false;
      _currentToolTip = null;

      lock (_locker)
      {
        _owner = null;
        _lastEnterSource = null;
      }

      // This suppresses reopening, including on re-entering the same element, until a different
      // element is entered.
      _fShouldOpenAgain = false;
    }

    internal static void CloseToolTipInternal(object sender, EventArgs e)
    {
      // The first open always goes through the timer, so no tooltip can be open before the timer
      // exists.
      if (_openTimer == null)
      {
        return;
      }

      if (_currentToolTip == null)
      {
        // tooltip isn't opened
        // and was fired Dispater to open.
        _openTimer.Stop();

        lock (_locker)
        {
          _owner = null;
          _lastEnterSource = null;
        }
      }
      else
      {
        var evt = e as KeyEventArgs;

        // close up tooltip and stop timer 
        if (evt == null || !IsSpecialKey(evt.Key))
          // toggle off only if it's not some special keys
        {
          CloseAutomaticToolTip(null, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Resolves the style once and caches it; a failed lookup is retried on each call.
    /// </summary>
    private static bool IsTooltipStyleLoaded()
    {
      if (_overrideTooltipStyle == null)
      {
        _overrideTooltipStyle = Ref.Resolve<Style>("TransparentToolTipStyle");
      }
      return _overrideTooltipStyle != null;
    }

    #endregion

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
      return false;
    }

    public static void OnOwnerMouseEnter(object sender, MouseEventArgs e)
    {
      if (_lastEnterSource != null &&
          !Object.ReferenceEquals(sender, _lastEnterSource))
      {
        OnOwnerMouseLeave();
      }

      if (sender!=null && sender is DependencyObject)
      {
        var senderObj = sender as DependencyObject;
        // Only elements that were given a non-null ToolTip value take part.
        var toolTip = senderObj.GetValue(ToolTipObjectProperty) as ToolTip;
        if (toolTip != null)
        {
          OnOwnerMouseEnterInternal(senderObj);
        }
      }
    }

    private static void OnOwnerMouseEnterInternal(DependencyObject sender)
    {
      // A repeated enter on the tracked element is ignored while its open is pending or its
      // tooltip is shown.
      if (_lastEnterSource != null)
      {
        return;
      }

      if (_currentToolTip != null)
      {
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

      TimeSpan diff = (DateTime.Now - _lastToolTipOpenedTime);
      // For example, entering a new owner 80 ms after the last open shows its tooltip at once; at
      // 300 ms it waits the full 500 ms.
      if (TimeSpan.Compare(diff, _betweenShowDelay) <= 0)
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
      // No tooltip is shown yet, so the pending open is cancelled instead.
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
        CloseAutomaticToolTip(null, EventArgs.Empty);
      }
      _fShouldOpenAgain = true;
    }

    private static void OnToolTipPropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
    {
      object value = e.NewValue;

      // Clear up if we had previous tooltip
      if (e.OldValue != null && owner.GetValue(ToolTipObjectProperty) != null)
      {
        var tooltip = (ToolTip)owner.GetValue(ToolTipObjectProperty);
        if (tooltip.IsOpen)
        {
          if (tooltip == _currentToolTip)
          {
            // The tooltip being replaced is the tracked one, so the shared state and the close
            // timer are reset together with it.
            _closeTimer.Stop();
            lock (_locker)
            {
              _currentToolTip = null;
              _owner = null;
              _lastEnterSource = null;
            }
          }
          tooltip.IsOpen = false;
        }
        owner.ClearValue(ToolTipObjectProperty);
      }

      if (value != null)
      {
        // A ToolTip value is used as it is; any other content is wrapped in a new ToolTip.
        var tip = value as ToolTip ?? new ToolTip { Content = value };
        if (IsTooltipStyleLoaded())
        {
          tip.Style = _overrideTooltipStyle;
        }
        owner.SetValue(ToolTipObjectProperty, tip);
      }
    }

    private static void OpenAutomaticToolTip(object sender, EventArgs e)
    {
      // Returning here leaves the open timer running; it is stopped by the next leave or by input
      // that reaches CloseToolTipInternal.
      if (_fShouldOpenAgain == false)
      {
        return; //mouse is probably leaved after timer is set.
      }

      _openTimer.Stop();
      lock (_locker)
      {
        if (_owner == null)
        {
          return;
        }
        _currentToolTip = (ToolTip)_owner.GetValue(ToolTipObjectProperty);
        if (_currentToolTip == null)
        {
          return;
        }
        // The override style is applied again here in case it loaded after the ToolTip was built.
        if (IsTooltipStyleLoaded() && _currentToolTip.Style != _overrideTooltipStyle)
        {
          _currentToolTip.Style = _overrideTooltipStyle;
        }
        _currentToolTip.IsOpen = true;
        _lastToolTipOpenedTime = DateTime.Now;
      }

      if (_closeTimer == null)
      {
        _closeTimer = new DispatcherTimer();
        _closeTimer.Tick += CloseAutomaticToolTip;
      }
      // Each open restarts the 5-second close countdown.
      _closeTimer.Interval = _showDuration;
      _closeTimer.Start();
    }

    public static void SetToolTip(DependencyObject element, object value)
    {
      if (element == null)
      {
        throw new ArgumentNullException("element");
      }

      element.SetValue(ToolTipProperty, value);
    }
  }
}

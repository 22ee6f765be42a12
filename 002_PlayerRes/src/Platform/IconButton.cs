/*
 * Button carrying three icon dependency properties and its own enabled flag, separate from
 * IsEnabled. Changing MyEnabled moves the control between the MyEnabled and MyDisabled visual
 * states of the MyStates group. While the flag is false, a left button release is marked handled
 * without base processing.
 */
namespace WelteRio.Player.Platform
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    [TemplateVisualState(Name = "MyDisabled", GroupName = "MyStates")]
    [TemplateVisualState(Name = "MyEnabled", GroupName = "MyStates")]
    public sealed class IconButton : Button
    {
        public FrameworkElement PressedIcon
        {
            get
            {
                return (FrameworkElement)GetValue(PressedIconProperty);
            }
            set
            {
                SetValue(PressedIconProperty, value);
            }
        }

        public FrameworkElement EnabledIcon
        {
            get
            {
                return (FrameworkElement)GetValue(EnabledIconProperty);
            }
            set
            {
                SetValue(EnabledIconProperty, value);
            }
        }

        public FrameworkElement DisabledIcon
        {
            get
            {
                return (FrameworkElement)GetValue(DisabledIconProperty);
            }
            set
            {
                SetValue(DisabledIconProperty, value);
            }
        }

        /// <summary>
        /// Starts true; since the setter only acts on a change, no visual state is requested until
        /// the flag is first set to false.
        /// </summary>
        private bool _enabled = true;

        internal bool MyEnabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    string state = _enabled ? "MyEnabled" : "MyDisabled";
                    VisualStateManager.GoToState(this, state, true);
                }
            }
        }

        /// <summary>
        /// Registered with no metadata, so each icon defaults to null and changes trigger no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty DisabledIconProperty = 
            DependencyProperty.Register("DisabledIcon", typeof(FrameworkElement), typeof(IconButton), null);
        public static readonly DependencyProperty EnabledIconProperty = 
            DependencyProperty.Register("EnabledIcon", typeof(FrameworkElement), typeof(IconButton), null);
        public static readonly DependencyProperty PressedIconProperty = 
            DependencyProperty.Register("PressedIcon", typeof(FrameworkElement), typeof(IconButton), null);

        /// <summary>
        /// Skipping the base call while disabled keeps the release from reaching Button's own
        /// handling, which is where a release-mode Click is raised.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_enabled)
            {
                base.OnMouseLeftButtonUp(e);
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}

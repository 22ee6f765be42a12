/*
 * A menu button that highlights while hovered and reports clicks through ItemClicked. After a
 * click it stops following the mouse, so its highlight stays as it was until BeforeShow resets it
 * when its menu opens again. Leaving it asks MenuVisibilityManager for a delayed check of which
 * menus stay open.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace WelteRio.Player.Platform.Menu
{
    [TemplateVisualState(Name = "HighlightingOn", GroupName = "Highlighting")]
    [TemplateVisualState(Name = "HighlightingOff", GroupName = "Highlighting")]
    public class MenuItemBtn : Button
    {
        public virtual event RoutedEventHandler ItemClicked;

        bool _connectedToMouse;

        public MenuItemBtn()
        {
            _connectedToMouse = true;
        }

        public void BeforeShow()
        {
            VisualStateManager.GoToState(this, "HighlightingOff", false);

            _connectedToMouse = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Skips highlighting while the button has no size.
            if(_connectedToMouse && (ActualWidth > 0.0) && (ActualHeight > 0))
                VisualStateManager.GoToState(this, "HighlightingOn", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_connectedToMouse)
                VisualStateManager.GoToState(this, "HighlightingOff", true);

            // Asked for even after a click, so leaving a button always lets the timer close menus
            // the mouse has left.
            MenuVisibilityManager.RequestVisibilityCheck();
        }

        protected override void OnClick()
        {
            _connectedToMouse = false;
            FireClickedEvent(this, null);
        }

        protected void FireClickedEvent(object sender, RoutedEventArgs e)
        {
            if (ItemClicked != null)
                ItemClicked(sender, e);
        }
    }
}

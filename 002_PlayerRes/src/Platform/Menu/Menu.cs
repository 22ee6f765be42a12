/*
 * A popup menu: each Menu puts itself into its own Popup, so Show and Hide only open and close
 * that popup. On first load it listens to its MenuItemBtn items. A click closes every menu through
 * MenuVisibilityManager before ItemClicked is raised with the button as sender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WelteRio.Player.Platform.Menu
{
    public sealed class Menu : ItemsControl
    {
        readonly Popup m_Popup = new Popup();

        public Menu()
        {
            m_Popup.Child = this;
            Loaded += OnLoaded;
        }

        bool _firstLoad = true;
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded may fire more than once; the flag keeps each button from being subscribed
            // twice.
            if(!_firstLoad)
                return;

            // Only items present at first load are hooked, so items added later never report
            // clicks here.
            foreach (MenuItemBtn btn in Items.OfType<MenuItemBtn>())
            {
                btn.ItemClicked += OnBtnClicked;
            }

            _firstLoad = false;
        }

        public Point Offset
        {
            get { return new Point(m_Popup.HorizontalOffset, m_Popup.VerticalOffset); }
            set
            {
                m_Popup.HorizontalOffset = value.X;
                m_Popup.VerticalOffset = value.Y;
            }
        }

        public event RoutedEventHandler ItemClicked;

        public bool IsVisible()
        {
            return m_Popup.IsOpen;
        }

        public void Show()
        {
            foreach (UIElement item in Items)
            {
                if (item is MenuItemBtn)
                    (item as MenuItemBtn).BeforeShow();
            }

            m_Popup.IsOpen = true;
        }

        public void Hide()
        {
            // Also drops any pending show request, so the timer cannot reopen this menu.
            MenuVisibilityManager.CancelShowMenuRequest(this);

            m_Popup.IsOpen = false;
        }

        public Point GetButtonOffset(MenuItemBtn btn)
        {
            var x = 0.0;
            var y = 0.0;

            // Sums the heights of the items above btn: heights 20 and 30 before it give y 50, plus
            // the popup offset. Every item must be a FrameworkElement, and if btn is absent all
            // heights are summed.
            foreach (FrameworkElement item in Items)
            {
                if (item == btn)
                    break;

                y += item.ActualHeight;
            }

            return new Point(x + m_Popup.HorizontalOffset, y + m_Popup.VerticalOffset);
        }

        public bool IsMouseOver()
        {
            foreach (var item in Items)
            {
                if (item is ButtonBase && (item as ButtonBase).IsMouseOver)
                {
                    return true;
                }
            }

            return false;
        }

        void OnBtnClicked(object sender, EventArgs args)
        {
            MenuVisibilityManager.CloseAll();

            if (ItemClicked != null)
                ItemClicked(sender, null);
        }
    }
}

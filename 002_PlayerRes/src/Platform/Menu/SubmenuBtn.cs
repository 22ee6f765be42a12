/*
 * Menu button that opens a nested Menu when the pointer enters or moves over it, placing the menu
 * to its right or below. The Submenu setter forwards the current submenu's ItemClicked through
 * FireClickedEvent, so clicks deep in the tree surface at this button. ShowSubmenu registers root
 * buttons with MenuVisibilityManager, computes an offset with CalcMenuOffset, asks the manager to
 * show the menu and raises MenuOpened. Arrow visibility follows SubmenuPos but needs the template
 * parts, so it is refreshed both when the position changes and when the template is applied.
 */
namespace WelteRio.Player.Platform.Menu
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// A child element written inside the button in XAML becomes its Submenu.
    /// </summary>
    [ContentProperty("Submenu")]
    public sealed class SubmenuBtn : MenuItemBtn
    {
        #region Position

        public enum SubmenuPosition
        {
            Right,
            Bottom,
        }

        #endregion Position

        #region public bool IsRoot { get; set; }

        public bool IsRoot { get; set; }

        #endregion public bool IsRoot { get; set; }

        #region public Menu Submenu

        private Menu _Submenu;

        public Menu Submenu
        {
            get
            {
                return _Submenu;
            }
            set
            {
                // Detaching from the old menu first keeps a replaced submenu from still reporting
                // clicks through this button.
                if (_Submenu != null)
                {
                    _Submenu.ItemClicked -= _Submenu_ItemClicked;
                }
                if (value != null)
                {
                    value.ItemClicked += _Submenu_ItemClicked;
                }
                _Submenu = value;
            }
        }

        #endregion public Menu Submenu

        #region public UIElement RightArrow

        /// <summary>
        /// Template part lookup; null until the template is applied, or if the template has no
        /// element of that name.
        /// </summary>
        public UIElement RightArrow
        {
            get
            {
                return GetTemplateChild("RightArrow") as UIElement;
            }
        }

        #endregion public UIElement RightArrow

        #region public UIElement BottomArrow

        public UIElement BottomArrow
        {
            get
            {
                return GetTemplateChild("BottomArrow") as UIElement;
            }
        }

        #endregion public UIElement BottomArrow

        #region public SubmenuPosition SubmenuPos

        private SubmenuPosition _SubmenuPos;

        public SubmenuPosition SubmenuPos
        {
            get
            {
                return _SubmenuPos;
            }
            set
            {
                _SubmenuPos = value;
                UpdateArrowIcon();
            }
        }

        #endregion public SubmenuPosition SubmenuPos

        #region public bool IsSubmenuVisible

        public bool IsSubmenuVisible
        {
            get
            {
                if (_Submenu == null)
                {
                    return false;
                }
                return _Submenu.IsVisible();
            }
        }

        #endregion public bool IsSubmenuVisible

        #region MenuOpened event

        public event RoutedEventHandler MenuOpened;

        #endregion MenuOpened event

        #region Ctor

        public SubmenuBtn()
            : base() 
        {
            this.IsRoot = false;
            // An empty menu is created so Submenu is not null by default; ShowSubmenu calls into
            // it without a null check.
            this.Submenu = new Menu();
        }

        #endregion Ctor

        #region Protected & Private section

        private void ShowSubmenu()
        {
            if (Submenu.IsVisible())
            {
                return;
            }

            if (this.IsRoot)
            {
                MenuVisibilityManager.Register(this);
            }
            Submenu.Offset = CalcMenuOffset();
            MenuVisibilityManager.RequestShowMenu(Submenu);

            if (MenuOpened != null)
            {
                MenuOpened(this, null);
            }
        }

        private void UpdateArrowIcon()
        {
            if (BottomArrow == null || RightArrow == null)
            {
                return;
            }
            BottomArrow.Visibility = (_SubmenuPos == SubmenuPosition.Bottom) ? Visibility.Visible : Visibility.Collapsed;
            RightArrow.Visibility = (_SubmenuPos == SubmenuPosition.Right) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Starts from the button's own edge: for Right with ActualWidth 120 the offset is (120,
        /// 0). Inside a parent Menu the button's offset there is added, so (0, 40) gives (120, 40);
        /// otherwise the point is transformed into root visual coordinates. Any exception leaves
        /// the local offset.
        /// </summary>
        private Point CalcMenuOffset()
        {
            Point result;
            switch (_SubmenuPos)
            {
                case SubmenuPosition.Right:
                    result = new Point(ActualWidth, 0);
                    break;
                case SubmenuPosition.Bottom:
                    result = new Point(0, ActualHeight);
                    break;
                default:
                    result = new Point(ActualWidth, 0);
                    break;
            }

            try
            {
                Menu parentMenu = this.Parent as Menu;

                if (parentMenu != null)
                {
                    Point parentOffset = parentMenu.GetButtonOffset(this);
                    result = new Point(result.X + parentOffset.X, result.Y + parentOffset.Y);
                }
                else
                {
                    GeneralTransform transform = TransformToVisual(Application.Current.RootVisual);
                    result = transform.Transform(result);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateArrowIcon();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // A button that has not been laid out has zero size, which would give a meaningless
            // offset, so no submenu is opened then.
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                ShowSubmenu();
            }
        }

        /// <summary>
        /// Repeating on move reopens a submenu that was hidden while the pointer stays on the
        /// button; when it is already visible, ShowSubmenu returns at once.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                ShowSubmenu();
            }
        }

        /// <summary>
        /// Click is raised only when Tag is set; otherwise pressing the button raises nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (Tag != null)
            {
                base.OnClick();
            }
        }

        private void _Submenu_ItemClicked(object sender, RoutedEventArgs e)
        {
            FireClickedEvent(sender, e);
        }

        #endregion Protected & Private section
    }
}

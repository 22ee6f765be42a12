/*
 * Keeps the tree of popup menus in step with the mouse. Root SubmenuBtn buttons are registered
 * once, and their submenus form a tree that CheckMenusVisibility walks, hiding each menu the mouse
 * is not over unless a deeper menu under it stays open. Buttons call RequestVisibilityCheck when
 * the mouse leaves, which starts one shared timer; its tick shows the menus queued in _menusToShow
 * and runs the check, so menus close only after the delay. RequestShowMenu shows a menu at once
 * and checks right away. All state is static and shared by every menu.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Action = System.Action;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace WelteRio.Player.Platform.Menu
{
    public static class MenuVisibilityManager
    {
        /// <summary>
        /// Menus queued to open at the next tick; Hide and CloseAll remove them.
        /// </summary>
        static readonly List<Menu> _menusToShow = new List<Menu>();
        static readonly List<SubmenuBtn> _rootBtns = new List<SubmenuBtn>();
        /// <summary>
        /// The tick does nothing unless this is set, so a tick with no pending request leaves the
        /// menus alone.
        /// </summary>
        static bool _visibilityCheckRequested;
        static readonly Timer _timer;

        #region Dependency properties
        public static readonly DependencyProperty CloseDelayProperty = DependencyProperty.RegisterAttached("CloseDelay",
            typeof(TimeSpan), typeof(MenuVisibilityManager), new PropertyMetadata(OnDelayChanged));

        static void OnDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // One timer serves all menus, so setting CloseDelay on any element changes the delay
            // for every menu.
            _timer.Interval = (TimeSpan)e.NewValue;
        }

        public static void SetCloseDelay(DependencyObject d, TimeSpan value)
        {
            d.SetValue(CloseDelayProperty, value);
        }
        #endregion

        #region Init
        static MenuVisibilityManager()
        {
            // Half a second is the default delay until CloseDelay is set.
            _timer = new Timer{ Interval = TimeSpan.FromMilliseconds(500) };
            _timer.Tick += OnTimerTick;
        }

        internal static void Register(SubmenuBtn btn)
        {
            if(!_rootBtns.Contains(btn))
                _rootBtns.Add(btn);
        }
        #endregion

        #region "Actions" the menus
        internal static void RequestShowMenu(Menu menu)
        {
            menu.Show();

            // Running the check now closes other branches the mouse has left as soon as a new menu
            // opens; the flag then lets the next tick check again.
            CheckMenusVisibility();

            _visibilityCheckRequested = true;
        }

        internal static void CancelShowMenuRequest(Menu menu)
        {
            _menusToShow.Remove(menu);
        }

        internal static void RequestVisibilityCheck()
        {
            _visibilityCheckRequested = true;

            _timer.Start();
        }

        internal static void CloseAll()
        {
            _menusToShow.Clear();

            foreach (var btn in _rootBtns)
            {
                CloseBranch(btn.Submenu);
            }
        }
        #endregion

        #region Querying menus states
        internal static bool ThereIsAnOpenMenu()
        {
            if (_menusToShow.Count > 0)
                return true;

            foreach (var btn in _rootBtns)
            {
                if(btn.IsSubmenuVisible)
                    return true;
            }

            return false;
        }
        #endregion

        #region Closing algorithm
        static void CheckMenusVisibility()
        {
            foreach (var btn in _rootBtns)
            {
                // While a root button is hovered, its own submenu stays open whatever the mouse
                // does inside it; only the deeper menus are tested.
                if (btn.IsMouseOver)
                {
                    CheckChildrensStayingVisible(btn.Submenu);
                }
                else
                {
                    CheckStayingVisible(btn.Submenu);
                }
            }
        }

        /// <summary>
        /// Checks if the given menu or any of its branches are staying visible and
        /// closes the ones that are not (this is done in a recursive manner).
        /// </summary>
        /// <returns>Returns information if the current sub tree has at least one
        /// menu being visible.</returns>
        static bool CheckStayingVisible(Menu menu)
        {
            // A closed menu still has its whole branch closed, so no child can stay open under a
            // hidden parent.
            if (!menu.IsVisible())
            {
                CloseBranch(menu);

                return false;
            }

            var visible = false;

            // A menu is kept when the mouse is over one of its buttons or when any submenu below
            // it stays visible: if the mouse sits in a grandchild menu, that true result passes up
            // and keeps each menu on the path open.
            if (menu.IsMouseOver()) visible = true;

            foreach (var item in menu.Items)
            {
                var btn = item as SubmenuBtn;

                if (btn == null) continue;

                if (btn.IsMouseOver)
                {
                    CheckChildrensStayingVisible(btn.Submenu);
                }
                else if (CheckStayingVisible(btn.Submenu))
                {
                    visible = true;
                }
            }

            if(!visible)
                menu.Hide();

            return visible;
        }

        /// <summary>
        /// This does the same as CheckStayingVisible, but doesn't check for the
        /// validity of the given menu itself - only the child items are validated.
        /// </summary>
        static void CheckChildrensStayingVisible(Menu menu)
        {
            foreach (var item in menu.Items)
            {
                if (!(item is SubmenuBtn))
                    continue;

                CheckStayingVisible((item as SubmenuBtn).Submenu);
            }
        }

        /// <summary>
        /// Closes the given menu and all its branches in a recursive manner.
        /// </summary>
        static void CloseBranch(Menu menu)
        {
            menu.Hide();

            foreach (var item in menu.Items)
            {
                if (!(item is SubmenuBtn))
                    continue;

                CloseBranch((item as SubmenuBtn).Submenu);
            }
        }

        #endregion

        #region Events
        static void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each start give a single tick.
            _timer.Stop();

            if (_visibilityCheckRequested)
            {
                foreach (var menu in _menusToShow)
                {
                    menu.Show();
                }

                _menusToShow.Clear();

                CheckMenusVisibility();

                _visibilityCheckRequested = false;
            }
        }
        #endregion
    }
}

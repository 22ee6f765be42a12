/*
 * Back and forward history of visited AdItems, kept as a linked list with a cursor node.
 * SavePosition drops entries after the cursor and appends the item. GoBack and GoForth move the
 * cursor and raise GotoItem with the item now current. Each change refreshes the optional back and
 * forward buttons through their MyEnabled flag.
 */
namespace WelteRio.Player.View
{
    using System.Collections.Generic;
    using System.Windows;
    using WelteRio.Player.Model;
    using WelteRio.Player.Platform;

    internal sealed class NavigationHistory
    {
        private readonly LinkedList<AdItem> _history = new LinkedList<AdItem>();

        private LinkedListNode<AdItem> _currentPos;

        private readonly IconButton _btnBack;
        private readonly IconButton _btnForth;

        internal event RoutedEventHandler GotoItem;

        internal NavigationHistory(IconButton back, IconButton forth)
        {
            _btnBack = back;
            _btnForth = forth;

            if (_btnBack != null)
            {
                _btnBack.Click += (d, e) => GoBack();
                // Applying the template here lets the button's visual states exist before
                // UpdateButtons first sets MyEnabled.
                _btnBack.ApplyTemplate();
            }

            if (_btnForth != null)
            {
                _btnForth.Click += (d, e) => GoForth();
                _btnForth.ApplyTemplate();
            }
            UpdateButtons();
        }

        internal void Clear()
        {
            _history.Clear();
            _currentPos = null;
            UpdateButtons();
        }

        /// <summary>
        /// With history [A, B, C] and the cursor on A, saving D gives [A, D]. An item equal to the
        /// last entry after truncation is not added again, and the cursor, already on that last
        /// entry, stays there.
        /// </summary>
        internal void SavePosition(AdItem item)
        {
            if (_history.Count > 0)
            {
                while (_history.Last != _currentPos)
                {
                    _history.RemoveLast();
                }
            }

            if (_history.Count == 0 || _history.Last.Value != item)
            {
                _history.AddLast(item);
                _currentPos = _history.Last;
            }
            UpdateButtons();
        }

        private bool CanGoBack()
        {
            // Both checks are false on an empty history, where the cursor is null.
            return _currentPos != null && _currentPos != _history.First;
        }

        private bool CanGoForth()
        {
            return _currentPos != null && _currentPos != _history.Last;
        }

        private void GoBack()
        {
            if (_currentPos != _history.First)
            {
                _currentPos = _currentPos.Previous;
                UpdateButtons();
                FireGotoItem();
            }
        }

        private void GoForth()
        {
            if (_currentPos != _history.Last)
            {
                _currentPos = _currentPos.Next;
                UpdateButtons();
                FireGotoItem();
            }
        }

        private void FireGotoItem()
        {
            if (GotoItem != null)
            {
                // Only back and forward moves raise this; SavePosition does not.
                var e = new AdItemEventArgs {Item = _currentPos.Value};
                GotoItem(this, e);
            }
        }

        private void UpdateButtons()
        {
            if (_btnBack != null)
            {
                _btnBack.MyEnabled = CanGoBack();
            }

            if (_btnForth != null)
            {
                _btnForth.MyEnabled = CanGoForth();
            }
        }
    }
}

/*
 * Routed event data that carries which user action occurred.
 */
using System.Windows;

namespace WelteRio.Player.View
{
    public class UserActionEventArgs : RoutedEventArgs
    {
        public UserAction Action { get; set; }
    }
}

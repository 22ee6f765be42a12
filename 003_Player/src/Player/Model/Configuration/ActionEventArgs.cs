/*
 * Routed event arguments that carry the simulate flag and the action result through action
 * execution.
 */
using System.Windows;

namespace WelteRio.Player.Model.Configuration
{
  class ActionEventArgs : RoutedEventArgs
  {
    public bool Simulate { get; set; }
    public ActionEventResult Result { get; set; }
  }
}

/*
 * Outcome of handling an action event: none, an inactive action, or an active one.
 */
namespace WelteRio.Player.Model.Configuration
{
    public enum ActionEventResult
    {
        NoAction,
        InactiveAction,
        ActiveAction
    }
}

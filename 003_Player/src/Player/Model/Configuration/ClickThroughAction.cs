/*
 * Only marks the run as having triggered an active action and sends no request itself.
 */
namespace WelteRio.Player.Model.Configuration
{
  public sealed class ClickThroughAction : URLReportingAction
  {
    internal override void Execute(ActionContext context)
    {
      context.Result = ActionEventResult.ActiveAction;
    }
  }
}

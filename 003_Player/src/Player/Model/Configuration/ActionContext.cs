/*
 * Bundles the event arguments for one action run with the current ad state, which it fetches from
 * the Ref registry by type.
 */
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
  sealed class ActionContext
  {
    public ActionContext(ActionEventArgs args)
    {
      // Null args are replaced with a fresh instance, so Simulate and Result always have a backing
      // object.
      Args = args ?? new ActionEventArgs();
      var adStateServiceProvider = Ref.Resolve<IAdStateProvider>();
      State = adStateServiceProvider.AdState;
    }

    public ActionEventArgs Args { get; private set; }
    public AdState State { get; private set; }

    public bool Simulate
    {
      get { return Args.Simulate; }
      set { Args.Simulate = value; }
    }

    // Gives the info if any AAC action was triggered
    public ActionEventResult Result
    {
      get { return Args.Result; }
      set { Args.Result = value; }
    }
  }
}

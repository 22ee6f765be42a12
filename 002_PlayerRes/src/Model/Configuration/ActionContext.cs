using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
    class ActionEventArgs : System.Windows.RoutedEventArgs
	{
        /// <summary>
        /// Action should not be executed. Is used to determine the event result value
        /// </summary>
	    public bool Simulate { get; set; }

        /// <summary>
        /// Can be set by the action implementators to yield additional info on the results
        /// (e.g. if there was an action, if there was no action or if an error occured)
        /// </summary>
        public ActionEventResult Result { get; set; }
	}

    /// <summary>
    /// The AdState is captured from the resolved provider when the context is created, not each
    /// time it is read.
    /// </summary>
    sealed class ActionContext
    {
        public ActionEventArgs Args { get; private set; }
        public AdState State { get; private set; }

        public ActionContext(ActionEventArgs args)
        {
            // Null args are replaced, so Simulate and Result never dereference null.
            Args = args ?? new ActionEventArgs();
            var stateProvider = Ref.Resolve<IAdStateProvider>();
            State = stateProvider.AdState;

        }

        /// <summary>
        /// These forward to Args, so values written here are seen by whoever holds the event args.
        /// </summary>
        public bool Simulate { get { return Args.Simulate; } set { Args.Simulate = value; } }
        public ActionEventResult Result { get { return Args.Result; } set { Args.Result = value; } }
    }
}

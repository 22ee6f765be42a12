/*
 * Opens URL in a new browser window when run for real, and reports itself as an active action even
 * when simulating or when URL is empty.
 */
using System;
using System.Windows.Browser;

namespace WelteRio.Player.Model.Configuration
{
	public sealed class ClickThroughAction : URLReportingAction
	{
		internal override void Execute(ActionContext context)
		{
            if (!context.Simulate && !string.IsNullOrEmpty(URL))
                HtmlPage.Window.Navigate(new Uri(URL, UriKind.RelativeOrAbsolute), "_blank");
            context.Result = ActionEventResult.ActiveAction;
        }
    }
}

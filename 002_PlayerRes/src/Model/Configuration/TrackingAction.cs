/*
 * Reports a hit by loading the URL as the source of a collapsed image when the action runs for
 * real.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
	public sealed class TrackingAction : URLReportingAction
	{
		internal override void Execute(ActionContext context)
		{
            if (!context.Simulate && !string.IsNullOrEmpty(URL))
            {
                var curImage = new Image
                {
                    Source = new BitmapImage(new Uri(URL, UriKind.RelativeOrAbsolute)),
                    Visibility = Visibility.Collapsed
                };

                // The hidden image is attached to a Panel found through Ref; if none resolves, it
                // is not added anywhere, and Result is never set here.
                var panel = Ref.Resolve<Panel>();
                if (panel != null)
                    panel.Children.Add(curImage);
            }
        }
    }
}

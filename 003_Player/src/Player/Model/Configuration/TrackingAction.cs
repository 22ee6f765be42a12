/*
 * Reports its URL as an image request by adding a collapsed Image, sourced from that URL, to the
 * root Panel registered in Ref. It does nothing in simulate mode, for an empty URL, or when no
 * Panel is registered.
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
      if (!context.Simulate)
      {
        string url = URL;
        if (!String.IsNullOrEmpty(url))
        {
          var image = new Image
          {
            Visibility = Visibility.Collapsed,
            Source = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute))
          };
          Panel root = Ref.Resolve<Panel>();
          if (root != null)
          {
            root.Children.Add(image);
          }
        }
      }
    }
  }
}

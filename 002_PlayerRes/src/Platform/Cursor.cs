/*
 * A control carrying a cursor's hot spot as integer X and Y values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WelteRio.Player.Platform
{
	public class Cursor : Control
	{
		public int HotSpotX { get; set; }

		public int HotSpotY { get; set; }
	}
}

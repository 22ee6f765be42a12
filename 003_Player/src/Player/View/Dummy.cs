/*
 * Declares an empty class with no members or behavior.
 */
using System.Windows;
using WelteRio.Player.Model;

namespace WelteRio.Player.View
{
	public class Dummy
	{
	}
}

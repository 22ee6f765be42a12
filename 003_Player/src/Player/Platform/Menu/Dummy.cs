/*
 * Declares an empty class with no members or behavior.
 */
namespace WelteRio.Player.Platform.Menu
{
	public class Dummy
	{
	}
}

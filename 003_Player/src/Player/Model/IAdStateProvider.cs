/*
 * Exposes an object's current AdState as a read-only property.
 */
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model
{
	#region Interfaces

	internal interface IAdStateProvider
	{
		AdState AdState { get; }
	}
	
	#endregion
}

/*
 * Adds a dictionary extension that removes a key only when present.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelteRio.Player.Platform
{
	#region Framework-related extensions

	public static class Utils
	{
		public static void TryRemove<K, V>( this IDictionary<K, V> dict, K key )
		{
			if( dict.ContainsKey( key ) )
			{
				dict.Remove( key );
			}
		}
	}
	
	#endregion
}

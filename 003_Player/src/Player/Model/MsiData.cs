/*
 * Carries a source URI together with overall size, aspect ratio, tile dimensions and tile overlap
 * values.
 */
using System;
using System.ComponentModel;

namespace WelteRio.Player.Model
{
	public sealed class MsiData
	{
		[TypeConverter( typeof( UriTypeConverter ) )]
		public Uri	Source			{ get; set; }

		public double	AspectRatio		{ get; set; }
		public int		Width			{ get; set; }
		public int		Height			{ get; set; }
		public int		TileWidth		{ get; set; }
		public int		TileHeight		{ get; set; }
		public int		TileOverlap		{ get; set; }
	}
}

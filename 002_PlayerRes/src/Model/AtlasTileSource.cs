/*
 * Supplies deep zoom tiles from a flat folder layout, sized by the image and tile dimensions in
 * MsiData.
 */
using System;
using WelteRio.Player.Platform;
using System.Collections.Generic;
using SeadragonDeepZoom;

namespace WelteRio.Player.Model
{
    sealed class AtlasTileSource : MultiScaleTileSource
    {
        public AtlasTileSource(MsiData data)
            : base(data.Width, data.Height, data.TileWidth, data.TileHeight, data.TileOverlap)
        {}

        protected override void GetTileLayers(int tileLevel, int tilePositionX, int tilePositionY, IList<object> tileImageLayerSources)
        {
            // Each tile maps to one JPEG: level 9, column 3, row 5 becomes "9/3_5.jpg", which
            // Utils.GetAbsoluteUrl then makes absolute.
            string tilePath = string.Format("{0}/{1}_{2}.jpg", tileLevel, tilePositionX, tilePositionY);
            Uri url = Utils.GetAbsoluteUrl(tilePath);
            tileImageLayerSources.Add(url);
        }
    }
}

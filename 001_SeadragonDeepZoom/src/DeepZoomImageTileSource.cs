using System;
using System.Windows;

namespace SeadragonDeepZoom
{
    /// <summary>
    /// Represents MultiScaleTileSource that is based on a DeepZoomImage.
    /// </summary>
    public sealed class DeepZoomImageTileSource : MultiScaleTileSource
    {
        #region UriSource
        /// <summary>
        /// Gets or sets the URI source of the multiscale image.
        /// </summary>
        public Uri UriSource
        {
            get { return (Uri)GetValue(UriSourceProperty); }
            set { SetValue(UriSourceProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no callback runs on change;
        /// nothing in this class reacts when UriSource is set later.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register("UriSource", typeof(Uri), typeof(DeepZoomImageTileSource));
        #endregion



        /// <summary>
        /// Creates a new instance of a <see cref="DeepZoomImageTileSource"/>.
        /// </summary>
        public DeepZoomImageTileSource() { }



        /// <summary>
        /// Creates a new instance of a <see cref="DeepZoomImageTileSource"/> with the
        /// specified uri.
        /// </summary>
        /// <param name="sourceUri">A Uri to a .dzi of the DeepZoom image.</param>
        public DeepZoomImageTileSource(Uri sourceUri)
        {
            // A null uri is stored as given; no check is made here.
            SetValue(UriSourceProperty, sourceUri);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.LiveLabs.Seadragon;

namespace SeadragonDeepZoom
{
    /// <summary>
    /// Shows a multiscale image: the Document holds what is shown, the Viewport which part of it.
    /// </summary>
    public class MultiScaleImage : FrameworkElement
    {
        #region Private State

        readonly Viewport _viewport = new Viewport();
        readonly Document _document = new Document();
        readonly SceneGraph _sceneGraph = new SceneGraph();
        readonly SceneNode _frameNode = new SceneNode();
        readonly DispatcherTimer _frameTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        readonly HashSet<object> _requestedTiles = new HashSet<object>();
        double _aspectRatio = 1.0;
        bool _moving;
        Point _lastTopLeft, _lastBottomRight;

        #endregion

        public MultiScaleImage()
        {
            _sceneGraph.AddNode(_frameNode);
            _frameTimer.Tick += (sender, e) => Step();
            SizeChanged += OnSizeChanged;
        }

        public event RoutedEventHandler ViewportChanged;
        public event RoutedEventHandler MotionFinished;

        #region Source

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                                        typeof(MultiScaleTileSource),
                                        typeof(MultiScaleImage),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.AffectsRender,
                                            new PropertyChangedCallback(OnSourceChanged)
                                        ));

        /// <summary>
        /// Gets or sets the source of the image; a string converts to a DeepZoomImageTileSource.
        /// </summary>
        [TypeConverter(typeof(UriFromStringTypeConverter))]
        public MultiScaleTileSource Source
        {
            get { return (MultiScaleTileSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (MultiScaleImage)d;
            image.Wake();
            var source = e.NewValue as MultiScaleTileSource;
            var deepZoom = source as DeepZoomImageTileSource;
            image._document.Close();
            image._requestedTiles.Clear();
            if (deepZoom != null && deepZoom.UriSource != null)
            {
                Uri uri = deepZoom.UriSource;
                image._document.Open(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString, new DrawDevice(), image._sceneGraph, image._frameNode);
                image._aspectRatio = image._document.AspectRatio;
            }
            else if (source != null && source.ImageHeight > 0)
            {
                image._aspectRatio = (double)source.ImageWidth / source.ImageHeight;
            }
            
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the aspect ratio (width / height) of the image.
        /// </summary>
        public double AspectRatio
        {
            get { return _aspectRatio; }
        }

        public ReadOnlyCollection<MultiScaleSubImage> SubImages
        {
            get { return _document.SubImages; }
        }

        /// <summary>
        /// Gets or sets the top left of the view, in logical coordinates (units of the image width).
        /// </summary>
        public Point ViewportOrigin
        {
            get { return _viewport.Origin; }
            set { Wake(); _viewport.Origin = value; }
        }

        /// <summary>
        /// Gets or sets the width of the view, in logical coordinates.
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewport.Width; }
            set { Wake(); _viewport.Width = value; }
        }

        public bool UseSprings
        {
            get { return _viewport.UseSprings; }
            set { _viewport.UseSprings = value; }
        }

        #endregion

        #region Public Methods

        public Point ElementToLogicalPoint(Point elementPoint)
        {
            return _viewport.ElementToLogicalPoint(elementPoint);
        }

        public Point LogicalToElementPoint(Point logicalPoint)
        {
            return _viewport.LogicalToElementPoint(logicalPoint);
        }

        /// <summary>
        /// Zooms by the factor (above 1: in) keeping the logical point where it is on the element.
        /// </summary>
        public void ZoomAboutLogicalPoint(double zoomIncrementFactor, double zoomCenterLogicalX, double zoomCenterLogicalY)
        {
            Wake();
            _viewport.Zoom(zoomIncrementFactor, LogicalToElementPoint(new Point(zoomCenterLogicalX, zoomCenterLogicalY)));
        }

        /// <summary>
        /// Adds an image to the opened collection.
        /// </summary>
        public MultiScaleSubImage AddImage(string url, double width, Point origin, int zIndex)
        {
            Wake();
            return _document.AddImage(url, width, origin, zIndex);
        }

        #endregion

        #region Frames

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // keep the logical origin: the viewport keeps it in pixels
            Wake();
            Point origin = _viewport.Origin;
            bool useSprings = _viewport.UseSprings;
            _viewport.UseSprings = false;
            _viewport.Size = e.NewSize;
            _viewport.Origin = origin;
            _viewport.UseSprings = useSprings;
        }

        // Starts the frames before a change; from rest it first brings the springs' clocks to now
        private void Wake()
        {
            if (_frameTimer.IsEnabled)
                return;
            _viewport.Update();
            _frameTimer.Start();
        }

        // One frame: steps the viewport and the document while they visibly move
        private void Step()
        {
            if (_viewport.Update() && Moved())
            {
                _document.Update();
                _moving = true;
                RequestTiles();
                if (ViewportChanged != null)
                    ViewportChanged(this, new RoutedEventArgs());
                return;
            }
            _document.Update();
            _frameTimer.Stop();
            if (_moving)
            {
                _moving = false;
                if (MotionFinished != null)
                    MotionFinished(this, new RoutedEventArgs());
            }
        }

        // Whether the view moved by more than a hundredth of a pixel since the last frame
        private bool Moved()
        {
            Point topLeft = LogicalToElementPoint(_lastTopLeft), bottomRight = LogicalToElementPoint(_lastBottomRight);
            _lastTopLeft = ElementToLogicalPoint(new Point(0, 0));
            _lastBottomRight = ElementToLogicalPoint(new Point(ActualWidth, ActualHeight));
            return Math.Abs(topLeft.X) + Math.Abs(topLeft.Y) + Math.Abs(bottomRight.X - ActualWidth) + Math.Abs(bottomRight.Y - ActualHeight) > 0.01;
        }

        // Asks a custom tile source for the tiles in view and requests each once
        private void RequestTiles()
        {
            var source = Source;
            if (source == null || source is DeepZoomImageTileSource || ActualWidth <= 0)
                return;
            Point origin = ViewportOrigin;
            var view = new Rect(origin.X, origin.Y, ViewportWidth, ViewportWidth * ActualHeight / ActualWidth);
            foreach (var tile in source.GetTiles(view, ActualWidth / ViewportWidth))
            {
                if (_requestedTiles.Add(tile) && tile is Uri)
                    new BitmapImage((Uri)tile);
            }
        }

        #endregion
    }
}

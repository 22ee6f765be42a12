/*
 * Wraps one drawable image in a springy placement so it can be positioned, sized, faded and
 * layered through dependency properties. The constructor builds the placement and its scene node,
 * and starts the opacity spring at 0 with a target of 1. Each property-changed callback then
 * writes a new target into one of the placement's springs, or into the scene node's draw priority,
 * and leaves the current values alone. Update forwards to the placement's own update, and only the
 * owner calls it.
 */
using System;
using System.Windows;
using Microsoft.LiveLabs.Seadragon;


namespace SeadragonDeepZoom
{
    /// <summary>
    /// A .NET wrapper for the SubImage type
    /// </summary>
    public sealed class MultiScaleSubImage : DependencyObject
    {
        #region Constructors

        /// <summary>
        /// The drawable's Size gives the aspect ratio. The size target (1, 1/aspect) is the same
        /// size that the ViewportWidth default of 1 would produce, so the two agree until
        /// ViewportWidth is set to another value.
        /// </summary>
        public MultiScaleSubImage(string url,Drawable drawable)
        {
            m_placement = new SpringyRectPlacement();
            m_placement.FileName = url;
            m_placement.OpacitySpring.Current = 0.0;
            m_placement.OpacitySpring.Target = 1.0;

            // make a new scene node
            m_placement.SceneNode = new SceneNode();
            m_placement.SceneNode.Drawable = drawable;

            DPoint2D size = drawable.Size;
            // Width divided by height: an 800x600 drawable gives 1.333 and a height target of
            // 0.75. SetValue is used here because the AspectRatio property has no setter.
            double aspectRatio = size.X / size.Y;
            SetValue(AspectRatioProperty, aspectRatio);
            m_placement.SizeSpringX.Target = 1;
            m_placement.SizeSpringY.Target = 1 / aspectRatio;
        }
        #endregion


        #region Internal Fields / Members

        /// <summary>
        /// Holds the springs and scene node for this image; every callback below writes into it.
        /// </summary>
        internal SpringyRectPlacement m_placement;

        #endregion Internal Fields / Members

        #region Dependency properties
        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register("AspectRatio", typeof(double), typeof(MultiScaleSubImage));

        /// <summary>
        /// The default of 1.0 equals the constructor's opacity target. The callback runs only when
        /// the value actually changes, so an image whose Opacity is never set still ends with a
        /// target of 1.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity",
                                        typeof(double),
                                        typeof(MultiScaleSubImage),
                                        new FrameworkPropertyMetadata(
                                            1.0,
                                            FrameworkPropertyMetadataOptions.AffectsRender,
                                            new PropertyChangedCallback(OnOpacityChanged)
                                        ));
        private static void OnOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiScaleSubImage md = (MultiScaleSubImage)d;
            // Only the target is replaced; the spring's current value is left where it is.
            md.m_placement.OpacitySpring.Target = (double)e.NewValue;
        }

        private static Point s_defaultViewportOrigin = new Point(0, 0);
        public static readonly DependencyProperty ViewportOriginProperty =
            DependencyProperty.Register("ViewportOrigin",
                                        typeof(Point),
                                        typeof(MultiScaleSubImage),
                                        new FrameworkPropertyMetadata(
                                            s_defaultViewportOrigin,
                                            FrameworkPropertyMetadataOptions.AffectsRender,
                                            new PropertyChangedCallback(OnViewportOriginChanged)
                                        ));
        private static void OnViewportOriginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiScaleSubImage md = (MultiScaleSubImage)d;
            Point newValue = (Point)e.NewValue;
            // Origin coordinates go straight into the position spring targets, one axis each, with
            // no scaling.
            md.m_placement.PosSpringX.Target = newValue.X;
            md.m_placement.PosSpringY.Target = newValue.Y;
        }

        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register("ViewportWidth",
                                        typeof(double),
                                        typeof(MultiScaleSubImage),
                                        new FrameworkPropertyMetadata(
                                            1.0,
                                            FrameworkPropertyMetadataOptions.AffectsRender,
                                            new PropertyChangedCallback(OnViewportWidthChanged)
                                        ));
        private static void OnViewportWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiScaleSubImage md = (MultiScaleSubImage)d;
            double newValue = (double)e.NewValue;
            // The size target is the reciprocal of the width: ViewportWidth 0.5 with aspect ratio
            // 2 gives x = 2 and y = 1.
            double x = 1.0 / newValue;
            // Uses the aspect ratio fixed in the constructor, so the height keeps the image's
            // proportions.
            double y = x / md.AspectRatio;
            md.m_placement.SizeSpringX.Target = x;
            md.m_placement.SizeSpringY.Target = y;
        }

        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.Register("ZIndex",
                                        typeof(Int32),
                                        typeof(MultiScaleSubImage),
                                        new FrameworkPropertyMetadata(
                                            0,
                                            FrameworkPropertyMetadataOptions.AffectsRender,
                                            new PropertyChangedCallback(OnZIndexChanged)
                                        ));

        private static void OnZIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiScaleSubImage md = (MultiScaleSubImage)d;
            int newValue = (int)e.NewValue;
            // The integer z-index becomes the scene node's float draw priority unchanged, so 3
            // becomes 3.0f.
            md.m_placement.SceneNode.DrawPriority = (float)newValue;
        }
        #endregion Dependency properties

        /// <summary>
        /// Gets the AspectRatio of the image.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                return (double)GetValue(AspectRatioProperty);
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the image.
        /// </summary>
        public double Opacity
        {
            set { SetValue(OpacityProperty, value); }
            get { return (double)GetValue(OpacityProperty); }
        }

        /// <summary>
        /// Gets the scene node of the subimage.
        /// </summary>
        internal SceneNode SceneNode
        {
            get
            {
                return m_placement.SceneNode;
            }
        }

        /// <summary>
        /// Gets the position of the origin of the image in viewport logical coordinates.
        /// </summary>
        public Point ViewportOrigin
        {
            get { return (Point)GetValue(ViewportOriginProperty); }
            set { SetValue(ViewportOriginProperty, value); }
        }

        /// <summary>
        /// Gets the width of the image in viewport logical distance coordinates.
        /// <remarks>
        /// Height of the image is determined by dividing the width of the image by the aspect ratio of the image.
        /// </remarks>
        /// </summary>
        public double ViewportWidth
        {
            set { SetValue(ViewportWidthProperty, value); }
            get { return (double)GetValue(ViewportWidthProperty); }
        }

        /// <summary>
        /// Gets or sets the z-index of the image.
        /// </summary>
        public Int32 ZIndex
        {
            get { return (int)GetValue(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }



        /// <summary>
        /// Nothing in this class calls this method, so spring targets set above are passed to the
        /// placement only when the owner calls it.
        /// </summary>
        internal void Update()
        {
            m_placement.update();

        }
    }
}

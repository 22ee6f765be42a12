/*
 * Tracks pan and zoom over a logical plane whose unit is the element's width on both axes, with
 * each value driven by a spring. Zoom, Origin and Width set spring targets; when UseSprings is
 * false they snap to them at once. Each Update call steps every spring once, keeps an in-progress
 * zoom anchored on its last zoom centre, and reports whether a redraw is needed. The point
 * conversions and the projection transform read the springs' current values, so they reflect the
 * state as of the last Update.
 */
using System;
using System.Windows;
using Microsoft.LiveLabs.Seadragon;

namespace SeadragonDeepZoom
{
    class Viewport
    {
        #region Private State

        /// <summary>
        /// Bounds for the zoom scale in SetZoom. Because Width is 1/zoom, the logical width ranges
        /// from 0.00001 to about 333.
        /// </summary>
        const double MIN_ZOOM_LEVEL = 0.003;
        const double MAX_ZOOM_LEVEL = 100000.0;
        /// <summary>
        /// A spring whose Step result is no larger than this in magnitude is treated as settled and
        /// snapped to its target.
        /// </summary>
        const double STEP_EPSILON = 1e-09;

        /// <summary>
        /// Stays the identity matrix, because nothing in this class reassigns it.
        /// </summary>
        DMatrix4D _cameraTransform = MatrixUtils.MakeIdentityMatrix();
        /// <summary>
        /// Starts true so that the first Update reports a redraw.
        /// </summary>
        bool _changed = true;
        /// <summary>
        /// Pan is stored in element pixels at zoom 1, not in logical units; Origin divides by the
        /// element width to convert.
        /// </summary>
        ClassicSpring _panXSpring = new ClassicSpring(0.0009, 0.4);
        ClassicSpring _panYSpring = new ClassicSpring(0.0009, 0.4);

        ExpClassicSpring _zoomSpring = new ExpClassicSpring(0.0009, 0.4);
        DPoint2D m_origin = new DPoint2D(0, 0);

        DPoint2D m_size = new DPoint2D(1, 1);
        bool m_useSprings = true;

        /// <summary>
        /// The element-pixel point the zoom is anchored on. While it differs from m_origin, Update
        /// shifts the pan at each step so that this point stays put. m_origin stays at (0,0), since
        /// nothing here reassigns it.
        /// </summary>
        DPoint2D m_zoomCenter = new DPoint2D(0, 0);



        public Viewport()
        {
            _zoomSpring.SetCurrentAndTarget(1.0);
            _panXSpring.SetCurrentAndTarget(0.0);
            _panYSpring.SetCurrentAndTarget(0.0);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// NaN fails both comparisons, so it returns h.
        /// </summary>
        double Clamp(double x, double l, double h)
        {
            if (x <= l)
                return l;
            if (x < h)
                return x;
            return h;
        }
        #endregion


        /// <summary>
        /// Subtracts the centre offset, undoes the zoom, adds the pan, then divides both axes by
        /// the width. With size 800x600, zoom 2, pan (100,50) and point (400,300): (200,150), then
        /// (300,200), then (0.375, 0.25).
        /// </summary>
        public Point ElementToLogicalPoint(Point p)
        {
            DPoint2D centerAtZeroScale = m_isViewportOriginAtCenter
                ? new DPoint2D(m_size.X / 2, m_size.Y / 2)
                : new DPoint2D(0, 0);

            double scaleAffectedElementX = p.X - centerAtZeroScale.X;
            double scaleAffectedElementY = p.Y - centerAtZeroScale.Y;

            double x = scaleAffectedElementX / _zoomSpring.Current;
            double y = scaleAffectedElementY / _zoomSpring.Current;

            double pixelDistanceX = _panXSpring.Current + x;
            double pixelDistanceY = _panYSpring.Current + y;

            double logicalDistanceX = pixelDistanceX / m_size.X;
            // Y is also divided by the width, so one logical unit is the element width on both
            // axes.
            double logicalDistanceY = pixelDistanceY / m_size.X;

            return new Point(logicalDistanceX, logicalDistanceY);
        }
        public DMatrix4D GetCameraTransform()
        {
            return this._cameraTransform;
        }
        /// <summary>
        /// Nothing in this class assigns it, so it keeps its default of false.
        /// </summary>
        bool m_isViewportOriginAtCenter;

        /// <summary>
        /// Builds an orthographic box around the visible area in logical units. With 800x600, zoom
        /// 2 and pan (100,50): centre (300,200)/800 and half extents (200,150)/800 give x from
        /// 0.125 to 0.625 and y from 0.0625 to 0.4375. That min corner matches
        /// ElementToLogicalPoint(0,0).
        /// </summary>
        public DMatrix4D GetProjectionTransform()
        {
            DPoint2D panAtZeroScale = new DPoint2D(_panXSpring.Current, _panYSpring.Current);
            if (!m_isViewportOriginAtCenter)
            {
                // The pan marks the top-left corner, so half the visible extent is added to reach
                // the centre.
                panAtZeroScale.X = _panXSpring.Current + ((m_size.X / 2) / _zoomSpring.Current);
                panAtZeroScale.Y = _panYSpring.Current + ((m_size.Y / 2) / _zoomSpring.Current);
            }
            DPoint2D centerAtZeroScale = new DPoint2D(((m_size.X) / (_zoomSpring.Current * 2)), ((m_size.Y) / (_zoomSpring.Current * 2)));
            panAtZeroScale.DivideBy(m_size.X);
            centerAtZeroScale.DivideBy(m_size.X);

            DPoint2D min = new DPoint2D(panAtZeroScale.X - centerAtZeroScale.X, panAtZeroScale.Y - centerAtZeroScale.Y);
            DPoint2D max = new DPoint2D(panAtZeroScale.X + centerAtZeroScale.X, panAtZeroScale.Y + centerAtZeroScale.Y);

            return MatrixUtils.MakeOrthographicTransform(min.X, max.X, min.Y, max.Y, -100.0, 100.0);
        }

        /// <summary>
        /// The inverse of ElementToLogicalPoint when the centre flag is false: (0.375,0.25) becomes
        /// (300,200), then (200,150), then (400,300).
        /// </summary>
        public Point LogicalToElementPoint(Point p)
        {
            double pixelDistanceX = p.X * m_size.X;
            double pixelDistanceY = p.Y * m_size.X;

            double scaleAffectedPixelDistanceX = pixelDistanceX - _panXSpring.Current;
            double scaleAffectedPixelDistanceY = pixelDistanceY - _panYSpring.Current;

            double elementX = scaleAffectedPixelDistanceX * _zoomSpring.Current;
            double elementY = scaleAffectedPixelDistanceY * _zoomSpring.Current;

            return new Point(elementX, elementY);
        }
        /// <summary>
        /// Adds to the targets rather than the current values, so pans issued during motion
        /// accumulate.
        /// </summary>
        void Pan(DPoint2D amount)
        {
            SetPan(new DPoint2D(_panXSpring.Target + amount.X,
                                     _panYSpring.Target + amount.Y));
        }

        private void SetPan(DPoint2D value)
        {
            _panXSpring.Target = value.X;
            _panYSpring.Target = value.Y;

            // With springs on, _changed is left alone and Update detects the motion through Step
            // instead.
            if (!m_useSprings && (_panXSpring.Current != value.X || _panYSpring.Current != value.Y))
            {
                _panXSpring.SetCurrentToTarget();
                _panYSpring.SetCurrentToTarget();

                _changed = true;
            }
        }
        void SetZoom(double value, DPoint2D center)
        {
            value = Clamp(value, MIN_ZOOM_LEVEL, MAX_ZOOM_LEVEL);
            _zoomSpring.Target = value;

            if (!m_useSprings && (_zoomSpring.Current != value))
            {
                double currentScale = _zoomSpring.Current;

                // Keeps the centre point fixed by shifting the pan by center/old minus center/new.
                // Zooming from 1 to 2 about (400,300) adds (200,150) to the pan, so that element
                // point still maps to pixel (400,300).
                if (center.X > 0 || center.Y > 0)
                {
                    DPoint2D logicalDistCenter = new DPoint2D(center);
                    DPoint2D logicalDistPost = new DPoint2D(((logicalDistCenter.X)) / value, ((logicalDistCenter.Y)) / value);

                    logicalDistCenter.DivideBy(currentScale);

                    DPoint2D posDelta = new DPoint2D(logicalDistCenter.X - logicalDistPost.X,
                        logicalDistCenter.Y - logicalDistPost.Y);

                    Pan(posDelta);
                }

                _zoomSpring.SetCurrentToTarget();
                _changed = true;
            }

            // Stored even when springs are on, so that Update can anchor the animated zoom to this
            // point.
            m_zoomCenter = center;

        }




        /// <summary>
        /// Determines whether update actually changed something requiring redraw.
        /// </summary>
        ///
        /// <returns>
        /// Returns true iff the viewport changed.
        /// </returns>
        ///
        public bool Update()
        {
            bool dirty = _changed;

            _changed = false;
            // Applies the same anchoring as SetZoom, one step at a time: the pan moves by
            // center/zoomBefore minus center/zoomAfter. A step from 1 to 1.25 about (400,300) adds
            // (80,60). Both current and target move, so the gap between them is unchanged.
            if (m_zoomCenter != m_origin)
            {

                DPoint2D logicalDistance = new DPoint2D(m_zoomCenter.X - m_origin.X, m_zoomCenter.Y - m_origin.Y);



                DPoint2D logicalDistanceWithCurrentScaleApplied = new DPoint2D(logicalDistance);

                logicalDistance.DivideBy(_zoomSpring.Current);



                if (Math.Abs(_zoomSpring.Step()) > STEP_EPSILON)
                {
                    dirty = true;
                }
                else
                {
                    _zoomSpring.SetCurrentToTarget();

                    // Once the zoom settles, anchoring ends and later calls take the else branch.
                    m_zoomCenter = m_origin;
                }

                logicalDistanceWithCurrentScaleApplied.DivideBy(_zoomSpring.Current);



                DPoint2D posDelta = new DPoint2D(logicalDistance.X - logicalDistanceWithCurrentScaleApplied.X,
                    logicalDistance.Y - logicalDistanceWithCurrentScaleApplied.Y);



                _panXSpring.Current += posDelta.X;

                _panYSpring.Current += posDelta.Y;

                _panXSpring.Target += posDelta.X;

                _panYSpring.Target += posDelta.Y;
            }
            else
            {
                if (Math.Abs(_zoomSpring.Step()) > STEP_EPSILON)
                {
                    dirty = true;
                }
                else
                {
                    _zoomSpring.SetCurrentToTarget();

                }
            }

            // Each pan axis steps on its own. Any spring moving by more than STEP_EPSILON makes
            // the result true.
            if (Math.Abs(_panXSpring.Step()) > STEP_EPSILON)
            {
                dirty = true;
            }
            else
            {
                _panXSpring.SetCurrentToTarget();
            }

            if (Math.Abs(_panYSpring.Step()) > STEP_EPSILON)
            {
                dirty = true;
            }
            else
            {
                _panYSpring.SetCurrentToTarget();
            }

            return dirty;
        }

        /// <summary>
        /// Multiplies the target, so calls compound: with a target of 2, Zoom(1.5, c) asks for 3
        /// before clamping. The center is in element pixels.
        /// </summary>
        public void Zoom(double amount, Point center)
        {
            SetZoom(_zoomSpring.Target * amount, new DPoint2D(center.X, center.Y));
        }


        #region Public Properties

        /// <value>
        /// Gets or sets the top left position of the viewport in logical
        /// coordinates.
        /// </value>
        public Point Origin
        {
            get
            {
                return new Point(
                    _panXSpring.Current / m_size.X,
                    _panYSpring.Current / m_size.X);
            }

            // Converts logical units to pixels using the width: at width 800, origin (0.5,0.25)
            // becomes pan (400,200).
            set
            {
                SetPan(new DPoint2D(value.X * m_size.X,
                                         value.Y * m_size.X));
            }
        }


        /// <value>
        /// Gets or sets the size of the drawing element to which this viewport
        /// corresponds.
        /// </value>
        public Size Size
        {
            get
            {
                return new Size(m_size.X, m_size.Y);
            }
            // The pan stays in pixels, so a resize changes the logical Origin: a pan of 400 reads
            // 0.5 at width 800 but 1.0 at width 400. Resetting the zoom centre ends any anchored
            // zoom.
            set
            {
                m_size.Set(value.Width, value.Height);
                m_zoomCenter.Set(m_origin);
                _changed = true;
            }
        }

        /// <summary>
        /// When false, SetPan and SetZoom snap the current values to the new targets. Changing it
        /// does not snap motion already under way.
        /// </summary>
        public bool UseSprings
        {
            get
            {
                return m_useSprings;
            }
            set
            {
                m_useSprings = value;
            }
        }


        /// <value>
        /// Gets or sets the width of the viewport in logical coordinates.
        ///
        /// <remarks>
        /// The height is implicit.
        /// </remarks>
        /// </value>
        public double Width
        {
            get
            {
                // Reads the target zoom, so it reports where the view is heading: a target of 2
                // gives 0.5.
                return 1.0 / _zoomSpring.Target;
            }

            set
            {
                // Anchors on the last zoom centre. A value of 0 gives an infinite zoom, which the
                // clamp limits to 100000.
                SetZoom(1.0 / value, m_zoomCenter);
            }
        }
        #endregion

    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SeadragonDeepZoom;
namespace WelteRio.Player.Platform
{
    public static class MultiScaleImageExtensions
    {
        public static event RoutedEventHandler BeforeStart;
        public static event RoutedEventHandler Completed;

        public static bool IsAnimationInProgress { get { return _currentAnimation != null; } }

        /// <summary>
        /// Returns the point representing the center of the current viewport without animations.
        /// </summary>
        /// <param name="multiScaleImage">The MSI control.</param>
        /// <returns>The pixel coordinates of the viewport center.</returns>
        public static Point GetViewportCenter(this MultiScaleImage multiScaleImage)
        {
            var origin = multiScaleImage.ViewportOrigin;
            return new Point(origin.X + multiScaleImage.ViewportWidth / 2,
                             multiScaleImage.ViewportOrigin.Y + multiScaleImage.ViewportWidth / 2 *
                                                                multiScaleImage.ActualHeight / multiScaleImage.ActualWidth);
        }

        /// <summary>
        /// Centers the view of the multiscaleimage on specific point without animations.
        /// </summary>
        /// <param name="multiScaleImage">The MSI control.</param>
        /// <param name="value">The point to be centered.</param>
        public static void SetViewportCenter(this MultiScaleImage multiScaleImage, Point value)
        {
            multiScaleImage.ViewportOrigin = new Point(value.X - (multiScaleImage.ViewportWidth / 2),
                                                       value.Y -
                                                       ((multiScaleImage.ViewportWidth / 2) *
                                                        (multiScaleImage.ActualHeight / multiScaleImage.ActualWidth)));
        }

        /// <summary>
        /// Finds a rect on the MSI, within the center of the current viewport.
        /// </summary>
        public static Rect CenterRectInViewport(this MultiScaleImage msi, Rect rect)
        {
            double ar = rect.Width / rect.Height, vpAr = msi.ActualWidth / msi.ActualHeight;
            if (ar > vpAr)
            {
                var h = rect.Height * ar / vpAr;
                return new Rect(
                    rect.Left, rect.Top + rect.Height / 2 - h / 2,
                    rect.Width, h
                    );
            }
            var w = rect.Width * vpAr / ar;
            return new Rect(
                rect.Left + rect.Width / 2 - w / 2, rect.Top,
                w, rect.Height
                );
        }

        /// <summary>
        /// Smoothly zooms the MSI to display the specified viewport.
        /// </summary>
        /// <param name="multiScaleImage">The MSI control</param>
        /// <param name="newViewportBounds">New viewport, specified in MSI space.</param>
        public static void AnimateToRect(this MultiScaleImage multiScaleImage, Rect newViewportBounds)
        {
            multiScaleImage.StopAnimation();
            _currentAnimation = new ViewportAnimation(multiScaleImage, newViewportBounds);
            if (!_currentAnimation.Start())
            {
                _currentAnimation = null;
            }
        }

        /// <summary>
        /// Stops any currently active animation.
        /// </summary>
        /// <param name="multiScaleImage">The MSI control.</param>
        public static void StopAnimation(this MultiScaleImage multiScaleImage)
        {
            if (_currentAnimation != null)
            {
                _currentAnimation.Stop();
                _currentAnimation = null;
            }
        }

        #region Private and internal storage and auxillary classes

        static ViewportAnimation _currentAnimation;

        /// <summary>
        /// Simple encapsulation class for internal use.
        /// </summary>
        private class ViewportAnimation : DependencyObject
        {
            public static readonly DependencyProperty ProgressProperty =
                DependencyProperty.RegisterAttached("Progress", typeof(double), typeof(ViewportAnimation),
                                                    new PropertyMetadata(0d,
                                                        (o, e) => ((ViewportAnimation)o).ProgressChanged(e)));

            /// <summary>
            /// Animation time. This is not real time, but rather logarithm-based coordinate on the
            /// movement path. During [0, _S] the viewport passes its way at constant speed.
            /// </summary>
            public double Progress
            {
                get { return (double)GetValue(ProgressProperty); }
                set { SetValue(ProgressProperty, value); }
            }

            /// <summary>
            /// This constant determines major algorithm properties, i.e. zoom start speed, curvature of the
            /// viewpoint path. While the viewport width has to be in [0, 1] range and the MSI content should
            /// be centered, any other value> 1 (the zooming is symmetric) will do. Actually, the smaller it is,
            /// the more zooming is needed at the beginning. This value is defined as constant to avoid divisions,
            /// because otherwise the formulas would contain 1/Math.Sqrt(1.9).
            /// </summary>
            private static readonly double p = Math.Sqrt(1.9); // ~1.37840487520636
            /// <summary>
            /// Linear movement speed. The value of 1 means the viewport passes through 1 logical MSI unit in 1 second.
            /// </summary>
            private static readonly double velocity = 1.1;

            private readonly Point _oldCenter, _newCenter;
            private readonly Point _direction;
            private readonly double _oldViewportWidth, _newViewportWidth;
            private double u0 = 0;
            private readonly double _distance;
            private double b0, b1, r0, r1, S;
            private MultiScaleImage _multiScaleImage;
            private Storyboard _storyboard;
            private bool _isCancelled;

            /// <summary>
            /// Prepares the internal structures for the transition between current and target viewport states.
            /// </summary>
            public ViewportAnimation(MultiScaleImage multiScaleImage, Rect newViewportBounds)
            {
                this._multiScaleImage = multiScaleImage;
                newViewportBounds = multiScaleImage.CenterRectInViewport(newViewportBounds);
                var vp = new Rect(multiScaleImage.ViewportOrigin,
                              new Point(multiScaleImage.ViewportOrigin.X + multiScaleImage.ViewportWidth,
                                        multiScaleImage.ViewportOrigin.Y + (multiScaleImage.ViewportWidth * multiScaleImage.ActualHeight / multiScaleImage.ActualWidth)));

                _oldCenter = new Point(vp.Left + vp.Width / 2, vp.Top + vp.Height / 2);
                _newCenter = new Point(newViewportBounds.Left + newViewportBounds.Width / 2, newViewportBounds.Top + newViewportBounds.Height / 2);
                _direction = new Point(_newCenter.X - _oldCenter.X, _newCenter.Y - _oldCenter.Y);

                _oldViewportWidth = vp.Width;
                _newViewportWidth = newViewportBounds.Width;

                _distance = Math.Sqrt(_direction.X * _direction.X + _direction.Y * _direction.Y);
            }

            /// <summary>
            /// Performs the necessary calculations and starts the animation.
            /// </summary>
            public bool Start()
            {
                if (_distance <= 1e-4 * Math.Min(_oldViewportWidth, _newViewportWidth))
                {
                    // (nearly) no path to animate: the springs zoom about the centre
                    _multiScaleImage.ZoomAboutLogicalPoint(_oldViewportWidth / _newViewportWidth, _oldCenter.X, _oldCenter.Y);
                    return false;//no animation needed
                }

                if (BeforeStart != null)
                    BeforeStart(this, new RoutedEventArgs());

                b0 = 0.5 * (_newViewportWidth * _newViewportWidth - _oldViewportWidth * _oldViewportWidth + p * p * p * p * _distance * _distance) / (_oldViewportWidth * p * p * _distance);
                b1 = 0.5 * (_newViewportWidth * _newViewportWidth - _oldViewportWidth * _oldViewportWidth - p * p * p * p * _distance * _distance) / (_newViewportWidth * p * p * _distance);

                r0 = Math.Log(-b0 + Math.Sqrt(b0 * b0 + 1));
                r1 = Math.Log(-b1 + Math.Sqrt(b1 * b1 + 1));
                S = (r1 - r0) / p;

                var duration = TimeSpan.FromSeconds(S / velocity);

                var anim = new DoubleAnimationUsingKeyFrames();
                
                var keyFrame = new SplineDoubleKeyFrame();
                keyFrame.KeySpline.ControlPoint1 = new Point(0.400, 0);
                keyFrame.KeySpline.ControlPoint2 = new Point(0.8, 1);                
                keyFrame.Value = 1;
                keyFrame.KeyTime = KeyTime.FromTimeSpan(duration);
                
                anim.KeyFrames.Add(keyFrame);
                Storyboard.SetTarget(anim, this);
                Storyboard.SetTargetProperty(anim, new PropertyPath(ProgressProperty));

                _storyboard = new Storyboard();
                _storyboard.Children.Add(anim);
                _storyboard.Completed += (d, e) =>
                {
                    MultiScaleImageExtensions._currentAnimation = null;
                    GC.KeepAlive(this);
                    _multiScaleImage.UseSprings = true;
                    if (Completed != null)
                        Completed(this, new RoutedEventArgs());
                };
                _multiScaleImage.UseSprings = false;
                _storyboard.Begin();

                return true;
            }

            /// <summary>
            /// Invoked at each animation step, calculates the viewport position and size.
            /// </summary>
            public void ProgressChanged(DependencyPropertyChangedEventArgs e)
            {
                var progress = (double)e.NewValue; // 0..1 over the animation's duration

                double s = progress * S; // real path made by viewport; in fact goes from 0 up to S; when finished it's equivalent to r1
                double moveUnit = _oldViewportWidth / (p * p) * Math.Cosh(r0) * Math.Tanh(p * s + r0) -
                                  _oldViewportWidth / (p * p) * Math.Sinh(r0) + u0;
                double newCurrentSize = _oldViewportWidth * Math.Cosh(r0) / Math.Cosh(p * s + r0);

                if (!_isCancelled)
                {
                    _multiScaleImage.ViewportWidth = newCurrentSize;
                    _multiScaleImage.SetViewportCenter(new Point(
                                                    _oldCenter.X + _direction.X * moveUnit / _distance,
                                                    _oldCenter.Y + _direction.Y * moveUnit / _distance
                                                    ));
                }
            }

            /// <summary>
            /// Stops the animation, when something messes it up, e.g. user input.
            /// </summary>
            internal void Stop()
            {
                if (_storyboard == null)
                    return;

                if (Completed != null)
                    Completed(this, new RoutedEventArgs());

                _isCancelled = true;
                _storyboard.Stop();
                _storyboard = null;
                _multiScaleImage.UseSprings = true;
            }

        }
        #endregion
    }
}

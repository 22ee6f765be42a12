/*
 * Shows an ad as a zoomable deep-zoom image and turns mouse input into navigation between the ad's
 * items. Clicks are resolved to an item under the pointer: an item whose simulated click reports
 * an active action gets the real click, and otherwise the best candidate is animated into view.
 * Dragging pans the viewport, the wheel zooms about the pointer, and hovering draws a highlight
 * rectangle and an optional custom cursor over the item a click would choose. Item boxes live in
 * image coordinates, where both axes run 0..1, while the image's logical coordinates divide Y by
 * the aspect ratio; the conversion helpers translate between the two. Init must run before
 * OnApplyTemplate, which reads the tile source from the ad, and SetBackForthButtons must run
 * before Init for the home position to be recorded in the history.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using WelteRio.Player.Model;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using SeadragonDeepZoom;

namespace WelteRio.Player.View
{
    /// <summary>
    /// Control that hosts the image template part and also serves as the registered
    /// IAdStateProvider.
    /// </summary>
    public sealed class AdImage : Control, IAdStateProvider
    {
        /// <summary>
        /// Template part "MSI"; every navigation, conversion and mouse handler works through it.
        /// </summary>
        private MultiScaleImage _image;
        private Rectangle _highlighting;
        private Platform.Cursor _actionCursor;
        /// <summary>
        /// Set once the pointer moves more than 3 pixels with the button held, and cleared on
        /// button up or lost capture.
        /// </summary>
        private bool _imageDragging;
        /// <summary>
        /// Latest pointer event, reused to position tooltips and to recheck the highlight after the
        /// viewport moves; null while the pointer is outside the image.
        /// </summary>
        private MouseEventArgs _lastMouseEventArgs;
        private NavigationHistory _history;

        /// <summary>
        /// One instance, created in Init and refreshed in place by the AdState getter.
        /// </summary>
        private AdState _state;

        /// <summary>
        /// True between a left button press on the image and its release or loss of capture.
        /// </summary>
        internal bool ImageMouseDown { get; private set; }

        public event EventHandler<UserActionEventArgs> OnUserAction;

        public AdState AdState
        {
            // Refreshes the shared state object before returning it. The displayed width is the
            // whole image's width in pixels: with ActualWidth 800 and ViewportWidth 0.5 it is
            // 1600. The same instance is handed out each time, so earlier callers see the new
            // values too.
            get
            {
                _state.CurrentRect = CurrentRect;
                double displayedWidth = ActualWidth / _image.ViewportWidth;
                double displayedHeight = displayedWidth / ControlAspectRatio;
                _state.DisplayedImageSize = new Size(displayedWidth, displayedHeight);
                _state.ViewportSize = RenderSize;
                _state.VisibleRect = GetVisibleRect(true);
                return _state;
            }
        }
        public Rect CurrentRect
        {
            // Returns the rectangle last navigated to, or the visible part of the image when none
            // is set; zooming and setting CurrentItem to null clear the stored one.
            get
            {
                if(_currentRect != Rect.Empty)
                    return _currentRect;
                return GetVisibleRect(true);
            }
        }

        private Ad _ad;

        private AdItem _currentItem;

        /// <summary>
        /// Counter rather than a flag, so nested restores from the history still suppress saving
        /// until the outermost one ends.
        /// </summary>
        private int _dontSaveInHistory;
        /// <summary>
        /// Negative means not computed yet; Zoom computes it once and keeps it.
        /// </summary>
        private double _maxViewportWidth = -1;
        private readonly DoubleClickProcessor _doubleClickProcessor = new DoubleClickProcessor();
        /// <summary>
        /// Target of the last navigation in image coordinates, or Rect.Empty when the view was
        /// zoomed freely.
        /// </summary>
        private Rect _currentRect = Rect.Empty;
        
        public AdItem CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                // NavigateToRect resets _currentItem to null, so the item is assigned again after
                // the navigation starts; without that, CurrentItem would read null right after
                // being set.
                _currentItem = value;

                _currentRect = value == null ? Rect.Empty : value.BBox;
                if (_currentItem != null)
                {
                    NavigateToRect(_currentItem.BBox);
                    _currentItem = value;
                    // Positions replayed from the history run with the counter raised, so they are
                    // not saved a second time.
                    if (_history != null && _dontSaveInHistory == 0)
                        _history.SavePosition(value);
                }
            }
        }

        /// <summary>
        /// Picks what a click at the pointer would do. The pointer is converted to image
        /// coordinates, items whose boxes contain it are collected and obscured ones dropped. The
        /// first item, in the ad's item order, whose simulated click reports ActiveAction wins at
        /// once. Otherwise every item that is not InactiveAction is a navigation candidate and
        /// IsBetterNavigationTarget ranks them. Returns null when nothing qualifies.
        /// </summary>
        private ClickData? ChooseClickedItem(MouseEventArgs e)
        {
            Point p = _image.ElementToLogicalPoint(e.GetPosition(_image));
            p = ExtendedImage2Image(p);


            IEnumerable<AdItem> items = Find(p);
            AdItem targetItem = null;

            items = RemoveObscured(items);

            Rect currentRect = CurrentRect;
            foreach (AdItem item in items)
            {

                ActionEventResult checkAction = CheckAction(item);



                if (checkAction == ActionEventResult.ActiveAction)
                {
                    return new ClickData{Item = item, Action = ClickAction.PerformAction};
                }
                else 
                if (checkAction != ActionEventResult.InactiveAction)
                {
                    // Overlap of the current view with the candidate; empty when they do not meet.
                    Rect r = currentRect;
                    r.Intersect(item.BBox);
                    // Candidates that already fill the view, judged with a 0.8 ratio against the
                    // current rectangle, are skipped so clicking them does not navigate to where
                    // the view already is.
                    bool isMaxRectInside = Utils.ContainsMoreThan(r, 0.8, currentRect);


                    // Only for items wider or taller than the view: skip them when the overlap
                    // covers more than half of the item's box by the same helper.
                    bool inside = item.BBox.Width > currentRect.Width || item.BBox.Height > currentRect.Height ? Utils.ContainsMoreThan(r, 0.5, item.BBox) : false;



                    if (!isMaxRectInside && !inside)
                    {
                        if (IsBetterNavigationTarget(item, targetItem))
                        {
                            targetItem = item;
                        }
                    }
                }
            }

            if (targetItem != null)
                return new ClickData{Item = targetItem, Action = ClickAction.Navigate};
            return null;
        }

        /// <summary>
        /// Splits the items by their simulated click: ActiveAction items go into activeButtons, and
        /// every item that is not InactiveAction is returned, so active items appear in both lists.
        /// </summary>
        private static List<AdItem> RemoveInactiveButtons(IEnumerable<AdItem> items, out List<AdItem> activeButtons)
        {
            activeButtons = new List<AdItem>();
            var r = new List<AdItem>();
            foreach (AdItem item in items)
            {
                ActionEventResult checkAction = CheckAction(item);
                if (checkAction == ActionEventResult.ActiveAction)
                {
                    activeButtons.Add(item);
                }
                if (checkAction != ActionEventResult.InactiveAction)
                {
                    r.Add(item);
                }
            }
            return r;
        }

        /// <summary>
        /// Keeps an item unless another intersecting item has a positive ZOrder above its own.
        /// Items with negative ZOrder are never dropped. Example: overlapping A (ZOrder 1) and B
        /// (ZOrder 2) yield only B; if B had ZOrder 0, both stay. The inner loop walks the whole
        /// sequence for each item, so the cost grows with the square of the count.
        /// </summary>
        private static IEnumerable<AdItem> RemoveObscured(IEnumerable<AdItem> items)
        {
            var r = new List<AdItem>();
            foreach (AdItem item in items)
            {
                bool isObscured = false;
                if (item.ZOrder >= 0)
                {
                    foreach (AdItem another in items)
                    {
                        if (ReferenceEquals(item, another)) continue;
                        if (!Utils.Intersects(item.BBox, another.BBox)) continue;
                        if (another.ZOrder <= 0) continue;
                        if (item.ZOrder >= another.ZOrder) continue;
                        isObscured = true;
                        break;
                    }
                }
                if (!isObscured)
                {
                    r.Add(item);    
                }
            }
            return r;
        }

        /// <summary>
        /// Fires the click event with Simulate set and returns whatever Result the handlers leave,
        /// which is how clicks are classified before anything is performed.
        /// </summary>
        private static ActionEventResult CheckAction(AdItem item)
        {
            var ae = new ActionEventArgs {Simulate = true};
            item.FireClickedEvent(ae);
            return ae.Result;
        }

        /// <summary>
        /// Ranks two navigation candidates; a null rival always loses. A candidate whose box holds
        /// more than 80% of the visible rectangle, by Utils.ContainsMoreThan, beats one that does
        /// not. When both do, one that is small on screen beats a rival spanning more than 80% of
        /// the view's width or height, and otherwise the larger area wins. When neither does, the
        /// smaller area wins.
        /// </summary>
        private bool IsBetterNavigationTarget(AdItem @this, AdItem that)
        {
            if (that == null)
                return true;
            if (@this == null)
                return false;
            Rect r = GetVisibleRect(true);
            bool currentContainedInThis = Utils.ContainsMoreThan(r, 0.8, @this.BBox);
            bool currentContainedInThat = Utils.ContainsMoreThan(r, 0.8, that.BBox);

            if (currentContainedInThis && !currentContainedInThat)
                return true;
            if (!currentContainedInThis && currentContainedInThat)
                return false;

            if (currentContainedInThis)
            {
                bool thisContainedInScreen = @this.BBox.Width > 0.8*r.Width ||
                                             @this.BBox.Height > 0.8*r.Height;
                bool thatContainedInScreen = that.BBox.Width > 0.8*r.Width ||
                                             that.BBox.Height > 0.8*r.Height;
                if (thatContainedInScreen && !thisContainedInScreen)
                    return true;
                return Utils.Area(@this.BBox) > Utils.Area(that.BBox);
            }
            return Utils.Area(@this.BBox) < Utils.Area(that.BBox);
        }

        /// <summary>
        /// Tells whether a rectangle is what the view shows now, within 1% relative tolerance.
        /// Either width and top match, as when the rectangle fills the view's width, or height and
        /// horizontal center match, as when it fills the height. Example: view width 0.5 and
        /// rectangle width 0.503 give a ratio of 1.006, which counts as the same width.
        /// </summary>
        private bool IsCurrentlyDisplayed(Rect rect)
        {
            if (_currentRect == rect)
                return true;
            Rect r = GetVisibleRect(true);
            bool sameWidth = Math.Abs(rect.Width/r.Width - 1) < 0.01;
            bool sameTop = Math.Abs((rect.Y - r.Y) / r.Height) < 0.01;
            bool sameHeight = Math.Abs(rect.Height / r.Height - 1) < 0.01;
            bool sameCenterX = Math.Abs((rect.X + rect.Width/2 - r.X - r.Width/2)/r.Width) < 0.01;
            return (sameWidth && sameTop) || (sameHeight && sameCenterX);
        }

        /// <summary>
        /// Goes to the item that encloses the current view, or to the whole ad when none does, and
        /// returns that item or null.
        /// </summary>
        public AdItem NavigateUp()
        {
            AdItem parent = GetParentItem();
            if (parent == null)
                NavigateToRect(_ad.BBox);
            else
                NavigateToItem(parent);
            return parent;
        }

        /// <summary>
        /// Scans all ad items in order; an item already filling the view cannot be its own parent.
        /// </summary>
        private AdItem GetParentItem()
        {
            AdItem parent = null;
            foreach (AdItem item in _ad.AdItems)
            {
                if (!IsCurrentlyDisplayed(item.BBox) && IsBetterParent(item, parent))
                    parent = item;
            }
            return parent;
        }

        /// <summary>
        /// A candidate must contain the current rectangle. It replaces a rival that does not
        /// contain it; otherwise it needs a smaller area and must still exceed the view by more
        /// than 20% in both width and height, so a parent is always visibly larger than what is
        /// shown.
        /// </summary>
        private bool IsBetterParent(AdItem @this, AdItem that)
        {
            Rect r = CurrentRect;
            if (@this == null)
                return false;
            if (!Utils.Contains(@this.BBox, r))
                return false;
            if (that == null)
                return true;
            if (!Utils.Contains(that.BBox, r))
                return true;
            bool thisSmaller = Utils.Area(@this.BBox) < Utils.Area(that.BBox);
            bool thisLarger = @this.BBox.Width > 1.2*r.Width && @this.BBox.Height > 1.2*r.Height;
            return thisSmaller && thisLarger;
        }

        /// <summary>
        /// Registers the control under its own type and as IAdStateProvider so other parts can look
        /// it up.
        /// </summary>
        public AdImage()
        {
            Ref.Add(this);
            Ref.Add<IAdStateProvider>(this);
        }
        /// <summary>
        /// Binds the ad and starts a fresh state. When history is already attached, the whole ad is
        /// saved as the first position through a throwaway item built from the ad's bounds.
        /// </summary>
        internal void Init(Ad ad)
        {
            _ad = ad;

            _state = new AdState{Ad = ad};

            if (_history != null)
            {
                var ai = new AdItem
                             {
                                 X = _ad.BBox.Left,
                                 Y = _ad.BBox.Y,
                                 Width = _ad.BBox.Width,
                                 Height = _ad.BBox.Height
                             };
                _history.SavePosition(ai);
            }
        }

        #region Navigation

        /// <summary>
        /// Prefers the aspect ratio carried in the ad's image data; values within 0.001 of zero
        /// count as missing and the image's own ratio is used.
        /// </summary>
        private double ImageAspectRatio
        {
            get
            {
                if (_ad != null && Math.Abs(_ad.MsiData.AspectRatio) > 0.001)
                    return _ad.MsiData.AspectRatio;
                return _image.AspectRatio;
            }
        }
        /// <summary>
        /// Width over height of the rendered image; a zero height gives infinity.
        /// </summary>
        private double ControlAspectRatio
        {
            get { return _image.ActualWidth / _image.ActualHeight; }
        }

        internal enum ZoomOp
        {
            ZoomIn, ZoomOut
        }
        /// <summary>
        /// Zooms by 1.4 in or 1/1.4 out about the pointer, or about the control's center when the
        /// position is not a point.
        /// </summary>
        internal void Zoom(ZoomOp op, Point mousePos)
        {
            if (Utils.IsNotAPoint(mousePos))
            {
                mousePos.X = ActualWidth/2;
                mousePos.Y = ActualHeight/2;
            }
            Point center = _image.ElementToLogicalPoint(mousePos);
            Zoom(op == ZoomOp.ZoomIn ? 1.4 : 1 / 1.4,
                 center);
        }

        /// <summary>
        /// Stops any spring motion, then computes the largest allowed viewport width once: the
        /// control-to-image aspect ratio when the control is relatively wider, else 1, doubled.
        /// Example: control 16:9 (1.78) over a square image gives 3.56. Any zoom that would make
        /// the viewport wider than that is ignored, which bounds zooming out; zooming in is not
        /// bounded here.
        /// </summary>
        private void Zoom(double zoomFactor, Point center)
        {
            StopSpringsAnimation();
            if (_maxViewportWidth < 0)
            {
                _maxViewportWidth = ControlAspectRatio > ImageAspectRatio
                                        ? ControlAspectRatio / ImageAspectRatio
                                        : 1;
                _maxViewportWidth *= 2; //Max zoom out
            }

            // A free zoom leaves any item, so later queries fall back to the visible rectangle.
            _currentRect = Rect.Empty;
            _currentItem = null;

            Point imageOrigin;
            double imageWidth;
            ZoomAboutLogicalPoint(zoomFactor, center, out imageWidth, out imageOrigin);

            if (imageWidth > _maxViewportWidth)
                return;

            // Recovers factor and center from the predicted width and origin, then applies the
            // zoom to the image.
            ZoomAboutLogicalPointInverse(out zoomFactor, out center, imageWidth, imageOrigin);
            _image.ZoomAboutLogicalPoint(zoomFactor, center.X, center.Y);
        }

        /// <summary>
        /// Keeps the logical point center fixed on screen: origin' = center + (origin - center) / f
        /// and width' = width / f. Example: origin 0, width 1, center 0.5, f 2 give origin 0.25 and
        /// width 0.5.
        /// </summary>
        private void ZoomAboutLogicalPoint(double zoomFactor, Point center,
                                           out double imageWidth, out Point imageOrigin)
        {
            imageOrigin = new Point(center.X + (_image.ViewportOrigin.X - center.X) / zoomFactor,
                                    center.Y + (_image.ViewportOrigin.Y - center.Y) / zoomFactor);
            imageWidth = _image.ViewportWidth / zoomFactor;
        }

        /// <summary>
        /// Solves the forward formulas backwards: f = width / width' and center = (f * origin' -
        /// origin) / (f - 1). With f equal to 1 the division is by zero.
        /// </summary>
        private void ZoomAboutLogicalPointInverse(out double zoomFactor, out Point center,
                                                  double imageWidth, Point imageOrigin)
        {
            zoomFactor = _image.ViewportWidth / imageWidth;
            center = new Point((imageOrigin.X * zoomFactor - _image.ViewportOrigin.X) / (zoomFactor - 1),
                               (imageOrigin.Y * zoomFactor - _image.ViewportOrigin.Y) / (zoomFactor - 1));
        }

        /// <summary>
        /// Clamps a proposed viewport origin so the screen edge lies no more than 10% of the screen
        /// size beyond the image's edges, converting pixels to logical units with the shared
        /// pixels-per-unit scale on both axes. A control under 0.1 pixel in either dimension leaves
        /// the origin unchanged.
        /// </summary>
        private Point ValidateViewportOrigin(Point viewportOrigin)
        {
            if (_image.ActualWidth < 0.1 || _image.ActualHeight < 0.1)
                return viewportOrigin;
            var newScreenSize = new Size(_image.ActualWidth * 0.9, _image.ActualHeight * 0.9);
            var newActualSize = new Size();
            newActualSize.Width = newScreenSize.Width / (_image.ActualWidth / _image.ViewportWidth);
            newActualSize.Height = newScreenSize.Height / (_image.ActualWidth / _image.ViewportWidth);
            // Far corner of the image in logical coordinates, used as the upper bound reference.
            Point p2 = Image2ExtendedImage(new Point(1, 1));

            var screen2ImageScale = new Size();
            screen2ImageScale.Width = _image.ActualWidth / _image.ViewportWidth;
            screen2ImageScale.Height = screen2ImageScale.Width;

            var min = new Point((-(_image.ActualWidth - newScreenSize.Width)) / screen2ImageScale.Width,
                                (-(_image.ActualHeight - newScreenSize.Height)) / screen2ImageScale.Height);
            var max = new Point(p2.X - newActualSize.Width,
                                p2.Y - newActualSize.Height);

            Utils.EnsureInRect(ref viewportOrigin, new Rect(min, max));
            return viewportOrigin;
        }

        /// <summary>
        /// Records the target so CurrentRect and IsCurrentlyDisplayed recognize it, then animates
        /// to it in logical coordinates.
        /// </summary>
        private void NavigateToRect(Rect desiredRect)
        {
            StopSpringsAnimation();
            _currentRect = desiredRect;
            _currentItem = null;
            _image.AnimateToRect(Image2ExtendedImage(desiredRect));
        }

        /// <summary>
        /// Gives the item's before-navigate handlers a chance to veto: a Result of ActiveAction
        /// cancels the navigation.
        /// </summary>
        public void NavigateToItem(AdItem item)
        {
            var ae = new ActionEventArgs();
            item.FireBeforeNavigateEvent(ae);
            if(ae.Result != ActionEventResult.ActiveAction)
                CurrentItem = item;
        }

        public void NavigateHome()
        {
            NavigateToRect(_ad.BBox);
        }
        
        /// <summary>
        /// Returns the key frame to show after stepping through a slide show. The first child of
        /// the storyboard must be an ObjectAnimationUsingKeyFrames whose values are AdSlides. With
        /// a known current slide the index steps by delta with wrap-around: 5 frames, index 0 and
        /// delta -1 give (0 - 1 + 5) % 5 = 4; this stays non-negative only while delta is at least
        /// minus the frame count. Without one, the slide touching the view that is the best
        /// navigation target is chosen, then the best parent, then the first frame.
        /// </summary>
        public ObjectKeyFrame ChooseNextSlide(Storyboard show, AdSlide currentSlide, int delta)
        {
            if (show == null || show.Children == null || show.Children.Count <= 0) return null;
            var tl = show.Children[0] as ObjectAnimationUsingKeyFrames;
            if (tl == null)
                return null;

            UpdateCurrentSlide(tl, ref currentSlide);

            if (currentSlide != null && currentSlide.AdItem != null)
            {
                // Adding the frame count before the remainder keeps a negative step from producing
                // a negative index.
                int nextKeyFrameIndex =
                    (currentSlide.Index + delta + tl.KeyFrames.Count)%
                    tl.KeyFrames.Count;
                return tl.KeyFrames[nextKeyFrameIndex];
            }
            else
            {
                AdSlide bestNavigationSlide = null;
                AdSlide bestParentSlide = null;
                Rect currentRect = CurrentRect;
                foreach (ObjectKeyFrame kf in tl.KeyFrames)
                {
                    var slide = kf.Value as AdSlide;
                    Rect bbox = slide.AdItem.BBox;
                    Rect r = currentRect;
                    r.Intersect(bbox);
                    if (!r.IsEmpty)
                    {
                        if (IsBetterNavigationTarget(slide.AdItem, bestNavigationSlide != null ? bestNavigationSlide.AdItem : null))
                            bestNavigationSlide = slide;
                        if (IsBetterParent(slide.AdItem, bestParentSlide != null ? bestParentSlide.AdItem : null))
                            bestParentSlide = slide;
                    }
                }
                AdSlide bestSlide = bestNavigationSlide ?? bestParentSlide;
                if (bestSlide != null)
                    return tl.KeyFrames[bestSlide.Index];
                return tl.KeyFrames[0];
            }
        }

        /// <summary>
        /// Keeps the given slide if the view still shows it; otherwise replaces it with the first
        /// slide shown now, or null if none is.
        /// </summary>
        private void UpdateCurrentSlide(ObjectAnimationUsingKeyFrames timeLine, ref AdSlide currentSlide)
        {
            if (currentSlide != null && IsCurrentlyDisplayed(currentSlide.AdItem.BBox))
            {
                return;
            }
            currentSlide = null;
            foreach (ObjectKeyFrame kf in timeLine.KeyFrames)
            {
                var slide = kf.Value as AdSlide;
                if (IsCurrentlyDisplayed(slide.AdItem.BBox))
                {
                    currentSlide = slide;
                    break;
                }
            }
        }

        /// <summary>
        /// Hit test in image coordinates; results keep the ad's item order, which decides ties in
        /// ChooseClickedItem.
        /// </summary>
        private IList<AdItem> Find(Point p)
        {
            var r = new List<AdItem>();
            foreach (AdItem item in _ad.AdItems)
            {
                if (item.BBox.Contains(p))
                    r.Add(item);
            }
            return r;
        }

        /// <summary>
        /// Image to logical coordinates: X is kept and Y is divided by the aspect ratio. With ratio
        /// 2, image point (0.5, 1) becomes (0.5, 0.5).
        /// </summary>
        public Point Image2ExtendedImage(Point p)
        {
            double ar = ImageAspectRatio;
            return new Point(p.X, p.Y/ar);
        }

        /// <summary>
        /// Logical to image coordinates, the inverse of Image2ExtendedImage.
        /// </summary>
        public Point ExtendedImage2Image(Point p)
        {
            double ar = ImageAspectRatio;
            return new Point(p.X, p.Y*ar);
        }

        public Rect Image2ExtendedImage(Rect r)
        {
            double ar = ImageAspectRatio;
            return new Rect(r.X, r.Y/ar, r.Width, r.Height/ar);
        }

        public Rect ExtendedImage2Image(Rect r)
        {
            double ar = ImageAspectRatio;
            return new Rect(r.X, r.Y*ar, r.Width, r.Height*ar);
        }

        /// <summary>
        /// Maps the control's corners to image coordinates; with cropping they are clamped to the
        /// 0..1 square. Returns Rect.Empty when the view does not overlap the image.
        /// </summary>
        private Rect GetVisibleRect(bool cropToImage)
        {
            Point p1 = _image.ElementToLogicalPoint(new Point(0, 0));
            Point p2 = _image.ElementToLogicalPoint(new Point(_image.ActualWidth, _image.ActualHeight));

            p1 = ExtendedImage2Image(p1);
            p2 = ExtendedImage2Image(p2);

            if (cropToImage)
            {
                p1.X = Math.Max(p1.X, 0);
                p1.Y = Math.Max(p1.Y, 0);

                p2.X = Math.Min(p2.X, 1);
                p2.Y = Math.Min(p2.Y, 1);
            }

            if (p1.X >= p2.X || p1.Y >= p2.Y)
                return Rect.Empty;

            return new Rect(p1, p2);
        }


        /// <summary>
        /// Highlights the item a click would choose, whichever action it would take, and clears the
        /// highlight when nothing would be chosen.
        /// </summary>
        private void UpdateHighlighting(MouseEventArgs e)
        {
            ClickData? data = ChooseClickedItem(e);
            if (data != null)
            {
                switch (data.Value.Action)
                {
                    case ClickAction.Navigate:
                        HighlightItem(data.Value.Item, e);
                        break;
                    case ClickAction.PerformAction:
                        HighlightItem(data.Value.Item, e);
                        break;
                    default:
                        HighlightOff(true);
                        break;
                }
            }
            else
            {
                HighlightOff(true);
            }
        }
        /// <summary>
        /// Item under the highlight, kept so the highlight can be moved when the viewport changes.
        /// </summary>
        private AdItem _highlightedItem;
        /// <summary>
        /// Does nothing while an animation runs or the image is being dragged. Converts the item's
        /// box to control pixels and places the highlight there only when the result is finite. A
        /// null event, as from viewport updates, moves the highlight without touching the action
        /// cursor.
        /// </summary>
        private void HighlightItem(AdItem item, MouseEventArgs e)
        {
            if (MultiScaleImageExtensions.IsAnimationInProgress) return;
            if (_imageDragging) return;
            MyToolTipService.OnOwnerMouseEnter(item, _lastMouseEventArgs);

            _highlightedItem = item;
            Rect bbox = Image2ExtendedImage(item.BBox);

            var rect = new Rect(_image.LogicalToElementPoint(Utils.TopLeft(bbox)),
                                _image.LogicalToElementPoint(Utils.BottomRight(bbox)));

            if (Utils.IsFinite(rect))
            {
                _highlighting.Width = rect.Width;
                _highlighting.Height = rect.Height;
                Canvas.SetLeft(_highlighting, rect.Left);
                Canvas.SetTop(_highlighting, rect.Top);
                _highlighting.Visibility = Visibility.Visible;
                if (e != null)
                {
                    ShowActionCursor(e);
                }
            }
        }
        /// <summary>
        /// Passing false keeps the action cursor visible, as when an animation starts under the
        /// pointer.
        /// </summary>
        private void HighlightOff(bool hideActionCursor)
        {
            MyToolTipService.OnOwnerMouseEnter(null, _lastMouseEventArgs);
            _highlightedItem = null;
            _highlighting.Visibility = Visibility.Collapsed;
            if (hideActionCursor)
            {
                HideActionCursor();
            }
        }

        /// <summary>
        /// Creates the history over the two buttons. Going to a stored item raises the counter
        /// around the CurrentItem assignment so the restored position is not saved again.
        /// </summary>
        public void SetBackForthButtons(IconButton back, IconButton forth)
        {
            _history = new NavigationHistory(back, forth);
            _history.GotoItem += delegate(object sender, RoutedEventArgs e)
                                     {
                                         var adItemEventArgs = e as AdItemEventArgs;
                                         _dontSaveInHistory++;
                                         CurrentItem = adItemEventArgs.Item;
                                         _dontSaveInHistory--;
                                     };
        }

        /// <summary>
        /// Draws the custom cursor with its hot spot at the pointer and hides the system cursor;
        /// outside the control's bounds it hides the custom cursor instead. Without that template
        /// part, nothing happens.
        /// </summary>
        private void ShowActionCursor(MouseEventArgs e)
        {
            if (_actionCursor != null)
            {
                Point p = e.GetPosition(this);
                var r = new Rect(0, 0, ActualWidth, ActualHeight);
                if (r.Contains(p))
                {

                    Canvas.SetLeft(_actionCursor, p.X - _actionCursor.HotSpotX);
                    Canvas.SetTop(_actionCursor, p.Y - _actionCursor.HotSpotY);
                    _actionCursor.Visibility = Visibility.Visible;

                    if (_image != null)
                    {
                        _image.Cursor = Cursors.None;
                    }
                }
                else
                {
                    HideActionCursor();
                }
            }
        }
        /// <summary>
        /// Restores the arrow cursor on the image when the custom cursor is hidden.
        /// </summary>
        private void HideActionCursor()
        {
            if (_actionCursor != null)
            {
                _actionCursor.Visibility = Visibility.Collapsed;

                if (_image != null)
                {
                    _image.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Pointer position at the press, the reference for drag distance.
        /// </summary>
        private Point _lastMouseDownPos;
        /// <summary>
        /// Viewport origin when the drag started; each move offsets from it, not from the previous
        /// move.
        /// </summary>
        private Point _lastMouseViewPort;

        /// <summary>
        /// Captures the mouse so moves and the release still arrive when the pointer leaves the
        /// image during a drag.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lastMouseEventArgs = e;
            ReportUserAction(UserAction.MouseButton);
            ImageMouseDown = true;
            _imageDragging = false;

            _lastMouseDownPos = e.GetPosition(_image);
            _image.CaptureMouse();
        }

        /// <summary>
        /// A release counts as a click only if no drag started and the double-click detector did
        /// not consume it. A release without a matching press just clears the highlight. Both flags
        /// are reset at the end in every case.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _lastMouseEventArgs = e;
            if (ImageMouseDown)
            {
                if (!_imageDragging && !_doubleClickProcessor.CheckDoubleClick(e))
                {
                    ProcessMouseClick(e);
                }

                _image.ReleaseMouseCapture();
                UpdateHighlighting(e);
            }
            else
            {
                HighlightOff(true);
            }
            ImageMouseDown = false;
            _imageDragging = false;
        }

        /// <summary>
        /// Losing capture ends any press or drag so a later move is not taken as a drag.
        /// </summary>
        private void Image_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _lastMouseEventArgs = e;
            UpdateHighlighting(e);
            ImageMouseDown = false;
            _imageDragging = false;
        }

        /// <summary>
        /// Performs what ChooseClickedItem picked: navigation goes through the veto in
        /// NavigateToItem, and an action fires the item's real click.
        /// </summary>
        private void ProcessMouseClick(MouseEventArgs e)
        {
            ClickData? data = ChooseClickedItem(e);
            if (data != null)
            {
                switch (data.Value.Action)
                {
                    case ClickAction.Navigate:
                        NavigateToItem(data.Value.Item);
                        break;
                    case ClickAction.PerformAction:
                        PerformActionOnItem(data.Value.Item);
                        break;
                    default:
                        break;
                }
            }
        }

        private static void PerformActionOnItem(AdItem item)
        {
            item.FireClickedEvent(new ActionEventArgs());
        }

        /// <summary>
        /// Returns where the whole image lies, in units of the viewport width relative to the
        /// viewport. Example: ViewportWidth 0.5 and origin (0.25, 0) give left -0.5, top 0, width 2
        /// and height 2 divided by the aspect ratio.
        /// </summary>
        public Rect GetImageRect()
        {
            Point op = _image.ViewportOrigin;
            return new Rect(-op.X / _image.ViewportWidth, -_image.ViewportOrigin.Y / _image.ViewportWidth,
                            1.0 / _image.ViewportWidth, 1.0 / _image.ViewportWidth / _image.AspectRatio);
        }

        /// <summary>
        /// Same computation for the sub-image at index i.
        /// </summary>
        public Rect GetImageRect(int i)
        {
            Point op = _image.SubImages[i].ViewportOrigin;
            return new Rect(-op.X / _image.SubImages[i].ViewportWidth, -_image.SubImages[i].ViewportOrigin.Y / _image.SubImages[i].ViewportWidth,
                            1.0 / _image.SubImages[i].ViewportWidth, 1.0 / _image.SubImages[i].ViewportWidth / _image.SubImages[i].AspectRatio);
        }

        /// <summary>
        /// While the button is held, moves within 3 pixels of the press are ignored; past that a
        /// drag starts, springs stop and the highlight is hidden. The pixel offset is then
        /// converted to logical units and subtracted from the starting origin. Example: ActualWidth
        /// 800 and ViewportWidth 0.5 give 1600 pixels per unit, so dragging 160 pixels right moves
        /// the origin 0.1 left. Without the button held, the move only updates the highlight.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            _lastMouseEventArgs = e;
            if (ImageMouseDown)
            {
                Point p = e.GetPosition(_image);
                var dp = new Point(p.X - _lastMouseDownPos.X, p.Y - _lastMouseDownPos.Y);
                if (!_imageDragging)
                {
                    if (Utils.Sqr(dp.X) + Utils.Sqr(dp.Y) <= Utils.Sqr(3))
                    {
                        return;
                    }
                    _imageDragging = true;
                    _lastMouseViewPort = _image.ViewportOrigin;
                    StopSpringsAnimation();
                    HighlightOff(true);
                }
                double pixelWidth = _image.ActualWidth/_image.ViewportWidth;
                var vp = new Point(dp.X/pixelWidth, dp.Y/pixelWidth);

                var newViewPort = new Point(_lastMouseViewPort.X - vp.X, _lastMouseViewPort.Y - vp.Y);
                _image.ViewportOrigin = newViewPort;
            }
            else
            {
                UpdateHighlighting(e);
            }
        }

        /// <summary>
        /// Writes back the current width and origin with springs off so the image stops where it is
        /// instead of finishing a motion, then turns springs on again for later moves.
        /// </summary>
        private void StopSpringsAnimation()
        {
            double vw = _image.ViewportWidth;
            Point vo = _image.ViewportOrigin;
            _image.UseSprings = false;
            _image.ViewportOrigin = vo;
            _image.ViewportWidth = vw;
            _image.UseSprings = true;
            _image.StopAnimation();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            _lastMouseEventArgs = e;
        }
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            _lastMouseEventArgs = null;
            HighlightOff(true);
        }

        /// <summary>
        /// Only the sign of the wheel delta is used: each event is one 1.4 zoom step, and a zero
        /// delta is left unhandled.
        /// </summary>
        private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ReportUserAction(UserAction.MouseWheel);
            if (e.Delta != 0)
            {
                Point pos = e.GetPosition(_image);
                Zoom((e.Delta > 0) ? ZoomOp.ZoomIn : ZoomOp.ZoomOut, pos);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs when the viewport changes, when motion finishes and when an extension animation
        /// completes. The tooltip is cleared, an existing highlight is moved to the item's new
        /// screen position, and when the view is at rest and the pointer is over the image the
        /// highlight is recomputed for what now lies under it.
        /// </summary>
        private void OnViewportChanged(object sender, RoutedEventArgs e)
        {
            MyToolTipService.OnOwnerMouseEnter(null, _lastMouseEventArgs);
            if (_highlightedItem != null)
            {
                HighlightItem(_highlightedItem, null);
            }
            if (!MultiScaleImageExtensions.IsAnimationInProgress && _lastMouseEventArgs != null && !_imageDragging)
                UpdateHighlighting(_lastMouseEventArgs);

        }

        /// <summary>
        /// Zooms by 1.01 about a point half a viewport width from the origin in both axes whenever
        /// the image is resized.
        /// </summary>
        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _image.ZoomAboutLogicalPoint(1.01, _image.ViewportOrigin.X + _image.ViewportWidth / 2,
                                         _image.ViewportOrigin.Y + _image.ViewportWidth / 2);
        }

        /// <summary>
        /// Raises OnUserAction only when there are subscribers.
        /// </summary>
        private void ReportUserAction(UserAction action)
        {
            if (OnUserAction != null)
                OnUserAction(this, new UserActionEventArgs {Action = action});
        }

        private enum ClickAction
        {
            Navigate,
            PerformAction
        }

        /// <summary>
        /// A struct, so ClickData? can also say that no item was chosen.
        /// </summary>
        private struct ClickData
        {
            public AdItem Item;
            public ClickAction Action;
        }

        #endregion Navigation

        /// <summary>
        /// Looks up the template parts; the highlight and the custom cursor may be missing, but
        /// without the "MSI" image nothing is wired. The tile source comes from the ad, so Init
        /// must already have run. The animation start and completion events are subscribed through
        /// the extension type rather than this image, and a new subscription is added each time the
        /// template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _highlighting = GetTemplateChild("Highlighting") as Rectangle;
            _actionCursor = GetTemplateChild("ActionCursor") as Platform.Cursor;
            if (_actionCursor != null)
            {
                _actionCursor.Visibility = Visibility.Collapsed;
            }

            _image = GetTemplateChild("MSI") as MultiScaleImage;

            if (_image == null)
                return;

            _image.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            _image.MouseLeftButtonUp += Image_MouseLeftButtonUp;
            _image.MouseMove += Image_MouseMove;
            _image.MouseEnter += Image_MouseEnter;
            _image.MouseLeave += Image_MouseLeave;
            _image.LostMouseCapture += Image_LostMouseCapture;
            _image.MouseWheel += Image_MouseWheel;
            _image.ViewportChanged += OnViewportChanged;
            // Motion finishing rechecks the highlight too, once the view is at rest.
            _image.MotionFinished += OnViewportChanged;
            _image.SizeChanged += Image_SizeChanged;

            _image.Source = DeploymentFactory.Manager.GetTileSource(_ad.MsiData);
            MyToolTipService.Initialize(this);

            MultiScaleImageExtensions.BeforeStart += delegate
                                                         {
                                                             HighlightOff(false);
                                                         };
            MultiScaleImageExtensions.Completed += OnViewportChanged;
        }
    }
}

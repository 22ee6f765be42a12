/*
 * A templated control that shows an Ad. OnApplyTemplate finds the named template parts, wires the
 * buttons, menu and mouse events, then initializes the AdImage and the ad's configuration, so
 * Init(ad) must be called first. A storyboard set as CurrentSlideshow animates CurrentSlide, and
 * each new slide's item is shown by the image. The VCR play button starts and stops that
 * storyboard. Manual navigation, zoom, opening the menu or a user action on the image all stop the
 * slideshow. The overlay fades in when the pointer leaves the root and out when it enters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WelteRio.Player.Model;
using WelteRio.Player.Platform;
using WelteRio.Player.Platform.Menu;

namespace WelteRio.Player.View
{
    public sealed class AdViewer : Control
    {
        // Using a DependencyProperty as the backing store for CurrentSlide.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentSlideProperty =
            DependencyProperty.Register(
                "CurrentSlide",
                typeof(AdSlide),
                typeof(AdViewer),
                new PropertyMetadata(OnCurrentSlidePropertyChanged));

        /// <summary>
        /// This is the template part that displays items; navigation, zoom and slide changes all go
        /// through it.
        /// </summary>
        private AdImage _image;
        private Ad _ad;
        /// <summary>
        /// A play/pause controller built from the template's play button; its Started and Stopped
        /// events start and stop the slideshow.
        /// </summary>
        private VCR _vcr;
        private Panel _rootElement;
        private Button _btnUp;
        private SubmenuBtn _btnMenu;
        private FrameworkElement _overlay;
        private Storyboard _showOverlay, _hideOverlay;

        public AdViewer()
        {
            // Registers this viewer in Ref under the key "AdViewer", so Ref.Resolve<AdViewer>()
            // finds it.
            Ref.Add(this);
            LayoutUpdated += AdViewer_LayoutUpdated;
        }

        void AdViewer_LayoutUpdated(object sender, EventArgs e)
        {
            // InitComplete fires once, on the first layout pass; the handler then unsubscribes
            // itself.
            if (InitComplete != null)
            {
                InitComplete(this, null);
            }
            LayoutUpdated -= AdViewer_LayoutUpdated;
        }

        // fired when all template elements are inserted into visual tree
        // we can safely set up links there
        public override void OnApplyTemplate()
        {
            _rootElement = GetTemplateChild("Root") as Panel;
            // Registered under its static type name, "Panel".
            Ref.Add(_rootElement);

            // Back-forth buttons
            var btnBack = GetTemplateChild("ButtonBack") as IconButton;
            var btnForth = GetTemplateChild("ButtonForth") as IconButton;
            // Unlike the other parts, Image is used without a null check, so the template must
            // supply an AdImage named Image.
            _image = GetTemplateChild("Image") as AdImage;
            _image.OnUserAction += Image_OnUserAction;
            _image.SetBackForthButtons(btnBack, btnForth);

            if (btnBack != null)
            {
                btnBack.Click += (d, e) => StopSlideShow();
            }
            if (btnForth != null)
            {
                btnForth.Click += (d, e) => StopSlideShow();
            }

            // Play-Pause buttons
            var btnPlay = GetTemplateChild("ButtonPlay") as Button;
            var parts = new List<UIElement>();
            // Collects the optional parts ButtonPlayPart0 to ButtonPlayPart9 in index order,
            // skipping any that are missing.
            for (int i = 0; i < 10; i++)
            {
                var v = GetTemplateChild(string.Format("ButtonPlayPart{0}", i)) as UIElement;
                if (v != null)
                {
                    parts.Add(v);
                }
            }

            _vcr = new VCR(null, btnPlay, null, parts);
            _vcr.Started += StartSlideShow;
            _vcr.Stopped += StopSlideShow;

            // Navigation buttons
            _btnUp = GetTemplateChild("ButtonUp") as Button;
            if (_btnUp != null)
            {
                _btnUp.Click += ButtonUp_Click;
            }

            _btnMenu = GetTemplateChild("MainMenuButton") as SubmenuBtn;
            if (_btnMenu != null)
            {
                _btnMenu.IsRoot = true;
                _btnMenu.ItemClicked += OnMenuItemSelected;
                _btnMenu.MenuOpened += OnMenuOpen;
            }

            // Buttons in top right corner
            var btnExpand = GetTemplateChild("ButtonExpand") as Button;
            if (btnExpand != null)
            {
                btnExpand.Click += BtnExpand_Click;
            }

            var btnHome = GetTemplateChild("ButtonHome") as Button;
            if (btnHome != null)
            {
                btnHome.Click += BtnHome_Click;
            }

            var btnZoomIn = GetTemplateChild("ButtonZoomIn") as Button;
            if (btnZoomIn != null)
            {
                btnZoomIn.Click += (d, e) =>
                {
                    StopSlideShow();
                    _image.Zoom(AdImage.ZoomOp.ZoomIn, Utils.NotAPoint);
                };
            }

            var btnZoomOut = GetTemplateChild("ButtonZoomOut") as Button;
            if (btnZoomOut != null)
            {
                btnZoomOut.Click += (d, e) =>
                {
                    StopSlideShow();
                    _image.Zoom(AdImage.ZoomOp.ZoomOut, Utils.NotAPoint);
                };
            }

            // Show, Hide overlay
            _overlay = GetTemplateChild("Overlay") as FrameworkElement;
            // Overlay fading is wired only when the template has an Overlay part.
            if (_overlay != null)
            {
                if (_rootElement != null)
                {
                    _rootElement.MouseEnter += Root_MouseEnter;
                    _rootElement.MouseLeave += Root_MouseLeave;
                    _rootElement.LostMouseCapture += Root_LostMouseCapture;
                }

                var imgOverlay = _overlay.FindName("OverlayImage") as Image;
                if (imgOverlay != null)
                {
                    var src = new BitmapImage();
                    src.UriSource = DeploymentFactory.Manager.GetDataFileUri("Overlay.png");
                    imgOverlay.ImageFailed += (d, e) => { };
                    
                    imgOverlay.Source = src;
                }

                _showOverlay = _overlay.Resources["ShowOverlay"] as Storyboard;
                _hideOverlay = _overlay.Resources["HideOverlay"] as Storyboard;
            }
            // This must come after Init(ad): both this call and the configuration init below use
            // _ad.
            _image.Init(_ad);
            _image.ApplyTemplate();

            // Decides whether the overlay starts out shown.
            CheckShowOverlay();
            _ad.Configuration.Init();
        }

        public event RoutedEventHandler InitComplete;

        public event RoutedEventHandler SlideshowStopped;

        public Storyboard CurrentSlideshow
        {
            get
            {
                return _currentSlideshow;
            }
            set
            {
                // Assigning the same storyboard again does nothing, so Completed is never hooked
                // twice.
                if (_currentSlideshow == value)
                {
                    return;
                }
                 
                if (_currentSlideshow != null)
                {
                    _currentSlideshow.Completed -= Slideshow_Completed;
                }

                // Clearing the slide does not touch the image: SetCurrentSlide ignores null, so
                // the current item stays shown.
                CurrentSlide = null;
                _currentSlideshow = value;

                if (_currentSlideshow != null)
                {
                    _currentSlideshow.Completed += Slideshow_Completed;
                }

                // The VCR is hidden when there is no storyboard or it has no children, for example
                // an empty Children collection.
                var isEmpty = _currentSlideshow == null || _currentSlideshow.Children == null || _currentSlideshow.Children.Count == 0;
                _vcr.Visibility = isEmpty ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void Slideshow_Completed(object sender, System.EventArgs e)
        {
            // A storyboard that runs to its end is treated like a user stop.
            StopSlideShow();
        }

        private Storyboard _currentSlideshow;

        public AdSlide CurrentSlide
        {
            get
            {
                return (AdSlide)GetValue(CurrentSlideProperty);
            }
            set
            {
                var oldValue = (AdSlide)GetValue(CurrentSlideProperty);
                SetValue(CurrentSlideProperty, value);
                // A dependency property raises no change callback when the value is unchanged, so
                // assigning the same slide again reapplies it here.
                if (value == oldValue)
                {
                    SetCurrentSlide(value);
                }
            }
        }

        /// <summary>
        /// Every change of CurrentSlide, whatever its source, goes to SetCurrentSlide.
        /// </summary>
        private static void OnCurrentSlidePropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            ((AdViewer)owner).SetCurrentSlide(e.NewValue as AdSlide);
        }

        private void SetCurrentSlide(AdSlide slide)
        {
            // Slide changes are skipped while StopSlideShow restores the slide, and for null.
            if (_bIgnoreSlideChange || slide == null)
            {
                return;
            }

            // A slide arriving from a running storyboard puts the VCR into the playing state if it
            // is not already there.
            if (IsInSlideShow() && !_vcr.IsPlaying)
            {
                _vcr.Play();
            }
            _image.CurrentItem = slide.AdItem;
        }

        public void Init(Ad ad)
        {
            // This must be called before the template is applied.
            _ad = ad;
        }

        private bool IsInSlideShow()
        {
            // Any clock state other than Stopped, such as Active or Filling, counts as a slideshow
            // in progress.
            return _currentSlideshow != null && (_currentSlideshow.GetCurrentState() != ClockState.Stopped);
        }

        private void StartSlideShow()
        {
            // Restarts the storyboard at the slide after the current one. The seek time is that
            // slide's KeyTime plus the first child's BeginTime; for example, 4 s plus 1 s gives 5
            // s. Children[0] requires a non-empty storyboard, which is also when the VCR is
            // visible.
            _currentSlideshow.Stop();
            var slide = _image.ChooseNextSlide(_currentSlideshow, CurrentSlide, 1);
            var time = slide.KeyTime.TimeSpan;
            {
                Nullable<TimeSpan> beginTime = _currentSlideshow.Children[0].BeginTime;
                if (beginTime != null)
                {
                    time += beginTime.Value;
                }

                _currentSlideshow.Begin();
                _currentSlideshow.Seek(time);
            }
        }

        private bool _bIgnoreSlideChange;

        private void StopSlideShow()
        {
            if (IsInSlideShow())
            {
                // Stopping the storyboard drops its animated value of CurrentSlide. So the slide
                // is captured first and written back while the flag blocks SetCurrentSlide, and
                // the view stays on the slide shown at the stop.
                _bIgnoreSlideChange = true;
                var slide = CurrentSlide;
                _currentSlideshow.Stop();
                CurrentSlide = slide;
                _bIgnoreSlideChange = false;
                // The storyboard is already stopped here, so if the VCR's Stopped event calls back
                // into this method, IsInSlideShow is false and nothing repeats.
                _vcr.Stop();
                if (SlideshowStopped != null)
                {
                    SlideshowStopped(this, null);
                }
            }
        }

        private void CheckShowOverlay()
        {
            // The overlay appears only when no menu is open, no slideshow is running and no mouse
            // button is held on the image. It fades in through the storyboard if one exists,
            // otherwise it becomes opaque at once.
            if (!MenuVisibilityManager.ThereIsAnOpenMenu() && !IsInSlideShow() && !_image.ImageMouseDown)
            {
                if (_showOverlay != null)
                {
                    _showOverlay.Begin();
                }
                else
                {
                    if (_overlay != null)
                    {
                        _overlay.Opacity = 1;
                    }
                }
            }
        }

        private void CheckHideOverlay()
        {
            // Hiding has no preconditions.
            if (_hideOverlay != null)
            {
                _hideOverlay.Begin();
            }
            else
            {
                if (_overlay != null)
                {
                    _overlay.Opacity = 0;
                }
            }
        }

        void OnMenuItemSelected(object item, System.EventArgs args)
        {
            // A menu item's Tag is a Ref key of an AdItem. Empty tags, unknown keys and objects
            // that are not AdItems are ignored. An item that is not a FrameworkElement makes the
            // cast throw.
            var tag = ((FrameworkElement)item).Tag as string;
            if (!string.IsNullOrEmpty(tag))
            {
                AdItem adItem = Ref.Resolve<AdItem>(tag);
                if (adItem != null)
                {
                    _image.CurrentItem = adItem;
                }
            }
        }

        void OnMenuOpen(object sender, System.EventArgs args)
        {
            StopSlideShow();
        }

        void Image_OnUserAction(object sender, UserActionEventArgs args)
        {
            StopSlideShow();
        }

        #region Navigation buttons' handlers

        void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            StopSlideShow();
            _image.NavigateUp();
        }

        private void BtnHome_Click(object sender, RoutedEventArgs e)
        {
            StopSlideShow();
            _image.NavigateHome();
        }

        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Toggles full screen and, unlike the other buttons, leaves a running slideshow alone.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }
        #endregion

        void Root_MouseEnter(object sender, MouseEventArgs e)
        {
            CheckHideOverlay();
        }

        void Root_MouseLeave(object sender, MouseEventArgs e)
        {
            CheckShowOverlay();
        }

        void Root_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // When capture is released, the overlay is shown only if the pointer is outside the
            // root's rendered area, from (0,0) to RenderSize; inside that area it stays hidden, as
            // after MouseEnter.
            Rect area = new Rect(new Point(0, 0), _rootElement.RenderSize);
            if (!area.Contains(e.GetPosition(_rootElement)))
            {
                CheckShowOverlay();
            }
        }
    }
}

/*
 * Drives a play/stop toggle button and the controls tied to it. The playing state is not stored
 * but read from the StopIcon opacity, which Play sets to 1 and Stop sets to 0, together with the
 * other three icons inside the button. A click flips the state and raises Started or Stopped.
 * Visibility shows or hides the button and its associated controls together, and everything starts
 * collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace WelteRio.Player.View
{
    sealed class VCR
    {
        internal delegate void VcrEvent();

        internal event VcrEvent Started;
        internal event VcrEvent Stopped;

        readonly Button _btnPlay;
        readonly UIElement _stopIcon;
        readonly UIElement _playIcon;
        readonly UIElement _clickedStopIcon;
        readonly UIElement _clickedPlayIcon;
        readonly IEnumerable<UIElement> _associatedControls;

        internal bool IsPlaying
        {
            get
            {
                // Any opacity other than exactly 1 counts as stopped, and with no stop icon found
                // the state reads as playing.
                return ((_stopIcon == null) || (_stopIcon.Opacity == 1));
            }
        }

        public Visibility Visibility
        {
            get
            {
                // Reported as collapsed when there is no play button, whatever the associated
                // controls show.
                if (_btnPlay == null)
                    return Visibility.Collapsed;
                return _btnPlay.Visibility;
            }
            set
            {
                if (_btnPlay != null)
                    _btnPlay.Visibility = value;
                if (_associatedControls != null)
                {
                    foreach (var c in _associatedControls)
                        c.Visibility = value;
                }
            }
        }

        internal VCR(Button prev, Button play, Button next, IEnumerable<UIElement> associatedControls)
        {
            _btnPlay = play;
            if (_btnPlay != null)
                _btnPlay.Click += ButtonPlay_Click;

            _associatedControls = associatedControls;

            // Find play and stop icons....
            if (_btnPlay != null)
            {
                _playIcon = _btnPlay.FindName("PlayIcon") as UIElement;
                _clickedPlayIcon = _btnPlay.FindName("ClickedPlayIcon") as UIElement;
                _stopIcon = _btnPlay.FindName("StopIcon") as UIElement;
                _clickedStopIcon = _btnPlay.FindName("ClickedStopIcon") as UIElement;
            }

            Visibility = Visibility.Collapsed;
        }

        internal void Play()
        {
            if (_btnPlay == null)
                return;
            // Expects all four icons to exist whenever the button exists: while playing the stop
            // icons are shown and the play icons are hidden.
            _stopIcon.Opacity = 1;
            _clickedStopIcon.Opacity = 1;
            _playIcon.Opacity = 0;
            _clickedPlayIcon.Opacity = 0;
        }

        internal void Stop()
        {
            if (_btnPlay == null)
                return;
            _playIcon.Opacity = 1;
            _clickedPlayIcon.Opacity = 1;
            _stopIcon.Opacity = 0;
            _clickedStopIcon.Opacity = 0;
        }

        void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            // After Stop the stop icon has opacity 0, so the next click calls Play and raises
            // Started.
            if (IsPlaying)
            {
                Stop();
                if (Stopped != null)
                    Stopped();
            }
            else
            {
                Play();
                if (Started != null)
                    Started();
            }
        }
    }
}

/*
 * Mutable holder for the ad being shown and its view geometry: current and visible rectangles,
 * viewport size and displayed image size.
 */
namespace WelteRio.Player.Model
{
    using System.Windows;

    public sealed class AdState
    {
        public Ad Ad
        {
            get;
            set;
        }

        public Rect CurrentRect
        {
            get;
            set;
        }

        public Rect VisibleRect
        {
            get;
            set;
            
        }

        public Size ViewportSize
        {
            get;
            set;
        }

        public Size DisplayedImageSize
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Implemented by types that expose their current AdState.
    /// </summary>
    internal interface IAdStateProvider
    {
        AdState AdState 
        {
            get;
        }
    }
}

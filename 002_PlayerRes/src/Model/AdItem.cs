/*
 * Describes one clickable item of an ad: its title, file path, stacking order, position and size.
 * It also has two events that other code raises through the Fire methods, and AdItemEventArgs
 * carries an item along with routed event data.
 */
using System.Windows;
using WelteRio.Player.Model.Configuration;

namespace WelteRio.Player.Model
{
    sealed class AdItemEventArgs : RoutedEventArgs
    {
        public AdItem Item;
	}

    public sealed class AdItem : ConfigObject
    {
        #region Properties
        public string Title { get; set; }

        public string FilePath { get; set; }

        public int ZOrder { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        [Platform.DesignerSerializationVisibilityAttribute(Platform.DesignerSerializationVisibility.Hidden)]
        public Rect BBox
        {
            // Built anew on each read from the four coordinate properties, so X 10, Y 20, Width
            // 100 and Height 50 give a rect from (10,20) to (110,70); it is hidden from designer
            // serialization.
            get { return new Rect(X, Y, Width, Height); }
        }
        #endregion

        #region Events
        public event RoutedEventHandler Clicked;
        public event RoutedEventHandler BeforeNavigate;
        #endregion


        public AdItem()
        {
            Title = string.Empty;
            FilePath = string.Empty;
            ZOrder = 0;
        }

        /// <summary>
        /// Called every time the user clicks on this AdItem
        /// </summary>
        public void FireClickedEvent(RoutedEventArgs args)
        {
            if (Clicked != null)
                Clicked(this, args);
        }

        public void FireBeforeNavigateEvent(RoutedEventArgs args)
        {
            if (BeforeNavigate != null)
                BeforeNavigate(this, args);
        }

    }
}

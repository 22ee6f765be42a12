/*
 * Root object of an ad loaded from XAML: its child elements fill Configuration, and it also
 * carries MsiData, AdItems and a viewer reference. FromXaml checks that the text carries the
 * expected format header and parses it with XamlReader. It then overwrites the URLs of named
 * reporting actions from the init parameters, and finally runs the configuration's deferred
 * initialization followed by slideshow setup.
 */
namespace WelteRio.Player.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;
    using WelteRio.Player.Model.Configuration;
    using WelteRio.Player.Platform;
    using WelteRio.Player.View;

    [ContentProperty("Configuration")]
    public sealed class Ad
    {
        private static readonly Version XAML_FORMAT_VERSION = new Version(1, 0, 0, 1);

        public static string VersionHeader
        {
            get
            {
                return string.Format("XAML Format v{0}", XAML_FORMAT_VERSION);
            }
        }

        public MsiData MsiData
        {
            get;
            set;
        }

        public AdItems AdItems
        {
            get;
            private set;
        }

        public AdViewer Viewer
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed at the rectangle from (0, 0) with width and height 1, whatever the ad contains.
        /// </summary>
        public Rect BBox
        {
            get
            {
                return new Rect(0, 0, 1, 1);
            }
        }

        public ConfigObjects Configuration
        {
            get;
            private set;
        }

        public Ad()
        {
            this.MsiData = new MsiData();
            this.AdItems = new AdItems();
            this.Configuration = new ConfigObjects();
        }

        public static Ad FromXaml(string xaml, IDictionary<string, string> initParams)
        {
            if (!xaml.Contains(Ad.VersionHeader))
            {
                throw new InvalidOperationException(
                    "Incorrect XAML version. Expected: " + Ad.XAML_FORMAT_VERSION);
            }

            // Null when the parsed root is not an Ad; then no init parameters or initialization
            // are applied and null is returned.
            Ad ad = XamlReader.Load(xaml) as Ad;
            if (ad != null)
            {
                if (initParams != null)
                {
                    foreach (KeyValuePair<string, string> item in initParams)
                    {
                        // Each key is looked up by name; keys that resolve to no
                        // URLReportingAction are ignored.
                        URLReportingAction urlAction = Ref.Resolve<URLReportingAction>(item.Key);
                        if (urlAction != null)
                        {
                            urlAction.URL = item.Value;
                        }
                    }
                }
                ad.Configuration.Init();
                ad.Configuration.InitSlideshows();
            }

            return ad;
        }
    }
}

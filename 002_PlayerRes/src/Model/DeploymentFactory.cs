/*
 * Reads the player's init parameters to choose a deployment scheme and build the matching
 * deployment manager, exposed through the static Manager property. Init must run before Manager is
 * read; until then Manager returns null. The ad name parameter is kept in AdFolder for later
 * readers.
 */
using System;
using System.Collections.Generic;
using WelteRio.Player.Model.Configuration;
using WelteRio.Player.Platform;
using System.Windows.Controls;
using System.Windows;

namespace WelteRio.Player.Model
{
    public sealed class DeploymentFactory
    {
        public enum DeploymentScheme
        {
            Normal,
            Atlas
        }

        public const string SCENE_XML_FILENAME = "scene.xml";
        public const string SCENE_ZIP_FILENAME = "scene.zip";
        public const string INIT_PARAM_AD_NAME = "adFile";
        private const string INIT_PARAM_DEPLOYMENT = "deployment";
        private const string INIT_PARAM_DZC_FILENAME = "deepZoomFile";

        /// <summary>
        /// Set only by Init, so each call to Init replaces the previous manager.
        /// </summary>
        private static DeploymentManager _manager;

        public static IDeploymentManager Manager
        {
            get { return _manager; }
        }

        public static string AdFolder { get; set; }


        public static void Init(IDictionary<string, string> initParams)
        {
            // Read deployment
            DeploymentScheme deployment = DeploymentScheme.Normal;
            string deploymentString = null;
            // Without a "deployment" key the Normal default stays, and an unparseable value also
            // falls back to Normal in SchemeFromString.
            if (initParams.TryGetValue(INIT_PARAM_DEPLOYMENT, out deploymentString))
                deployment = SchemeFromString(deploymentString);

            // Filename for the extracted (deep zoom) DZC file.
            string dzcFilename = null;
            // When the key is absent dzcFilename stays null, and that null goes to the manager
            // constructor as is.
            initParams.TryGetValue(INIT_PARAM_DZC_FILENAME, out dzcFilename);

            // Allow to override the default ad.xml filename.
            string adName;
            initParams.TryGetValue(INIT_PARAM_AD_NAME, out adName);
            // Hackish but simple... we don't need an extra private static member when we
            // can use a public static property to save the param for later use. :)
            AdFolder = adName;

            // Create deployment manager
            switch (deployment)
            {
                case DeploymentScheme.Normal:
                    _manager = new NormalDeploymentManager(dzcFilename);
                    break;
                case DeploymentScheme.Atlas:
                    _manager = new AtlasDeploymentManager(dzcFilename);
                    break;
                // Reachable because Enum.Parse accepts numbers: "5" yields an undefined scheme
                // value and lands here.
                default:
                    throw new ArgumentException("This deplyment scheme is not supported!");
            }
        }

        public static DeploymentScheme SchemeFromString(string s)
        {
            DeploymentScheme scheme = DeploymentScheme.Normal;
            try
            {
                // Parsing ignores case, so "ATLAS" gives Atlas; a null or unknown name throws an
                // ArgumentException subtype, caught below, and Normal is returned.
                scheme = (DeploymentScheme)Enum.Parse(typeof(DeploymentScheme), s, true);
            }
            catch (ArgumentException)
            {
            }
            return scheme;
        }
    }
}

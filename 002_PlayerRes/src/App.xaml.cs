using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Collections.Generic;
using WelteRio.Player.Model;

namespace WelteRio.Player
{
    public sealed partial class App : Application
    {

        #region Deployment
        private IDictionary<string, string> _initParams;
        #endregion

        #region Init
        public App()
        {
            Startup += this.Application_Startup;
            UnhandledException += Application_UnhandledException;
        }

        /// <summary>
        /// Startup tries three sources in order: the scene XML packaged with the application, then
        /// the scene zip from the data folder, then the bare scene XML from the data folder. Only
        /// the first one found reaches CreateAd.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            _initParams = e.InitParams;

            DeploymentFactory.Init(_initParams);


            StreamResourceInfo sri = null;
            try
            {
                // A relative URI resolves inside the application package. A missing file either
                // throws or yields null, and both cases fall through to the download.
                sri = Application.GetResourceStream(new Uri(DeploymentFactory.SCENE_XML_FILENAME, UriKind.Relative));
            }
            catch
            {
                //// Although this try-catch normally should be bad practice to
                //// use, it's completely fine for our case. GetResourceStream 
                //// fails when there is no zip-file at the (hard-coded) path.
                //// We prefer to ignore (non-existern) problems with the zip-
                //// file. This is hackish but okay :D
            }
            if (sri != null)
            {
                StreamReader reader = new StreamReader(sri.Stream);
                CreateAd(reader.ReadToEnd());
                return;
            }

            Uri zipUrl = DeploymentFactory.Manager.GetDataFileUri(DeploymentFactory.SCENE_ZIP_FILENAME);
            WebClient client = new WebClient();
            client.OpenReadCompleted += this.WebClient_OpenReadCompleted;
            client.OpenReadAsync(zipUrl);
        }

        private void WebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // The same WebClient is reused to fetch the plain XML when the zip cannot be read. The
            // Error check comes first, so Result is only read when there is no error.
            if (e.Error != null || e.Result == null)
            {
                WebClient client = sender as WebClient;
                client.DownloadStringCompleted += this.OnSceneDescriptionLoaded;
                var xmlUri = DeploymentFactory.Manager.GetDataFileUri(DeploymentFactory.SCENE_XML_FILENAME);
                client.DownloadStringAsync(xmlUri);
                return;
            }

            //Scene archive foud, continue with initialization. 
            var relative = new Uri(DeploymentFactory.SCENE_XML_FILENAME, UriKind.Relative);
            // Wrapping the downloaded bytes as a resource lets GetResourceStream extract the XML
            // entry from the zip by its relative name.
            var riForXMLInZip = new StreamResourceInfo(e.Result, null);
            var sriForXMLInZip = Application.GetResourceStream(riForXMLInZip, relative);
            e.Result.Close();
            if (sriForXMLInZip != null)
            {
                using (StreamReader reader = new StreamReader(sriForXMLInZip.Stream))
                    CreateAd(reader.ReadToEnd());
            }
        }

        void OnSceneDescriptionLoaded(object sender, DownloadStringCompletedEventArgs e)
        {
            // A failed download leaves the application without a root visual, and no error is
            // reported.
            if (e.Error != null)
            {
                return;
            }

            CreateAd(e.Result);
        }

        void CreateAd(string xaml)
        {
            // A null or empty scene also leaves nothing on screen.
            if (string.IsNullOrEmpty(xaml))
                return;

            Ad ad = Ad.FromXaml(xaml, _initParams);
            // The Deep Zoom source is set on the model before the viewer is initialised with it.
            ad.MsiData.Source = DeploymentFactory.Manager.GetDeepZoomFileUri();
            this.RootVisual = ad.Viewer;
            ad.Viewer.Init(ad);
        }

        #endregion

        #region Error Handling

        private static void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                // For production applications this error handling should be replaced with something that will 
                // report the error to the website and stop the application.
                e.Handled = true;
                try
                {
                    string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                    // Double quotes become single quotes and CRLF becomes a literal \n, so the
                    // message fits inside the double-quoted JavaScript string below.
                    errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                    HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
                }
                catch { }
            }
        }
        #endregion
    }
}

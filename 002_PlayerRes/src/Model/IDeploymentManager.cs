/*
 * Turns file names into absolute URIs and chooses a tile source, in two layouts. The normal layout
 * looks up files under DeploymentFactory.AdFolder and reads tiles through a deep zoom descriptor;
 * the atlas layout uses names as given and builds an AtlasTileSource from MsiData. Both find the
 * deep zoom descriptor through their own GetDataFileUri.
 */
using System;
using System.Windows.Browser;
using WelteRio.Player.Platform;
using SeadragonDeepZoom;

namespace WelteRio.Player.Model
{
    public interface IDeploymentManager
    {
        Uri GetDataFileUri(string fileName);
        MultiScaleTileSource GetTileSource(MsiData msiData);
        Uri GetDeepZoomFileUri();
    }

    abstract class DeploymentManager : IDeploymentManager
    {
        /// <summary>
        /// Default descriptor name, kept when the constructor gets null.
        /// </summary>
        readonly string _dzcFileName = "dzc_output.xml";

        protected DeploymentManager(string dzcFileName)
        {
            if (dzcFileName != null)
                _dzcFileName = dzcFileName;
        }

        public abstract Uri GetDataFileUri(string fileName);
        public abstract MultiScaleTileSource GetTileSource(MsiData msiData);

        public Uri GetDeepZoomFileUri()
        {
            // The deep zoom metadata file (DZC) always adopts the data file's path.
            return GetDataFileUri(_dzcFileName);
        }
    }

    class NormalDeploymentManager : DeploymentManager
    {
        public NormalDeploymentManager(string dzcFileName) : base(dzcFileName)
        {}

        public override Uri GetDataFileUri(string fileName)
        {
            // For example, folder "ad1" and "scene.xml" give "ad1/scene.xml", which is then made
            // absolute.
            return Utils.GetAbsoluteUrl(DeploymentFactory.AdFolder + "/" + fileName);
        }

        public override MultiScaleTileSource GetTileSource(MsiData msiData)
        {
            return new DeepZoomImageTileSource(msiData.Source);
        }
    }

    class AtlasDeploymentManager : DeploymentManager
    {
        public AtlasDeploymentManager(string dzcFileName) : base(dzcFileName)
        {}

        public override Uri GetDataFileUri(string fileName)
        {
            // No folder is prefixed here, unlike the normal layout.
            return Utils.GetAbsoluteUrl(fileName);
        }

        public override MultiScaleTileSource GetTileSource(MsiData msiData)
        {
            return new AtlasTileSource(msiData);
        }
    }
}

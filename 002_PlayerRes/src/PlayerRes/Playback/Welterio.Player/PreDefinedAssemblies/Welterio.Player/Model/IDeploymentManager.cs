namespace WelteRio.Player.Model
{
    using System;

    public interface IDeploymentManager
    {
        Uri GetDataFileUri(string fileName); 
        Uri GetDeemZoomFileUri();
        MultiScaleTileSource GetTileSource(MsiData msiData);
    }
}

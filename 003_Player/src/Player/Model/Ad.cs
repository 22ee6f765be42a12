/*
 * Builds an ad model from XAML text. The text must contain the version header string, which is
 * checked anywhere in the text. The XAML reader then creates the object graph. Each init parameter
 * whose key names a registered reporting action replaces that action's URL. Last, the
 * configuration runs its two init passes.
 */
using System;
using System.Collections.Generic;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model
{
  [System.Windows.Markup.ContentProperty("Configuration")]
  public sealed class Ad
  {
    private readonly static Version XAML_FORMAT_VERSION = new Version(1, 0, 0, 1);

    public static string VersionHeader
    {
      get { return String.Format("XAML Format v{0}", XAML_FORMAT_VERSION); }
    }

    public MsiData MsiData { get; set; }
    public AdItems AdItems { get; private set; }
    public Configuration.ConfigObjects Configuration { get; private set; }

    #region Parsing

    public Ad()
    {
      MsiData = new MsiData();
      AdItems = new AdItems();
      Configuration = new Configuration.ConfigObjects();
    }

    public static Ad FromXaml(string xaml, IDictionary<string, string> initParams)
    {
      if (!xaml.Contains(VersionHeader))
      {
        throw new InvalidOperationException("Incorrect XAML version. Expected: " + XAML_FORMAT_VERSION);
      }

      var ad = System.Windows.Markup.XamlReader.Load(xaml) as Ad;
      if (ad != null)
      {
        if (initParams != null)
        {
          foreach (var item in initParams)
          {
            // The keys come from the Ref registry, which elements fill through the Ref.Key
            // attached property while the XAML loads. Unknown keys, and keys that hold other
            // types, are skipped.
            var urlAction = Ref.Resolve<Configuration.URLReportingAction>(item.Key);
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

    #endregion
  }
}

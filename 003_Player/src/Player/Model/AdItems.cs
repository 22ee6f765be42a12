/*
 * A XAML-loadable collection of AdItem entries, held by an Ad.
 */
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model
{
  public sealed class AdItems : XamlCollection<AdItem>
  {
  }
}

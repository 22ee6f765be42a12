/*
 * Typed XAML collection holding an ad's AdItem entries.
 */
namespace WelteRio.Player.Model
{
    using WelteRio.Player.Platform;

    public sealed class AdItems : XamlCollection<AdItem>
    {

    }
}

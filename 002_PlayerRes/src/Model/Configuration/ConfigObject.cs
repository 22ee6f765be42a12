/*
 * Abstract base for configuration objects; through ReferenceConverter, a XAML string resolves to
 * the object registered in Ref under that key.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
    [TypeConverter(typeof(ReferenceConverter<ConfigObject>))]
    public abstract class ConfigObject : DependencyObject
    {
    }

}

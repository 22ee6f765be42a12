/*
 * The common base for configuration objects. It attaches a reference type converter and the
 * key-based ReferenceSerializer to every subclass.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{
  [TypeConverter(typeof(ReferenceConverter<ConfigObject>))]
  [ValueSerializer(typeof(ReferenceSerializer))]
  public abstract class ConfigObject : DependencyObject
  {
  }
}

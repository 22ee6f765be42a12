/*
 * Lets XAML serialization write a placeholder object as its Ref key string in place of the object
 * itself. Only objects flagged through MakePlaceholder qualify.
 */
using System.Windows;
using System.Windows.Markup;

namespace WelteRio.Player.Platform
{
  public class ReferenceSerializer : ValueSerializer
  {
    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
      return value is DependencyObject && (value as DependencyObject).GetValue(Ref.IsPlaceholderProperty).Equals(true);
    }

    public override string ConvertToString(object value, IValueSerializerContext context)
    {
      return Ref.GetKey(value as DependencyObject);
    }
  }
}

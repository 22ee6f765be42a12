/*
 * Lets XAML refer to a registered object by writing its Ref key as a string. The conversion is
 * one-way: strings in, resolved objects out.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WelteRio.Player.Platform
{
    public sealed class ReferenceConverter<T> : TypeConverter where T : class
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Objects are never turned back into keys.
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // An unknown key, or one bound to an object of another type, gives null.
            return !base.CanConvertFrom(value.GetType()) ? default(T) : Ref.Resolve<T>((String)value);
        }
    }
}

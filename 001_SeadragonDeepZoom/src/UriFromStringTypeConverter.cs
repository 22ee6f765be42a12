/*
 * Turns a string into a DeepZoomImageTileSource by parsing it as a relative or absolute Uri; any
 * other source type is left to the base TypeConverter.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace SeadragonDeepZoom
{
    /// <summary>
    /// Converts a string into a <see cref="DeepZoomImageTileSource"/>
    /// </summary>
    public class UriFromStringTypeConverter : TypeConverter
    {
        /// <summary>
        /// Creates a new instance for a <see cref="UriFromStringTypeConverter"/>
        /// </summary>
        public UriFromStringTypeConverter() { }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
                                           System.Globalization.CultureInfo culture,
                                           object value)
        {
            if (value is string)
            {
                // A bare file name stays a relative Uri. A string that the Uri constructor cannot
                // parse makes it throw.
                return new DeepZoomImageTileSource(new Uri((string)value, UriKind.RelativeOrAbsolute));
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}

/*
 * A Threshold is a value with a ± tolerance, in percent or in pixels. CompareTo reports whether a
 * measured size is below, inside or above that band. SizeCondition and VisibilityCondition use
 * that result. ThresholdConverter lets XAML write thresholds as strings such as "90±5%" and turns
 * them back into that form.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WelteRio.Player.Model.Configuration
{
    public enum ThresholdUnitType
    {
        Percents,   // portion of visible rect
        Pixels      // absolute pixels
    };

    public class ThresholdConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var t = (Threshold)value;
            var sb = new StringBuilder();
            sb.Append(t.Value.ToString(culture));
            // The default tolerance of double.Epsilon is not written, so Threshold(70, Epsilon,
            // Percents) gives "70%", while Threshold(700, 5, Pixels) gives "700±5".
            if (t.Tolerance > double.Epsilon)
            {
                sb.Append('±').Append(t.Tolerance.ToString(culture));
            }
            if (t.UnitType == ThresholdUnitType.Percents)
            {
                sb.Append('%');
            }

            return sb.ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object obj)
        {
            if (!base.CanConvertFrom(obj.GetType()))
            {
                return null;
            }

            // valid examples: "90±5%" "700±5" "90" "70%"
            var s = (String)obj;
            // These are the results when the text does not match: 0 pixels with tolerance Epsilon.
            var value = 0.0;
            var tolerance = double.Epsilon;
            var unitType = ThresholdUnitType.Pixels;

            // Value is everything up to the first ± or %, tolerance follows an optional ±, and a
            // trailing % selects Percents. For example, "90±5%" gives value "90", tolerance "5"
            // and percent "%", while "700" gives pixels with no tolerance.
            const string regex = @"(?<value>[^±%]+)(±(?<tolerance>[^%]+))?(?<percent>%?)";
            var reg = new Regex(regex, RegexOptions.Singleline);
            var m = reg.Match(s);
            if (m.Success)
            {
                var v = m.Result("${value}");
                var t = m.Result("${tolerance}");
                var p = m.Result("${percent}");

                // A failed parse sets the out value to 0, so unreadable text becomes 0 rather than
                // an error. The same holds for the tolerance.
                Double.TryParse(v, NumberStyles.Float | NumberStyles.AllowThousands, culture, out value);
                if (!string.IsNullOrEmpty(t)) Double.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, culture, out tolerance);
                if (!string.IsNullOrEmpty(p)) unitType = ThresholdUnitType.Percents;
            }

            return new Threshold
            {
                Value = value,
                UnitType = unitType,
                Tolerance = tolerance
            };
        }
    }

    [TypeConverter(typeof(ThresholdConverter))]
    public struct Threshold
    {
        public Threshold(double value, double tolerance, ThresholdUnitType unitType)
            : this()
        {
            Value = value;
            Tolerance = tolerance;
            UnitType = unitType;
        }

        public double Value { get; set; }
        public double Tolerance { get; set; }
        public ThresholdUnitType UnitType { get; set; }

        /// <summary>
        /// Converts the measurement to the threshold's unit and places it against Value±Tolerance.
        /// For example, Value 90 and Tolerance 5 in Percents, with partOf 80 and whole 100, gives p
        /// = 80; since 85 &gt; 80, the result is LessThan.
        /// </summary>
        public ConstraintType CompareTo(double partOf, double whole, double relativeToAbsolute)
        {
            double p;
            switch (UnitType)
            {
                case ThresholdUnitType.Percents:
                    // Percents needs no scale: p is partOf as a percentage of whole.
                    p = 100.0 * partOf / whole;
                    break;
                case ThresholdUnitType.Pixels:
                    // Pixels scales partOf by relativeToAbsolute; for example, 0.5 × 1400 gives
                    // 700.
                    p = partOf * relativeToAbsolute;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Values exactly on a band edge count as Equal.
            if (Value - Tolerance > p)
            {
                return ConstraintType.LessThan;
            }
            if (Value + Tolerance < p)
            {
                return ConstraintType.GreaterThan;
            }
            return ConstraintType.Equal;
        }

        /// <summary>
        /// A bare number becomes a pixel threshold with tolerance Epsilon, so it compares as Equal
        /// only at that value.
        /// </summary>
        public static implicit operator Threshold(double v)
        {
            var t = new Threshold
            {
                Value = v, 
                Tolerance = double.Epsilon, 
                UnitType = ThresholdUnitType.Pixels
            };
            return t;
        }
    }
}

/*
 * Defines Threshold, a target value with a tolerance measured in pixels or percent, and a string
 * converter for it. The text form is a value, an optional ±tolerance and an optional trailing %.
 * ConvertTo writes that form and ConvertFrom parses it with a regex. CompareTo converts a measured
 * part of a whole into the threshold's unit and places it below, inside or above the tolerance
 * band.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WelteRio.Player.Model.Configuration
{
  public class ThresholdConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(string);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      var threshold = (Threshold) value;
      var sb = new StringBuilder();
      sb.Append(threshold.Value.ToString(culture));
      // Epsilon is the default tolerance, so a threshold without one prints with no ± part. For
      // example, value 50, tolerance 5 and percent units give "50±5%".
      if (threshold.Tolerance > Double.Epsilon)
      {
        sb.Append('±').Append(threshold.Tolerance.ToString(culture));
      }
      if (threshold.UnitType == ThresholdUnitType.Percents)
      {
        sb.Append('%');
      }
      return sb.ToString();
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object obj)
    {
      // A non-string input yields null instead of a Threshold.
      if (!CanConvertFrom(obj.GetType()))
      {
        return null;
      }
      var s = (string)obj;

      var value = 0.0;
      var tolerance = Double.Epsilon;
      var unitType = ThresholdUnitType.Pixels;

      // For example, "50±5%" captures value "50", tolerance "5" and percent "%", while "20"
      // captures only a value and keeps pixel units.
      const string regexPattern = @"(?<value>[^±%]+)(±(?<tolerance>[^%]+))?(?<percent>%?)";
      var re = new Regex(regexPattern, RegexOptions.Singleline);
      var match = re.Match(s);
      if (match.Success)
      {
        var valueStr = match.Result("${value}");
        var toleranceStr = match.Result("${tolerance}");
        var percentStr = match.Result("${percent}");
        // The parse results are not checked: a failed TryParse sets its output to 0, including the
        // tolerance, which then replaces the Epsilon default.
        Double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, culture, out value);
        if (!String.IsNullOrEmpty(toleranceStr))
        {
          Double.TryParse(toleranceStr, NumberStyles.Float | NumberStyles.AllowThousands, culture, out tolerance);
        }
        if (!String.IsNullOrEmpty(percentStr))
        {
          unitType = ThresholdUnitType.Percents;
        }
      }
      
      return new Threshold {Value = value, UnitType = unitType, Tolerance = tolerance};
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
    /// A plain number becomes a pixel threshold with the smallest tolerance.
    /// </summary>
    public static implicit operator Threshold(double v)
    {
      return new Threshold
      {
        Value = v,
          Tolerance = Double.Epsilon,
          UnitType = ThresholdUnitType.Pixels
      };
    }

    /// <summary>
    /// The percent case measures partOf against whole; the pixel case scales partOf by
    /// relativeToAbsolute. For example, a percent threshold of 50±5 with partOf 30 and whole 100
    /// measures 30, which is below 45, so it returns LessThan.
    /// </summary>
    public ConstraintType CompareTo(double partOf, double whole, double relativeToAbsolute)
    {
      double measured;
      switch (UnitType)
      {
        case ThresholdUnitType.Percents:
          measured = 100 * partOf / whole;
          break;
        case ThresholdUnitType.Pixels:
          measured = partOf * relativeToAbsolute;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      if (Value - Tolerance > measured)
      {
        return ConstraintType.LessThan;
      }
      if (Value + Tolerance < measured)
      {
        return ConstraintType.GreaterThan;
      }
      return ConstraintType.Equal;
    }
  }
}

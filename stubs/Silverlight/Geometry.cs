// Stand-in for the Silverlight runtime (System.Windows value types): Point, Size, Rect, Duration, Visibility.
using System.ComponentModel;
using System.Globalization;

namespace System.Windows
{
  public struct Point
  {
    public Point(double x, double y) : this()
    {
      X = x;
      Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }

    public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
    public static bool operator !=(Point a, Point b) { return !(a == b); }
    public override bool Equals(object o) { return o is Point && this == (Point)o; }
    public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
  }

  public struct Size
  {
    public Size(double width, double height) : this()
    {
      Width = width;
      Height = height;
    }

    public double Width { get; set; }
    public double Height { get; set; }

    public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
    public static bool operator !=(Size a, Size b) { return !(a == b); }
    public override bool Equals(object o) { return o is Size && this == (Size)o; }
    public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
  }

  public struct Rect
  {
    public static readonly Rect Empty = new Rect { X = Double.PositiveInfinity, Y = Double.PositiveInfinity, Width = Double.NegativeInfinity, Height = Double.NegativeInfinity };

    /// <summary>
    /// Nothing is checked here, unlike Silverlight, which throws on a negative width or height; a
    /// negative Width simply makes IsEmpty true, so Contains gives false and Intersect gives Empty.
    /// </summary>
    public Rect(double x, double y, double width, double height) : this()
    {
      X = x;
      Y = y;
      Width = width;
      Height = height;
    }

    public Rect(Point point1, Point point2)
      : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
    {
    }

    public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height)
    {
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Left { get { return X; } }
    public double Top { get { return Y; } }
    public double Right { get { return IsEmpty ? Double.NegativeInfinity : X + Width; } }
    public double Bottom { get { return IsEmpty ? Double.NegativeInfinity : Y + Height; } }
    public bool IsEmpty { get { return Width < 0; } }

    public bool Contains(Point point)
    {
      return !IsEmpty && point.X >= X && point.X <= Right && point.Y >= Y && point.Y <= Bottom;
    }

    public void Intersect(Rect rect)
    {
      if (IsEmpty || rect.IsEmpty || rect.X > Right || rect.Right < X || rect.Y > Bottom || rect.Bottom < Y)
      {
        this = Empty;
        return;
      }
      double left = Math.Max(X, rect.X), top = Math.Max(Y, rect.Y);
      this = new Rect(left, top, Math.Min(Right, rect.Right) - left, Math.Min(Bottom, rect.Bottom) - top);
    }

    public static bool operator ==(Rect a, Rect b) { return a.X.Equals(b.X) && a.Y.Equals(b.Y) && a.Width.Equals(b.Width) && a.Height.Equals(b.Height); }
    public static bool operator !=(Rect a, Rect b) { return !(a == b); }
    public override bool Equals(object o) { return o is Rect && this == (Rect)o; }
    public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode(); }
    public override string ToString() { return IsEmpty ? "Empty" : String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height); }
  }

  [TypeConverter(typeof(DurationConverter))]
  public struct Duration
  {
    readonly TimeSpan? _timeSpan;

    public Duration(TimeSpan timeSpan)
    {
      _timeSpan = timeSpan;
    }

    public bool HasTimeSpan { get { return _timeSpan.HasValue; } }
    public TimeSpan TimeSpan { get { return _timeSpan.Value; } }

    public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
  }

  public class DurationConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      var s = ((string)value).Trim();
      // "Automatic" and "Forever" both become the same value, with HasTimeSpan false, whereas
      // Silverlight keeps Duration.Automatic and Duration.Forever apart.
      return s == "Automatic" || s == "Forever" ? new Duration() : new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
    }
  }

  public enum Visibility
  {
    Visible,
    Collapsed
  }
}

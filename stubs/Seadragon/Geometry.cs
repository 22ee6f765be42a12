// Stand-in for the Seadragon engine (Microsoft.LiveLabs.Seadragon), a renderer: its geometry types.
namespace Microsoft.LiveLabs.Seadragon
{
  public sealed class DPoint2D
  {
    public DPoint2D(double x, double y)
    {
      X = x;
      Y = y;
    }

    public DPoint2D(DPoint2D p) : this(p.X, p.Y)
    {
    }

    public double X;
    public double Y;

    public void Set(double x, double y)
    {
      X = x;
      Y = y;
    }

    public void Set(DPoint2D p)
    {
      Set(p.X, p.Y);
    }

    public void DivideBy(double d)
    {
      Set(X / d, Y / d);
    }

    public void DivideBy(DPoint2D d)
    {
      Set(X / d.X, Y / d.Y);
    }

    public static bool operator ==(DPoint2D a, DPoint2D b)
    {
      return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.X == b.X && a.Y == b.Y);
    }

    public static bool operator !=(DPoint2D a, DPoint2D b) { return !(a == b); }
    public override bool Equals(object o) { return this == o as DPoint2D; }
    public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
  }

  // A rectangle by its corners
  public sealed class DRect2D
  {
    public DRect2D(double x0, double y0, double x1, double y1)
    {
      X0 = x0;
      Y0 = y0;
      X1 = x1;
      Y1 = y1;
    }

    public double X0;
    public double Y0;
    public double X1;
    public double Y1;

    public double Width() { return X1 - X0; }
    public double Height() { return Y1 - Y0; }
    public DPoint2D Size { get { return new DPoint2D(Width(), Height()); } }
  }

  public sealed class DMatrix4D
  {
    public DMatrix4D(double[] m)
    {
      M = m;
    }

    public double[] M { get; private set; }
  }
}

/*
 * Collects small static helpers for geometry and lookup: dictionary removal, resolving URLs
 * against the page that hosts the application, NaN-marked points, rectangle containment and
 * overlap tests with tolerance, and clamping values into a range.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelteRio.Player.Platform
{
    public static class Utils
    {
        public static void TryRemove<K, V>(this IDictionary<K,V> dict, K key) 
        {
            // Removes the key only if it is present, so an absent key is never an error.
            if (dict.ContainsKey(key)) dict.Remove(key);
        }

        /// <summary>
        /// Creates a new <see cref="T:System.Uri"/> instance of an URI relative to the HTML document that
        /// is hosting the application.
        /// </summary>
        /// <param name="relative">The relative URI to convert</param>
        /// <returns>The converted URI, or null if <paramref name="relative"/> is null or empty.</returns>
        public static Uri GetAbsoluteUrl(string relative)
        {
            if (string.IsNullOrEmpty(relative))
                return null;
            // The relative path is resolved against the host page's absolute URI by standard Uri
            // rules, so it replaces that URI's last path segment.
            Uri baseAddress = new Uri(Application.Current.Host.Source.AbsoluteUri, UriKind.Absolute);
            return new Uri(baseAddress, relative);
        }

        public static double Sqr(double x) { return x * x; }

        /// <summary>
        /// Marks "no point"; IsNotAPoint is true only when both coordinates are NaN.
        /// </summary>
        public static Point NotAPoint = new Point(double.NaN, double.NaN);

        public static bool IsNotAPoint(this Point This)
        {
            return Double.IsNaN(This.X) && Double.IsNaN(This.Y);
        }

        public static Point TopLeft(this Rect This)
        {
            return new Point(This.Left, This.Top);
        }

        public static Point BottomRight(this Rect This)
        {
            return new Point(This.Right, This.Bottom);
        }

        public static bool IsFinite(this Rect This)
        {
            // Checks only for NaN in position and size.
            return (!double.IsNaN(This.X) && !double.IsNaN(This.Y) &&
                    !double.IsNaN(This.Width) && !double.IsNaN(This.Height));
        }

        public static bool Contains(this Rect This, Rect that)
        {
            // Both corners of that must lie in This, with edges counting as inside.
            return This.Contains(that.TopLeft()) && This.Contains(that.BottomRight());
        }

        public static bool ContainsMoreThan(this Rect This, double share, Rect that)
        {
            if (This.IsEmpty || that.IsEmpty)
                return false;

            Rect intersection = This;
            intersection.Intersect(that);
            // Example: that is 10×10 with area 100, the overlap is 60 and share is 0.5, so 60 > 50
            // gives true. An empty rectangle on either side gives false.
            return !intersection.IsEmpty && (intersection.Area() > ((share) * that.Area()));
        }

        public static double Area(this Rect This)
        {
            return This.Width * This.Height;
        }

        public static bool SameAs(this Rect This, Rect that)
        {
            // The tolerance scales with the larger rectangle: if the largest side is 2,
            // coordinates and sizes must each differ by less than 0.00002.
            double precision = Math.Max(Math.Max(This.Width, This.Height),
                                        Math.Max(that.Width, that.Height))/100000;
            return (Math.Abs(This.X - that.X) < precision) &&
                   (Math.Abs(This.Y - that.Y) < precision) &&
                   (Math.Abs(This.Width - that.Width) < precision) &&
                   (Math.Abs(This.Height - that.Height) < precision);
        }

        public static bool Intersects(this Rect This, Rect that)
        {
            Rect intersection = This;
            intersection.Intersect(that);
            // True only for a partial overlap; if either rectangle lies within the other, the
            // intersection equals it and the result is false.
            return (intersection != Rect.Empty) && !intersection.SameAs(This) && !intersection.SameAs(that);
        }

        public static bool EnsureInRange(ref double value, double from, double to)
        {
            var oldValue = value;
            // The bounds may be given in either order. Example: value 5 with from 3 and to 1
            // becomes 3, and the method returns true because the value changed.
            var min = Math.Min(from, to);
            var max = Math.Max(from, to);
            value = Math.Max(value, min);
            value = Math.Min(value, max);
            return (oldValue != value);
        }
        public static bool EnsureInRect(ref Point p, Rect r)
        {
            var X = p.X; 
            var Y = p.Y;
            var bX = EnsureInRange(ref X, r.Left, r.Right);
            var bY = EnsureInRange(ref Y, r.Top, r.Bottom);
            p.X = X;
            p.Y = Y;
            // Returns true if either coordinate had to be clamped into the rectangle.
            return bX || bY;
        }

        public static double DistSqr(Point A, Point B)
        {
            // Returns the squared distance, so no square root is taken.
            return Sqr(A.X - B.X) + Sqr(A.Y - B.Y);
        }
    }
}

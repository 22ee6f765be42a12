/*
 * Builds 4x4 transforms as 16-element row-major arrays wrapped in DMatrix4D: an identity and an
 * orthographic projection.
 */
using Microsoft.LiveLabs.Seadragon;

namespace SeadragonDeepZoom
{
    class MatrixUtils
    {
		public static DMatrix4D MakeIdentityMatrix()
		{
			// Unset entries stay zero, so only the diagonal needs writing.
			double[] m = new double[16];

			m[0] = 1;
			m[5] = 1;
			m[10] = 1;
			m[15] = 1;

			return new DMatrix4D(m);
		}
		
		public static DMatrix4D MakeOrthographicTransform
			( double left, double right
			, double top, double bottom
			, double near, double far )
		{
			double width = right - left;
			double height = top - bottom;
			double depth = far - near;

			double[] m = new double[16];

			m[0] = 2 / width;           // column 1, row 1
			m[3] = -(right + left) / width;  // column 4, row 1
			m[5] = 2 / height;          // column 2, row 2
			m[7] = -(top + bottom) / height; // column 4, row 2

			// Depth maps to 0..1 rather than -1..1: z = near gives 0, and z = far gives (far -
			// near) / depth = 1.
			m[10] = 1 / depth;            // column 3, row 3
			m[11] = -near / depth;         // column 4, row 3

			m[15] = 1; // column 4, row 4

			return new DMatrix4D(m);
		}
	}
}

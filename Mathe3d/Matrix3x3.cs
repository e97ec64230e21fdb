/*
 * A 3×3 matrix stored as a plain array, built from three column vectors. It supports matrix-vector
 * multiplication and a closed-form determinant.
 */
namespace Mathe3d
{  
  // A 3 times 3 matrix.
  public struct Matrix3x3
  {
    private double[,] a; // The matrix.

    // Constructor.
    public Matrix3x3(Vector3d column1, Vector3d column2, Vector3d column3)
    {
      // a[row, column] layout: each constructor argument fills one column. A default-constructed
      // struct has a null array, so only instances built with this constructor can be used.
      a = new double[3,3];

      // Column 1.
      a[0,0] = column1.m_x;
      a[1,0] = column1.m_y;
      a[2,0] = column1.m_z;

      // Column 2.
      a[0,1] = column2.m_x;
      a[1,1] = column2.m_y;
      a[2,1] = column2.m_z;

      // Column 3.
      a[0,2] = column3.m_x;
      a[1,2] = column3.m_y;
      a[2,2] = column3.m_z;
    }

    // Multiplies a 3 times 3 matrix a with a vector x.
    public static Vector3d operator * (Matrix3x3 a, Vector3d x)
    {
      // Each result component is the dot product of one matrix row with x.
      Vector3d y = new Vector3d();

      y.m_x = a.a[0,0] * x.m_x + a.a[0,1] * x.m_y + a.a[0,2] * x.m_z;
      y.m_y = a.a[1,0] * x.m_x + a.a[1,1] * x.m_y + a.a[1,2] * x.m_z;
      y.m_z = a.a[2,0] * x.m_x + a.a[2,1] * x.m_y + a.a[2,2] * x.m_z;

      return y;
    }

    public double determinante()
    {
      // Rule of Sarrus: three diagonal products minus three anti-diagonal products. A permutation
      // matrix gives +1 for cyclic shifts and −1 for single swaps.
      return  a[0,0] * a[1,1] * a[2,2] + a[0,1] * a[1,2] * a[2,0] + a[0,2] * a[1,0] * a[2,1] - a[0,2] * a[1,1] * a[2,0] - a[0,1] * a[1,0] * a[2,2] - a[0,0] * a[1,2] * a[2,1];
    }
  }
}

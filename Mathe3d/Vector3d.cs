using System;

namespace Mathe3d
{
  /// <summary>
  /// Plain value type: copies are independent, and the fields are public so callers may set them
  /// directly.
  /// </summary>
  public struct Vector3d
  {
    public double m_x;
    public double m_y;
    public double m_z;

    // Return true if |this-other| < tol.
    public bool eq_tol(Vector3d a, double tol)
    {
      var dx = m_x - a.m_x;
      var dy = m_y - a.m_y;
      var dz = m_z - a.m_z;

      // Squared lengths are compared so no square root is taken; a tol of 0 never gives true.
      return dx * dx + dy * dy + dz * dz < tol * tol;
    }

    // Returns the length of the vector.
    public double length()
    {
      return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
    }

    // Normalizes the vector in place. Return false if vector has length close to zero.
    public bool normalize()
    {
      double len = length();

      // Below 1e-13 the vector is left unchanged, so callers must check the result before relying
      // on unit length.
      if (len > 1.0e-13) {
        double f = 1.0/len;

        m_x *= f;
        m_y *= f;
        m_z *= f;

        return true;
      }
      return false;
    }

    // Adds vectors a and b.
    public static Vector3d operator +(Vector3d a, Vector3d b)
    {
      return new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    }

    // Subtracts vectors a and b.
    public static Vector3d operator -(Vector3d a, Vector3d b)
    {
      return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    }

    // Cross product.
    public static Vector3d operator %(Vector3d a, Vector3d b)
    {
      // Right-handed: x % y gives z, and a % b equals -(b % a).
      return new Vector3d(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
    }

    // Dot product.
    public static double operator *(Vector3d a, Vector3d b)
    {
      return (a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z);
    }

    // Adds a vector to a point.
    public static Point3d operator +(Point3d a, Vector3d b)
    {
      return new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    }

    // Subtracts a vector from a point.
    public static Point3d operator -(Point3d a, Vector3d b)
    {
      return new Point3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    }

    // Multiplies a double a with a vector b.
    public static Vector3d operator *(double a, Vector3d b)
    {
      return new Vector3d(a * b.m_x, a * b.m_y, a * b.m_z);
    }

    // Constructors.
    public Vector3d(double x, double y, double z)
    {
      m_x = x;
      m_y = y;
      m_z = z;
    }

    // A vector as the difference of the point p and the origin.
    public Vector3d(Point3d p)
    {
      m_x = p.m_x;
      m_y = p.m_y;
      m_z = p.m_z;
    }

  };
}

namespace Mathe3d
{
  /// <summary>
  /// Plain value type for a point in space, like Vector3d: copies are independent and the fields
  /// are public.
  /// </summary>
  public struct Point3d
  {
    public double m_x;
    public double m_y;
    public double m_z;

    // Return true if |this-a| < tol.
    public bool eq_tol(Point3d a, double tol)
    {
      return (this - a).length() < tol;
    }

    // Returns the vector from point b to point a.
    public static Vector3d operator -(Point3d a, Point3d b)
    {
      return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    }

    // Constructors.
    public Point3d(double x, double y, double z)
    {
      m_x = x;
      m_y = y;
      m_z = z;
    }

    // The point at the vector v from the origin.
    public Point3d(Vector3d v)
    {
      m_x = v.m_x;
      m_y = v.m_y;
      m_z = v.m_z;
    }
  };
}

namespace Mathe3d
{
  /// <summary>
  /// The points x with n·x = d, where n is a unit normal and d the signed distance from the
  /// origin; the outside is the side n points to.
  /// </summary>
  public class Plane
  {
    Vector3d m_n;
    double m_d;

    // The plane through three points; they run counter-clockwise seen from outside.
    public Plane(Point3d p0, Point3d p1, Point3d p2)
    {
      m_n = (p1 - p0) % (p2 - p0);
      m_n.normalize();
      m_d = m_n * new Vector3d(p0);
    }

    // The plane through p0 and p1, parallel to v.
    public Plane(Point3d p0, Point3d p1, Vector3d v)
    {
      m_n = (p1 - p0) % v;
      m_n.normalize();
      m_d = m_n * new Vector3d(p0);
    }

    // The plane through p0, parallel to u and v.
    public Plane(Point3d p0, Vector3d u, Vector3d v)
    {
      m_n = u % v;
      m_n.normalize();
      m_d = m_n * new Vector3d(p0);
    }

    // The plane with the normal n and the distance d, both kept as given.
    public Plane(Vector3d n, double d)
    {
      m_n = n;
      m_d = d;
    }

    // Returns the normal.
    public Vector3d n()
    {
      return m_n;
    }

    // Returns the signed distance from the origin.
    public double d()
    {
      return m_d;
    }

    // Return true if p lies more than tol on the side the normal points to.
    public bool outside(Point3d p, double tol)
    {
      return m_n * new Vector3d(p) - m_d > tol;
    }

    // Sets line to the line both planes share. Return false if the planes are parallel.
    public bool intersect(Plane other, ref Line3d line)
    {
      Vector3d v = m_n % other.m_n;
      double vv = v * v;

      if (vv < 1e-20) {
        return false;
      }

      // This point lies on both planes: n1·((d1*(n2%v) + d2*(v%n1)) / v·v) = d1, likewise d2.
      Vector3d p = (1.0 / vv) * (m_d * (other.m_n % v) + other.m_d * (v % m_n));
      line = new Line3d(new Point3d(p), v);
      return true;
    }
  };
}

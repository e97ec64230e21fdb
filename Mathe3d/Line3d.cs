using System;

namespace Mathe3d
{
  // The line through the point p with the direction v.
  public class Line3d
  {
    Point3d m_p;
    Vector3d m_v;

    // An empty line, to be filled by Plane.intersect.
    public Line3d()
    {
    }

    // The line through p with direction v.
    public Line3d(Point3d p, Vector3d v)
    {
      m_p = p;
      m_v = v;
    }

    // Returns the point on the line.
    public Point3d p()
    {
      return m_p;
    }

    // Returns the direction.
    public Vector3d v()
    {
      return m_v;
    }

    // Turns q about this line by angle in radians, right-handed about v (Rodrigues' formula).
    public Point3d rotate(Point3d q, double angle)
    {
      Vector3d k = m_v;
      k.normalize();
      Vector3d r = q - m_p;
      double cos = Math.Cos(angle);

      return m_p + (cos * r + Math.Sin(angle) * (k % r) + ((1.0 - cos) * (k * r)) * k);
    }
  };
}

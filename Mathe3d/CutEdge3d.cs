/*
 * Trims a finite edge against a plane. cut_with_plane classifies both endpoints with
 * plane.outside. It drops the whole edge when both are outside, and moves the outside endpoint
 * onto the plane when only one is. The state it records can be read back later through state().
 */
using System;

namespace Mathe3d
{
  // Schnittzustand einer Kante.
  public enum CutEdgeState  { None = 0, Cut= 1, CutAway = 2 };

  // Eine endliche dreidimensionale Strecke.
  public class CutEdge3d
  {
    CutEdgeState m_state; 
    Point3d m_begin;
    Point3d m_end;
    Vector3d m_dir;

    // Konstruktor.
    public CutEdge3d(Point3d begin, Point3d end)
    {
      m_begin = begin;
      m_end = end;
      // m_dir keeps the original direction even after an endpoint is moved. This still describes
      // the same line, so later cuts stay correct.
      m_dir = end - begin;
      m_state = CutEdgeState.None;
    }

    // Liefert den Beginn der Kante.
    public Point3d begin()
    {
      return m_begin;
    }

    // Liefert das Ende der Kante.
    public Point3d end()
    {
      return m_end;
    }

    // Liefert den Schnittzustand der Kante.
    public CutEdgeState state()
    {
      return m_state;
    }

    // Schneidet die Kante mit der Ebene.
    public CutEdgeState cut_with_plane(Plane plane, ref Point3d intersection)
    {
      m_state = CutEdgeState.None;

      // Points within 1e-6 of the plane count as inside, which keeps edges that only touch the
      // plane.
      bool begin0 = plane.outside(m_begin, 1e-6);
      bool end0   = plane.outside(m_end, 1e-6);
    
      if (!begin0 && !end0) {
        m_state = CutEdgeState.None;
        return CutEdgeState.None;
      }

      if (begin0 && end0) {
        m_state = CutEdgeState.CutAway;
        return CutEdgeState.CutAway;
      }
    
      double lambda = 0;
      double denominator = plane.n() * m_dir;

      // When the edge runs nearly parallel to the plane, None is returned and intersection is left
      // unchanged.
      if (Math.Abs(denominator) < 1e-6) {
        return CutEdgeState.None;
      }

      // Solves n·(begin + λ·dir) = d. Example: begin (0,0,0), dir (2,0,0), n = (1,0,0), d = 1
      // gives λ = 1/2 and intersection (1,0,0).
      lambda = (plane.d() - plane.n() * new Vector3d(m_begin))/denominator;
      intersection = m_begin + lambda * m_dir;

      // The endpoint that lay outside is replaced, so the edge keeps only its inside part.
      if (begin0) {
        m_begin = intersection;
      }
      else if (end0) {
        m_end   = intersection;
      }
      
      m_state = CutEdgeState.Cut;
      return CutEdgeState.Cut;
    }
  };
}

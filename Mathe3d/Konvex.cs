using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Mathe3d
{
  /// <summary>
  /// A convex body: the intersection of the half-spaces n·x &lt;= d of its faces. Each face keeps
  /// its polygon, and each edge the two faces that meet there.
  /// </summary>
  public class Konvex
  {
    // Points closer than this count as one.
    const double eps = 1e-6;

    // Half the side of the square each face starts from, larger than any crystal shown.
    const double start_size = 1000.0;

    /// <summary>
    /// One bounding plane and its polygon, counter-clockwise seen from outside.
    /// </summary>
    public class Face
    {
      public Plane m_plane;
      public Point3d[] m_points = new Point3d[0];
      long m_id;

      // Constructor.
      public Face(Plane plane, long id)
      {
        m_plane = plane;
        m_id = id;
      }

      // Returns the id of the face.
      public long id()
      {
        return m_id;
      }

      // Return true if other has the same id.
      public bool is_equal(Face other)
      {
        return m_id == other.m_id;
      }

      // Returns 1 if begin->end is a side of the polygon in its order, -1 if end->begin is, else 0.
      public int orientation(Point3d begin, Point3d end)
      {
        int count = m_points.Length;
        for (int i = 0; i < count; i++) {
          Point3d p = m_points[i];
          Point3d q = m_points[(i + 1) % count];

          if (p.eq_tol(begin, eps) && q.eq_tol(end, eps)) {
            return 1;
          }
          if (p.eq_tol(end, eps) && q.eq_tol(begin, eps)) {
            return -1;
          }
        }
        return 0;
      }
    };

    /// <summary>
    /// A side where two faces meet; begin and end run in the order of face1's polygon.
    /// </summary>
    public class Edge
    {
      Face m_face1;
      Face m_face2;
      Point3d m_begin;
      Point3d m_end;

      // Constructor.
      internal Edge(Face face1, Face face2, Point3d begin, Point3d end)
      {
        m_face1 = face1;
        m_face2 = face2;
        m_begin = begin;
        m_end = end;
      }

      // Returns the face with the smaller id.
      public Face face1()
      {
        return m_face1;
      }

      // Returns the face with the larger id.
      public Face face2()
      {
        return m_face2;
      }

      // Returns the beginning of the edge.
      public Point3d begin()
      {
        return m_begin;
      }

      // Returns the end of the edge.
      public Point3d end()
      {
        return m_end;
      }
    };

    public List<Face> m_faces = new List<Face>();
    public List<Edge> m_edges = new List<Edge>();

    // Appends a face with the plane (n, d) unless a face with that plane is there already.
    protected void insert_plane_direct(Vector3d n, double d)
    {
      foreach (Face face in m_faces) {
        if (face.m_plane.n().eq_tol(n, eps) && Math.Abs(face.m_plane.d() - d) < eps) {
          return;
        }
      }
      m_faces.Add(new Face(new Plane(n, d), m_faces.Count));
    }

    // Gives the face with the id the plane (n, d).
    public void set_plane(long id, Vector3d n, double d)
    {
      foreach (Face face in m_faces) {
        if (face.id() == id) {
          face.m_plane = new Plane(n, d);
        }
      }
    }

    // Cuts each face's starting square by all other planes. Return false if no body is left.
    public bool genrate_from_planes_with_cuttings()
    {
      bool body = false;

      foreach (Face face in m_faces) {
        // Two directions in the plane with u % w = n, so the square runs counter-clockwise seen
        // from outside.
        Vector3d n = face.m_plane.n();
        Vector3d u = Math.Abs(n.m_x) < 0.9 ? new Vector3d(1, 0, 0) % n : new Vector3d(0, 1, 0) % n;
        u.normalize();
        Vector3d w = n % u;
        Point3d center = new Point3d(face.m_plane.d() * n);

        List<Point3d> points = new List<Point3d>();
        points.Add(center - start_size * u - start_size * w);
        points.Add(center + start_size * u - start_size * w);
        points.Add(center + start_size * u + start_size * w);
        points.Add(center - start_size * u + start_size * w);

        foreach (Face other in m_faces) {
          if (other == face || points.Count < 3) {
            continue;
          }
          // Cut sides are shortened and cut away ones dropped; going round the kept sides, the
          // gap between two cut points becomes the new side on the cutting plane.
          List<Point3d> cut = new List<Point3d>();
          for (int i = 0; i < points.Count; i++) {
            CutEdge3d side = new CutEdge3d(points[i], points[(i + 1) % points.Count]);
            Point3d intersection = new Point3d();

            if (side.cut_with_plane(other.m_plane, ref intersection) == CutEdgeState.CutAway) {
              continue;
            }
            if (cut.Count == 0 || !cut[cut.Count - 1].eq_tol(side.begin(), eps)) {
              cut.Add(side.begin());
            }
            if (!cut[cut.Count - 1].eq_tol(side.end(), eps)) {
              cut.Add(side.end());
            }
          }
          if (cut.Count > 1 && cut[cut.Count - 1].eq_tol(cut[0], eps)) {
            cut.RemoveAt(cut.Count - 1);
          }
          points = cut;
        }

        if (points.Count < 3) {
          points.Clear();
        }
        else {
          body = true;
        }
        face.m_points = points.ToArray();
      }

      m_edges = generate_edges();
      return body;
    }

    // Rebuilds the edges from the polygons of the faces.
    public List<Edge> generate_edges()
    {
      m_edges = new List<Edge>();

      foreach (Face face in m_faces) {
        int count = face.m_points.Length;
        for (int i = 0; i < count; i++) {
          Point3d begin = face.m_points[i];
          Point3d end = face.m_points[(i + 1) % count];

          // The first other face whose plane holds the side; sides nothing cut find none.
          Face neighbour = m_faces.Find(other => other != face && other.m_points.Length >= 3
              && Math.Abs(other.m_plane.n() * new Vector3d(begin) - other.m_plane.d()) < eps
              && Math.Abs(other.m_plane.n() * new Vector3d(end) - other.m_plane.d()) < eps);

          if (neighbour != null && face.id() < neighbour.id()) {
            m_edges.Add(new Edge(face, neighbour, begin, end));
          }
        }
      }
      return m_edges;
    }

    // Returns the edge passing nearest to p if it is within tol, else null.
    public Edge find_edge(Point3d p, double tol)
    {
      Edge found = null;
      double min = tol;

      foreach (Edge edge in m_edges) {
        Vector3d dir = edge.end() - edge.begin();
        Vector3d to_p = p - edge.begin();
        double lambda = dir * dir > 0 ? Math.Max(0.0, Math.Min(1.0, (to_p * dir) / (dir * dir))) : 0.0;
        double distance = (to_p - lambda * dir).length();

        if (distance <= min) {
          min = distance;
          found = edge;
        }
      }
      return found;
    }

    // Returns the face with corners whose plane passes nearest to p, or null if there is none.
    public Face find_face(Point3d p)
    {
      Face found = null;
      double min = double.MaxValue;

      foreach (Face face in m_faces) {
        double distance = Math.Abs(face.m_plane.n() * new Vector3d(p) - face.m_plane.d());

        if (face.m_points.Length > 0 && distance < min) {
          min = distance;
          found = face;
        }
      }
      return found;
    }

    // Writes the body as an OFF file, each shared corner once.
    public void save_OFF(string file_name)
    {
      List<Point3d> vertices = new List<Point3d>();
      List<string> face_lines = new List<string>();

      foreach (Face face in m_faces) {
        if (face.m_points.Length == 0) {
          continue;
        }
        string line = face.m_points.Length.ToString(CultureInfo.InvariantCulture);
        foreach (Point3d point in face.m_points) {
          int index = vertices.FindIndex(vertex => vertex.eq_tol(point, eps));
          if (index < 0) {
            index = vertices.Count;
            vertices.Add(point);
          }
          line += " " + index.ToString(CultureInfo.InvariantCulture);
        }
        face_lines.Add(line);
      }

      using (StreamWriter writer = new StreamWriter(file_name)) {
        writer.WriteLine("OFF");
        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", vertices.Count, face_lines.Count, m_edges.Count));
        foreach (Point3d vertex in vertices) {
          writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", vertex.m_x, vertex.m_y, vertex.m_z));
        }
        foreach (string line in face_lines) {
          writer.WriteLine(line);
        }
      }
    }

    // Reads an OFF file and replaces the faces by its faces. Throws if the file is no OFF file.
    public void load_OFF(string file_name)
    {
      string[] tokens = File.ReadAllText(file_name).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      int pos = 0;

      // An index past the end throws as well, so a file that ends early is refused.
      if (tokens[pos++] != "OFF") {
        throw new FormatException("No OFF file: " + file_name);
      }
      int vertex_count = int.Parse(tokens[pos++], CultureInfo.InvariantCulture);
      int face_count = int.Parse(tokens[pos++], CultureInfo.InvariantCulture);
      pos++;

      Point3d[] vertices = new Point3d[vertex_count];
      for (int i = 0; i < vertex_count; i++) {
        vertices[i] = new Point3d(double.Parse(tokens[pos++], CultureInfo.InvariantCulture),
                                  double.Parse(tokens[pos++], CultureInfo.InvariantCulture),
                                  double.Parse(tokens[pos++], CultureInfo.InvariantCulture));
      }

      List<Face> faces = new List<Face>();
      for (int i = 0; i < face_count; i++) {
        Point3d[] points = new Point3d[int.Parse(tokens[pos++], CultureInfo.InvariantCulture)];
        for (int j = 0; j < points.Length; j++) {
          points[j] = vertices[int.Parse(tokens[pos++], CultureInfo.InvariantCulture)];
        }
        // The corners run counter-clockwise seen from outside, so the normal points outward.
        Face face = new Face(new Plane(points[0], points[1], points[2]), i);
        face.m_points = points;
        faces.Add(face);
      }

      m_faces = faces;
      m_edges = generate_edges();
    }
  }
}

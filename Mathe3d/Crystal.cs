/*
 * Builds a crystal shape as a convex body. The caller picks a crystal class and gives axis lengths
 * and angles, then adds face groups. The constructor first fixes the crystallographic axes: it
 * forces the lengths and angles each class requires, then turns the angles into axis directions.
 * Each add_plane_group call takes one face given in Miller indices and expands it into the set of
 * symmetric faces for the class. insert_plane turns each index triple into a plane through the
 * axis intercepts and hands it to insert_plane_direct. The cubic branch also reinserts the faces
 * already stored in m_faces under sign-flip matrices.
 */
using System;

namespace Mathe3d
{
  /// <summary>
  /// Each value picks both the axis constraints in set_axis_system and the symmetry expansion in
  /// add_plane_group. The values are grouped by family: cubic 0–4, hexagonal 5–9, trigonal 10–16,
  /// tetragonal 17–23, orthorhombic 24–26, monoclinic 27–29, triclinic 30–31.
  /// </summary>
  public enum CrystalSystem
  {
    kubisch_hexakisoktaederisch = 0,
    kubisch_gyroidisch = 1,
    kubisch_hexakistetraederisch = 2,
    kubisch_disdodekaederisch = 3,
    kubisch_tetraoidisch = 4,
    hexagonal_dihexagonal_dipyramidal = 5,
    hexagonal_hexagonal_dipyramidal = 6,
    hexagonal_dihexagonal_pyramidial = 7,
    hexagonal_hexagonal_trapezoedrisch = 8,
    hexagonal_hexagonal_pyramidal = 9,
    trigonal_ditrigonal_skalenoedrisch = 10,
    trigonal_ditrigonal_dipyramidal = 11,
    trigonal_drigonal_dipyramidal = 12,
    trigonal_ditrigonal_pyramidal = 13,
    trigonal_trigonal_trapezoetrisch = 14,
    trigonal_trigonal_rhomboedrisch = 15,
    trigonal_trigonal_pyramidal = 16,
    tetragonal_ditetragonal_dipyramidal = 17,
    tetragonal_dipyramidal = 18,
    tetragonal_ditetragonal_pyramidal = 19,
    tetragonal_trapezoedrisch = 20,
    tetragonal_skalenoederisch = 21,
    tetragonal_pyramidal = 22,
    tetragonal_disphenoidisch = 23,
    orthorhombisch_rhombisch_dipyramidial = 24,
    orthorhombisch_rhombisch_pyramidial = 25,
    orthorhombisch_rhombisch_disphenoidisch = 26,
    monoklin_monoklin_prismatisch = 27,
    monoklin_monoklin_domatisch = 28,
    monoklin_monoklin_sphenoidisch = 29,
    triklin_triklin_pinakoidal = 30,
    triklin_triklin_pedial = 31
  };

  public class Crystal : Konvex
  {
    CrystalSystem m_system; // Crystal system of the crystal.

    // Cristallographic axii.
    Vector3d m_axis_a;
    Vector3d m_axis_b;
    /// <summary>
    /// Third in-plane axis, used only by hexagonal and trigonal classes: it sits at 120° to a and b
    /// and is as long as a. For every other class it is the zero vector.
    /// </summary>
    Vector3d m_axis_v;
    Vector3d m_axis_c;

    // Lengths for each axis.
    double m_a;
    double m_b;
    double m_c;

    // Angles between the axis.
    double m_alpha;
    double m_beta;
    double m_gamma;

    // Constructor.
    public Crystal(CrystalSystem system, double a, double b, double c, bool prefer_a, bool prefer_b, bool prefer_c, double alpha, double beta, double gamma)
    {
      // m_system must be assigned before set_axis_system, because that method switches on it to
      // constrain the lengths and angles.
      m_system = system;
      set_axis_system(a, b, c, prefer_a, prefer_b, prefer_c, alpha, beta, gamma);
    }

    // Inserts with the specified normal n and specified signed distance d.
    private void insert_plane(Vector3d n, double d)
    {
      // Kartesisches Koordinatensystem.
      Vector3d[] cartVectors = new Vector3d[3];
      Point3d[] points = new Point3d[3];
      int cartIndex = 0;
      int pointIndex = 0;

      // A non-zero index h puts the plane through the point a/h on axis a. A zero index means the
      // plane runs parallel to that axis, so the axis is kept as a direction instead. The same
      // rule applies to b and c below.
      if (Math.Abs(n.m_x) > 1e-7) {
        points[pointIndex] = new Point3d(1.0 / n.m_x * m_axis_a);
        pointIndex++;
      }
      else {
        cartVectors[cartIndex] = m_axis_a;
        cartIndex++;
      }

      if (Math.Abs(n.m_y) > 1e-7) {
        points[pointIndex] = new Point3d(1.0 / n.m_y * m_axis_b);
        pointIndex++;
      }
      else {
        cartVectors[cartIndex] = m_axis_b;
        cartIndex++;
      }

      if (Math.Abs(n.m_z) > 1e-7) {
        points[pointIndex] = new Point3d(1.0 / n.m_z * m_axis_c);
        pointIndex++;
      }
      else {
        cartVectors[cartIndex] = m_axis_c;
        cartIndex++;
      }

      // Plane aus den Koordinaten generieren.
      Plane plane = null;
      // Worked cases: n=(1,1,1) gives the three intercepts a, b and c; n=(1,1,0) gives points a
      // and b plus direction c; n=(2,0,0) gives point a/2 plus directions b and c. An all-zero n
      // leaves plane null, so plane.n() throws, and add_plane_group catches that exception.
      if (pointIndex == 3) {
        // Hat die Ebene ihre reinen 3 Punkte, kann es also direkt erzeugt werden.
        plane = new Plane(points[0], points[1], points[2]);
      }
      else if (pointIndex == 2) {
        // Hat die Ebene nur 2 reine Punkte muss 1 weitere Kartesische Gerade hinzugefuegt werden.
        plane = new Plane(points[0], points[1], cartVectors[0]);
      }
      else if (pointIndex == 1) {
        // Hat die Ebene nur 1 reine Punkte muss das in Gerade umgerechnet werden plus noch 2 Geraden im kartesischen Koordinatensystem.
        plane = new Plane(points[0], cartVectors[0], cartVectors[1]);
      }

      // Normale der Ebene ausrechnen.
      Vector3d normal = plane.n();
      // The normal is flipped when the plane's distance is negative, so it pairs with the
      // non-negative value |plane.d()|. The caller's d then scales that distance, so d=2 places
      // the face twice as far out as the intercept plane.
      if (plane.d() < 0) {
        normal = -1 * normal;
      }

      // Requests whose distance or normal length reach 1e5 are dropped without inserting anything.
      if (Math.Abs(d) < 1e5 && normal.length() < 1e5 && normal.length() > -1e7) {
        insert_plane_direct(normal, d * Math.Abs(plane.d()));
      }
    }
    // Inserts with the specified matrix A.
    private void insert_with_transformation(Matrix3x3 A)
    {
      // Transform each face.
      for (int i=0; i < m_faces.Count; i++) {
        // Applies A to the normal of each face stored in m_faces and reinserts it with the face's
        // own unscaled distance. This copies the existing faces under a symmetry operation instead
        // of going through insert_plane.
        Konvex.Face F = m_faces[i];

        // Transform plane of face.
        Vector3d normal = A * F.m_plane.n();

        // The distance is reused unchanged, which assumes A keeps normal lengths, as the sign-flip
        // matrices passed in do.
        insert_plane_direct(normal, F.m_plane.d());
      }
    }

    // Computes the cristallographic axis system from the angles between the axes.
    static bool cooridnate_system_angle(Vector3d a0, Vector3d c0, double alpha, double beta, double gamma, out Vector3d a, out Vector3d b, out Vector3d c)
    {
      // a is the given x direction. b is a rotated by gamma about c0. c is then found as the unit
      // vector whose angles to a and b are beta and alpha.
      a = a0;

      var line0 = new Line3d(new Point3d(0, 0, 0), c0);
      // The rotation axis passes through the origin along c0, so b stays in the plane
      // perpendicular to c0 when a0 is perpendicular to c0.
      Point3d rotated = line0.rotate(new Point3d(a0), gamma);
      b = new Vector3d(rotated);

      c = c0;

      // Any zero-length input leaves the axes undefined, so the method returns false and the
      // caller falls back to unit axes.
      if (!a.normalize()) {
        return false;
      }
      if (!b.normalize()) {
        return false;
      }
      if (!c.normalize()) {
        return false;
      }
      // A unit c satisfies a·c = cos beta and b·c = cos alpha. Each of these conditions is a
      // plane, and c lies on their line of intersection.
      var plane1 = new Plane(a, Math.Cos(beta));
      var plane2 = new Plane(b, Math.Cos(alpha));

      Line3d line = new Line3d();
      // This fails when intersect reports no common line, for example when gamma makes a and b
      // parallel.
      if (!plane1.intersect(plane2, ref line)) {
        return false;
      }

      Vector3d p0 = new Vector3d(line.p());
      Vector3d v = line.v();

      // Substituting p0 + λv into |p|² = 1 gives the quadratic a2·λ² + b2·λ + c2 = 0.
      double a2 = v * v;
      double b2 = 2.0 * (p0 * v);
      double c2 = p0 * p0 - 1.0;

      double d2 = b2 * b2 - 4.0 * a2 * c2;

      // A clearly negative discriminant means no unit vector meets both angles, so the angle set
      // is rejected. A value within 1e-10 of zero is clamped to 0 so the square root can still be
      // taken for a touching solution.
      if (d2 < -1e-10) {
        return false;
      }
      if (d2 < 1e-10) {
        d2 = 0;
      }

      // Example with alpha = beta = 90°: the line is the c0 axis through p0 ≈ 0, so b2 ≈ 0 and c2
      // = -1. The roots come out as λ = ±1/|v|, giving c = ±c0/|c0|.
      double nenner = 0.5 / a2;
      double m2 = Math.Sqrt(d2) * nenner;

      double lambda1 = -b2 * nenner + m2;
      double lambda2 = -b2 * nenner - m2;

      Vector3d p1 = p0 + lambda1 * v;
      Vector3d p2 = p0 + lambda2 * v;

      // Of the two unit solutions, the one on the same side as c0 is kept, so c points to the
      // positive-z side.
      if (p1 * c0 > 0) {
        c = p1;
      }
      else {
        c = p2;
      }
      return true;
    }

    // Hexagonal plane insertion.
    void insert_plane_hexagonal(double h, double k, double i, double z, double d)
    {
      insert_plane(new Vector3d(h, k, z), d);
    }

    void insert_plane(double x, double y, double z, double d)
    {
      insert_plane(new Vector3d(x, y, z), d);
    }

    // Hexagonal planes insertion.
    void insert_hexagonal(Vector3d n, double d)
    {
      // Converts (h,k,l) to four-index form by adding i = -(h+k). Cyclic shifts of (h,k,i) then
      // act as 120° rotations about c.
      double x = n.m_x;
      double y = n.m_y;
      double z = -(x + y);
      double w = n.m_z;

      insert_plane_hexagonal(x, y, z, w, d);
      insert_plane_hexagonal(z, x, y, w, d);
      insert_plane_hexagonal(y, z, x, w, d);
      // Negating the three in-plane indices adds a 180° turn. Together with the three cyclic
      // shifts, this gives the six faces of a sixfold axis.
      insert_plane_hexagonal(-x, -y, -z, w, d);
      insert_plane_hexagonal(-z, -x, -y, w, d);
      insert_plane_hexagonal(-y, -z, -x, w, d);

      // Face counts per class: hexagonal_pyramidal 6, hexagonal_dipyramidal 12 (adds the -w set),
      // dihexagonal_pyramidial 12 (adds the swapped set), hexagonal_trapezoedrisch 12 (adds only
      // the swapped -w set), and dihexagonal_dipyramidal 24.
      if (m_system != CrystalSystem.hexagonal_hexagonal_pyramidal) {
        if (m_system != CrystalSystem.hexagonal_hexagonal_dipyramidal
            && m_system != CrystalSystem.hexagonal_hexagonal_trapezoedrisch) {
          // Swapping two in-plane indices mirrors the face across a vertical plane.
          insert_plane_hexagonal(y, x, z, w, d);
          insert_plane_hexagonal(x, z, y, w, d);
          insert_plane_hexagonal(z, y, x, w, d);
          insert_plane_hexagonal(-y, -x, -z, w, d);
          insert_plane_hexagonal(-x, -z, -y, w, d);
          insert_plane_hexagonal(-z, -y, -x, w, d);
        }

        if (m_system != CrystalSystem.hexagonal_dihexagonal_pyramidial
            && m_system != CrystalSystem.hexagonal_hexagonal_trapezoedrisch) {
          // Negating w mirrors the face into the lower half along c.
          insert_plane_hexagonal(x, y, z, -w, d);
          insert_plane_hexagonal(z, x, y, -w, d);
          insert_plane_hexagonal(y, z, x, -w, d);
          insert_plane_hexagonal(-x, -y, -z, -w, d);
          insert_plane_hexagonal(-z, -x, -y, -w, d);
          insert_plane_hexagonal(-y, -z, -x, -w, d);
        }

        if (m_system != CrystalSystem.hexagonal_hexagonal_dipyramidal
            && m_system != CrystalSystem.hexagonal_dihexagonal_pyramidial) {
          insert_plane_hexagonal(y, x, z, -w, d);
          insert_plane_hexagonal(x, z, y, -w, d);
          insert_plane_hexagonal(z, y, x, -w, d);
          insert_plane_hexagonal(-y, -x, -z, -w, d);
          insert_plane_hexagonal(-x, -z, -y, -w, d);
          insert_plane_hexagonal(-z, -y, -x, -w, d);
        }
      }
    }

    // Trigonal planes insertion.
    void insert_trigonal(Vector3d n, double d)
    {
      double x = n.m_x;
      double y = n.m_y;
      double z = -(x + y);
      double w = n.m_z;

      // The three cyclic shifts give the threefold axis that every trigonal class keeps.
      insert_plane_hexagonal(x, y, z, w, d);
      insert_plane_hexagonal(z, x, y, w, d);
      insert_plane_hexagonal(y, z, x, w, d);

      // The negated swapped triple is added only for ditrigonal_skalenoedrisch,
      // ditrigonal_dipyramidal and ditrigonal_pyramidal. Counts: skalenoedrisch and
      // ditrigonal_dipyramidal give 12 faces, pyramidal gives 3, and the other classes give 6.
      if (m_system != CrystalSystem.trigonal_drigonal_dipyramidal &&
          m_system != CrystalSystem.trigonal_trigonal_trapezoetrisch &&
          m_system != CrystalSystem.trigonal_trigonal_rhomboedrisch &&
          m_system != CrystalSystem.trigonal_trigonal_pyramidal) {

        insert_plane_hexagonal(-y, -x, -z, w, d);
        insert_plane_hexagonal(-x, -z, -y, w, d);
        insert_plane_hexagonal(-z, -y, -x, w, d);
      }

      // Swapped indices with negated w turn the face over a horizontal two-fold axis.
      if (m_system == CrystalSystem.trigonal_ditrigonal_skalenoedrisch ||
          m_system == CrystalSystem.trigonal_trigonal_trapezoetrisch) {
        insert_plane_hexagonal(y, x, z, -w, d);
        insert_plane_hexagonal(x, z, y, -w, d);
        insert_plane_hexagonal(z, y, x, -w, d);
      }

      // Negating all four indices is inversion through the center.
      if (m_system == CrystalSystem.trigonal_ditrigonal_skalenoedrisch ||
          m_system == CrystalSystem.trigonal_trigonal_rhomboedrisch) {
        insert_plane_hexagonal(-x, -y, -z, -w, d);
        insert_plane_hexagonal(-z, -x, -y, -w, d);
        insert_plane_hexagonal(-y, -z, -x, -w, d);
      }

      // Keeping the in-plane indices but negating w is the horizontal mirror.
      if (m_system == CrystalSystem.trigonal_ditrigonal_dipyramidal ||
          m_system == CrystalSystem.trigonal_drigonal_dipyramidal) {
        insert_plane_hexagonal(x, y, z, -w, d);
        insert_plane_hexagonal(z, x, y, -w, d);
        insert_plane_hexagonal(y, z, x, -w, d);
      }
      if (m_system == CrystalSystem.trigonal_ditrigonal_dipyramidal) {
        insert_plane_hexagonal(-y, -x, -z, -w, d);
        insert_plane_hexagonal(-x, -z, -y, -w, d);
        insert_plane_hexagonal(-z, -y, -x, -w, d);
      }
    }

    // Orthorhombisch plane insertion.
    void insert_orthorhombisch(Vector3d n, double d)
    {
      // Each inserted face flips exactly two of the signs, which gives 4 faces.
      if (m_system == CrystalSystem.orthorhombisch_rhombisch_disphenoidisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, n.m_z, d);
        insert_plane(-n.m_x, n.m_y, -n.m_z, d);
        insert_plane(n.m_x, -n.m_y, -n.m_z, d);
      }
      else {
        // The z sign is kept and every x/y sign combination is used: 4 faces for the pyramidal
        // class, 8 with the -z set of the dipyramidal class.
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(n.m_x, -n.m_y, n.m_z, d);
        insert_plane(-n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, n.m_z, d);

        if (m_system == CrystalSystem.orthorhombisch_rhombisch_pyramidial) {
          return;
        }

        if (m_system == CrystalSystem.orthorhombisch_rhombisch_dipyramidial) {
          insert_plane(n.m_x, n.m_y, -n.m_z, d);
          insert_plane(n.m_x, -n.m_y, -n.m_z, d);
          insert_plane(-n.m_x, n.m_y, -n.m_z, d);
          insert_plane(-n.m_x, -n.m_y, -n.m_z, d);
        }
      }
    }

    // Tetragonal plane insertion.
    void insert_tetragonal(Vector3d n, double d)
    {
      // (x,y,z) → (y,-x,-z) is a 90° turn combined with a z flip, so 4 faces result.
      if (m_system == CrystalSystem.tetragonal_disphenoidisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, n.m_z, d);
        insert_plane(n.m_y, -n.m_x, -n.m_z, d);
        insert_plane(-n.m_y, n.m_x, -n.m_z, d);
      }
      else if (m_system == CrystalSystem.tetragonal_skalenoederisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, n.m_z, d);
        insert_plane(n.m_y, -n.m_x, -n.m_z, d);
        insert_plane(-n.m_y, n.m_x, -n.m_z, d);
        insert_plane(n.m_y, n.m_x, n.m_z, d);
        insert_plane(-n.m_y, -n.m_x, n.m_z, d);
        insert_plane(n.m_x, -n.m_y, -n.m_z, d);
        insert_plane(-n.m_x, n.m_y, -n.m_z, d);
      }
      else {
        // (x,y) → (-y,x) rotates by 90° about c, giving the 4 faces of the fourfold axis.
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, n.m_z, d);
        insert_plane(-n.m_y, n.m_x, n.m_z, d);
        insert_plane(n.m_y, -n.m_x, n.m_z, d);

        if (m_system == CrystalSystem.tetragonal_pyramidal) {
          return;
        }

        // Adds the faces turned over horizontal axes, with z negated, giving 8 faces in total.
        if (m_system == CrystalSystem.tetragonal_trapezoedrisch) {
          insert_plane(n.m_y, n.m_x, -n.m_z, d);
          insert_plane(-n.m_y, -n.m_x, -n.m_z, d);
          insert_plane(-n.m_x, n.m_y, -n.m_z, d);
          insert_plane(n.m_x, -n.m_y, -n.m_z, d);

          return;
        }

        // Vertical mirrors (sign flips and diagonal swaps of x and y with z kept) give 8 faces for
        // ditetragonal_pyramidal.
        if (m_system == CrystalSystem.tetragonal_ditetragonal_pyramidal ||
            m_system == CrystalSystem.tetragonal_ditetragonal_dipyramidal) {
          insert_plane(n.m_x, -n.m_y, n.m_z, d);
          insert_plane(-n.m_x, n.m_y, n.m_z, d);
          insert_plane(n.m_y, n.m_x, n.m_z, d);
          insert_plane(-n.m_y, -n.m_x, n.m_z, d);
        }
        // The lower -z copies bring dipyramidal to 8 faces and ditetragonal_dipyramidal to 16.
        if (m_system == CrystalSystem.tetragonal_dipyramidal ||
            m_system == CrystalSystem.tetragonal_ditetragonal_dipyramidal) {
          insert_plane(n.m_x, n.m_y, -n.m_z, d);
          insert_plane(-n.m_x, -n.m_y, -n.m_z, d);
          insert_plane(-n.m_y, n.m_x, -n.m_z, d);
          insert_plane(n.m_y, -n.m_x, -n.m_z, d);

          if (m_system == CrystalSystem.tetragonal_ditetragonal_dipyramidal) {
            insert_plane(n.m_x, -n.m_y, -n.m_z, d);
            insert_plane(-n.m_x, n.m_y, -n.m_z, d);
            insert_plane(n.m_y, n.m_x, -n.m_z, d);
            insert_plane(-n.m_y, -n.m_x, -n.m_z, d);
          }
        }
      }
    }

    // Monoklin plane insertion.
    void insert_monoklin(Vector3d n, double d)
    {
      // The b axis is the special one: prismatisch gives 4 faces, domatisch mirrors y for 2,
      // sphenoidisch turns about b for 2.
      if (m_system == CrystalSystem.monoklin_monoklin_prismatisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, n.m_y, -n.m_z, d);
        insert_plane(n.m_x, -n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, -n.m_z, d);
      }
      else if (m_system == CrystalSystem.monoklin_monoklin_domatisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(n.m_x, -n.m_y, n.m_z, d);
      }
      else if (m_system == CrystalSystem.monoklin_monoklin_sphenoidisch) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, n.m_y, -n.m_z, d);
      }
    }

    // Triklin plane insertion.
    void insert_triklin(Vector3d n, double d)
    {
      // pinakoidal adds the inverted face; pedial keeps only the single face.
      if (m_system == CrystalSystem.triklin_triklin_pinakoidal) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
        insert_plane(-n.m_x, -n.m_y, -n.m_z, d);
      }
      else if (m_system == CrystalSystem.triklin_triklin_pedial) {
        insert_plane(n.m_x, n.m_y, n.m_z, d);
      }
    }

    // Cubic plane insertion.
    void insert_kubisch(Vector3d n, double d)
    {
      // The six 3×3 permutation matrices each reorder the indices of n. Their determinant tells a
      // cyclic shift (+1: identity and the two three-cycles) from a single swap (−1: the three
      // transpositions).
      Matrix3x3 Sij = new Matrix3x3(
          new Vector3d(1.0, 0.0, 0.0),
          new Vector3d(0.0, 1.0, 0.0),
          new Vector3d(0.0, 0.0, 1.0));
      double det = Sij.determinante();

      // Cyclic permutations are always inserted. Swaps are inserted as they are only for
      // hexakisoktaederisch and hexakistetraederisch.
      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      // For gyroidisch a swap is inserted with n negated, which is a rotation rather than a
      // mirror. disdodekaederisch and tetraoidisch skip swaps altogether.
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      Sij = new Matrix3x3(
          new Vector3d(0.0, 1.0, 0.0),
          new Vector3d(1.0, 0.0, 0.0),
          new Vector3d(0.0, 0.0, 1.0));
      det = Sij.determinante();

      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      Sij = new Matrix3x3(
          new Vector3d(0.0, 0.0, 1.0),
          new Vector3d(0.0, 1.0, 0.0),
          new Vector3d(1.0, 0.0, 0.0));
      det = Sij.determinante();

      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      Sij = new Matrix3x3(
          new Vector3d(1.0, 0.0, 0.0),
          new Vector3d(0.0, 0.0, 1.0),
          new Vector3d(0.0, 1.0, 0.0));
      det = Sij.determinante();

      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      Sij = new Matrix3x3(
          new Vector3d(0.0, 0.0, 1.0),
          new Vector3d(1.0, 0.0, 0.0),
          new Vector3d(0.0, 1.0, 0.0));
      det = Sij.determinante();

      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      Sij = new Matrix3x3(
          new Vector3d(0.0, 1.0, 0.0),
          new Vector3d(0.0, 0.0, 1.0),
          new Vector3d(1.0, 0.0, 0.0));
      det = Sij.determinante();

      if (det > 0 || m_system == CrystalSystem.kubisch_hexakisoktaederisch || m_system == CrystalSystem.kubisch_hexakistetraederisch) {
        insert_plane(Sij * n, d);
      }
      if (det < 0 && m_system == CrystalSystem.kubisch_gyroidisch) {
        insert_plane(Sij * (((-1) * n)), d);
      }

      // These classes reinsert the existing faces under two 180° turns, diag(1,-1,-1) and
      // diag(-1,-1,1). The other two cubic classes use the three single-axis mirrors.
      if (m_system == CrystalSystem.kubisch_hexakistetraederisch ||
          m_system == CrystalSystem.kubisch_tetraoidisch ||
          m_system == CrystalSystem.kubisch_gyroidisch) {
        var Sij1 = new Matrix3x3(
            new Vector3d(1.0, 0.0, 0.0),
            new Vector3d(0.0, -1.0, 0.0),
            new Vector3d(0.0, 0.0, -1.0));
        // The turns act on whatever faces m_faces already holds, so they must run after the
        // permutation inserts above.
        insert_with_transformation(Sij1);

        var Sij2 = new Matrix3x3(
            new Vector3d(-1.0, 0.0, 0.0),
            new Vector3d(0.0, -1.0, 0.0),
            new Vector3d(0.0, 0.0, 1.0));
        insert_with_transformation(Sij2);
      }
      else {
        var Sij1 = new Matrix3x3(
            new Vector3d(1.0, 0.0, 0.0),
            new Vector3d(0.0, -1.0, 0.0),
            new Vector3d(0.0, 0.0, 1.0));
        insert_with_transformation(Sij1);

        var Sij2 = new Matrix3x3(
            new Vector3d(-1.0, 0.0, 0.0),
            new Vector3d(0.0, 1.0, 0.0),
            new Vector3d(0.0, 0.0, 1.0));
        insert_with_transformation(Sij2);

        var Sij3 = new Matrix3x3(
            new Vector3d(1.0, 0.0, 0.0),
            new Vector3d(0.0, 1.0, 0.0),
            new Vector3d(0.0, 0.0, -1.0));
        insert_with_transformation(Sij3);
      }
    }

    /// <summary>
    /// Axes are returned after scaling, so their lengths equal the stored a, b and c.
    /// </summary>
    public Vector3d get_axis_a()
    {
      return m_axis_a;
    }

    public Vector3d get_axis_b()
    {
      return m_axis_b;
    }

    public Vector3d get_axis_c()
    {
      return m_axis_c;
    }

    /// <summary>
    /// Zero vector unless the class is hexagonal or trigonal.
    /// </summary>
    public Vector3d get_axis_v()
    {
      return m_axis_v;
    }

    public double get_a()
    {
      return m_a;
    }
    public double get_b()
    {
      return m_b;
    }
    public double get_c()
    {
      return m_c;
    }

    /// <summary>
    /// Angles are kept in degrees, after the per-class overrides.
    /// </summary>
    public double get_alpha()
    {
      return m_alpha;
    }
    public double get_beta()
    {
      return m_beta;
    }
    public double get_gamma()
    {
      return m_gamma;
    }

    // Sets up the axes, lengths and angles according to the crystal system.
    bool set_axis_system(double a, double b, double c, bool prefer_a, bool prefer_b, bool prefer_c, double alpha, double beta, double gamma)
    {
      // May start with arbitrary axis.
      Vector3d xdir = new Vector3d(1.0, 0.0, 0.0);
      // a starts along x and c near z. The angles alone decide the final axes.
      Vector3d zdir = new Vector3d(0.0, 0.0, 1.0);
      bool constains_v = false;

      switch (m_system) {
        case CrystalSystem.kubisch_hexakisoktaederisch:
        case CrystalSystem.kubisch_hexakistetraederisch:
        case CrystalSystem.kubisch_disdodekaederisch:
        case CrystalSystem.kubisch_gyroidisch:
        case CrystalSystem.kubisch_tetraoidisch:
          // prefer_b wins over prefer_c, and otherwise a's length is used for all three axes.
          if (prefer_b) {
            a = b;
            c = b;
          }
          else if (prefer_c) {
            a = c;
            b = c;
          }
          else {
            b = a;
            c = a;
          }
          alpha = 90.0;
          beta = 90.0;
          gamma = 90.0;
          break;

        case CrystalSystem.hexagonal_dihexagonal_dipyramidal:
        case CrystalSystem.hexagonal_hexagonal_dipyramidal:
        case CrystalSystem.hexagonal_dihexagonal_pyramidial:
        case CrystalSystem.hexagonal_hexagonal_trapezoedrisch:
        case CrystalSystem.hexagonal_hexagonal_pyramidal:
        case CrystalSystem.trigonal_ditrigonal_skalenoedrisch:
        case CrystalSystem.trigonal_ditrigonal_dipyramidal:
        case CrystalSystem.trigonal_drigonal_dipyramidal:
        case CrystalSystem.trigonal_ditrigonal_pyramidal:
        case CrystalSystem.trigonal_trigonal_trapezoetrisch:
        case CrystalSystem.trigonal_trigonal_rhomboedrisch:
        case CrystalSystem.trigonal_trigonal_pyramidal:

          // a and b get equal length. c keeps its given value.
          if (prefer_b) {
            a = b;
          }
          else {
            b = a;
          }

          // The 120° between a and b is what makes the v axis fall at 120° to both.
          alpha = 90.0;
          beta = 90.0;
          gamma = 120.0;

          constains_v = true;
          break;

        case CrystalSystem.tetragonal_ditetragonal_dipyramidal:
        case CrystalSystem.tetragonal_dipyramidal:
        case CrystalSystem.tetragonal_ditetragonal_pyramidal:
        case CrystalSystem.tetragonal_trapezoedrisch:
        case CrystalSystem.tetragonal_pyramidal:
        case CrystalSystem.tetragonal_skalenoederisch:
        case CrystalSystem.tetragonal_disphenoidisch:
          // a and b get equal length with all right angles. c stays free.
          if (prefer_b) {
            a = b;
          }
          else {
            b = a;
          }
          alpha = 90.0;
          beta = 90.0;
          gamma = 90.0;
          break;

        case CrystalSystem.orthorhombisch_rhombisch_dipyramidial:
        case CrystalSystem.orthorhombisch_rhombisch_pyramidial:
        case CrystalSystem.orthorhombisch_rhombisch_disphenoidisch:
          // Only the angles are forced. All three lengths are kept.
          alpha = 90.0;
          beta = 90.0;
          gamma = 90.0;
          break;

        case CrystalSystem.monoklin_monoklin_prismatisch:
        case CrystalSystem.monoklin_monoklin_domatisch:
        case CrystalSystem.monoklin_monoklin_sphenoidisch:
          // Only beta may differ from 90°.
          alpha = 90.0;
          gamma = 90.0;
          break;

        // Triclinic keeps every given length and angle.
        case CrystalSystem.triklin_triklin_pinakoidal:
          break;

        case CrystalSystem.triklin_triklin_pedial:
          break;
      }

      // Convert.
      if (!cooridnate_system_angle(
          xdir,
          zdir,
          alpha / 180.0 * Math.PI,
          beta / 180.0 * Math.PI,
          gamma / 180.0 * Math.PI,
          out m_axis_a, out m_axis_b, out m_axis_c)) {
        // Unit axes are used when the requested angles give no valid axis set.
        m_axis_a = new Vector3d(1.0, 0.0, 0.0);
        m_axis_b = new Vector3d(0.0, 1.0, 0.0);
        m_axis_c = new Vector3d(0.0, 0.0, 1.0);
      }

      // c is not normalized here, because both the computed and the fallback c already have unit
      // length.
      m_axis_a.normalize();
      m_axis_b.normalize();

      if (constains_v) {
        // With unit a and b at 120°, |a+b| = 1. So v = -(a+b)/2, normalized, sits at 120° to each.
        m_axis_v = -0.5 * (m_axis_a + m_axis_b);
        m_axis_v.normalize();
      }
      else {
        m_axis_v = new Vector3d(0, 0, 0);
      }

      // Store length and angles.
      m_a = a;
      m_b = b;
      m_c = c;

      m_alpha = alpha;
      m_beta = beta;
      m_gamma = gamma;

      // Transform on length scale.
      m_axis_a = a * m_axis_a;
      m_axis_v = a * m_axis_v;
      m_axis_b = b * m_axis_b;
      m_axis_c = c * m_axis_c;

      return true;
    }

    public void add_plane_group(Vector3d n, double d)
    {
      // Any exception from the insert helpers is printed and swallowed. Faces inserted before the
      // failure stay in place.
      try {
        switch (m_system) {
          case CrystalSystem.kubisch_hexakisoktaederisch:
          case CrystalSystem.kubisch_gyroidisch:
          case CrystalSystem.kubisch_hexakistetraederisch:
          case CrystalSystem.kubisch_disdodekaederisch:
          case CrystalSystem.kubisch_tetraoidisch:
            insert_kubisch(n, d);
            break;

          case CrystalSystem.hexagonal_dihexagonal_dipyramidal:
          case CrystalSystem.hexagonal_hexagonal_dipyramidal:
          case CrystalSystem.hexagonal_dihexagonal_pyramidial:
          case CrystalSystem.hexagonal_hexagonal_trapezoedrisch:
          case CrystalSystem.hexagonal_hexagonal_pyramidal:
            insert_hexagonal(n, d);
            break;

          case CrystalSystem.trigonal_ditrigonal_skalenoedrisch:
          case CrystalSystem.trigonal_ditrigonal_dipyramidal:
          case CrystalSystem.trigonal_drigonal_dipyramidal:
          case CrystalSystem.trigonal_ditrigonal_pyramidal:
          case CrystalSystem.trigonal_trigonal_trapezoetrisch:
          case CrystalSystem.trigonal_trigonal_rhomboedrisch:
          case CrystalSystem.trigonal_trigonal_pyramidal:
            insert_trigonal(n, d);
            break;

          case CrystalSystem.tetragonal_ditetragonal_dipyramidal:
          case CrystalSystem.tetragonal_dipyramidal:
          case CrystalSystem.tetragonal_ditetragonal_pyramidal:
          case CrystalSystem.tetragonal_trapezoedrisch:
          case CrystalSystem.tetragonal_skalenoederisch:
          case CrystalSystem.tetragonal_pyramidal:
          case CrystalSystem.tetragonal_disphenoidisch:
            insert_tetragonal(n, d);
            break;

          case CrystalSystem.orthorhombisch_rhombisch_dipyramidial:
          case CrystalSystem.orthorhombisch_rhombisch_pyramidial:
          case CrystalSystem.orthorhombisch_rhombisch_disphenoidisch:
            insert_orthorhombisch(n, d);
            break;

          case CrystalSystem.monoklin_monoklin_prismatisch:
          case CrystalSystem.monoklin_monoklin_domatisch:
          case CrystalSystem.monoklin_monoklin_sphenoidisch:
            insert_monoklin(n, d);
            break;

          case CrystalSystem.triklin_triklin_pinakoidal:
          case CrystalSystem.triklin_triklin_pedial:
            insert_triklin(n, d);
            break;
        }
      }
      catch (Exception e) {
        Console.WriteLine(e.ToString());
      }
    }
  }
}

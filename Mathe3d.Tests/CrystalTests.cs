/*
 * Tests that drive Crystal the way the window does: add one plane group per face form, then call
 * genrate_from_planes_with_cuttings, and only after that read faces, polygons and edges.
 * CrystalTests checks several jobs against known bodies such as a cube, a hexagonal prism, an
 * octahedron and a truncated cube: the cell each class sets, angles and lengths, picking, moving a
 * face and an OFF round trip. RuleTests checks the pieces those jobs rest on: how a plane cuts a
 * segment, how many faces a symmetry class makes, and the case where the planes leave no body.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Mathe3d;
using Xunit;

namespace Mathe3d.Tests
{
  // The jobs of the window, through the library as CrystalWindow joins it.
  public class CrystalTests
  {
    /// <summary>
    /// Tolerance for comparing coordinates of generated corners.
    /// </summary>
    const double tol = 1e-9;

    // As update_crystal: a crystal of the class, one add_plane_group per face form, then generation.
    static Crystal build(CrystalSystem system, params double[][] forms)
    {
      // Every class is built with the same cell arguments, so only the class and the face forms
      // vary between tests.
      var crystal = new Crystal(system, 1, 1, 1, true, false, false, 90, 90, 90);
      foreach (double[] f in forms) {
        // Each form row holds a face direction in its first three entries and the distance passed
        // to add_plane_group in the fourth.
        crystal.add_plane_group(new Vector3d(f[0], f[1], f[2]), f[3]);
      }
      // Generation returns false when no body remains, so a bad form makes build fail here rather
      // than later.
      Assert.True(crystal.genrate_from_planes_with_cuttings());
      return crystal;
    }

    static Crystal cube()
    {
      // Form (1,0,0) at distance 2 in the full cubic class gives the six faces at ±2, so every
      // corner is (±2, ±2, ±2).
      return build(CrystalSystem.kubisch_hexakisoktaederisch, new[] { 1.0, 0, 0, 2 });
    }

    static Konvex.Face face_with_normal(Konvex konvex, Vector3d n)
    {
      // Single throws on zero or several matches, so it also checks that the normal occurs once.
      return konvex.m_faces.Single(f => f.m_plane.n().eq_tol(n, 1e-9));
    }

    [Fact]
    public void crystal_from_class_and_face_forms()
    {
      Crystal c = cube();
      Assert.Equal(6, c.m_faces.Count);
      // Each edge is listed once, because generate_edges adds it only from the face with the
      // smaller id.
      Assert.Equal(12, c.m_edges.Count);
      foreach (Konvex.Face f in c.m_faces) {
        Assert.Equal(4, f.m_points.Length);
        Assert.All(f.m_points, p => Assert.True(new[] { p.m_x, p.m_y, p.m_z }.All(x => Math.Abs(Math.Abs(x) - 2) < tol)));
      }

      // Six side faces from (1,0,0) plus top and bottom from (0,0,1) make 8 faces, with 6 vertical
      // edges and 12 around the two hexagons.
      Crystal prism = build(CrystalSystem.hexagonal_dihexagonal_dipyramidal, new[] { 1.0, 0, 0, 1 }, new[] { 0, 0, 1.0, 1 });
      Assert.Equal(8, prism.m_faces.Count);
      Assert.Equal(18, prism.m_edges.Count);
    }

    [Fact]
    public void class_fixes_the_cell()
    {
      var cubic = new Crystal(CrystalSystem.kubisch_disdodekaederisch, 1, 3, 2, false, true, false, 80, 70, 60);
      // The cubic class replaces the given lengths and angles: the test expects a = b = c = 3 and
      // all angles 90.
      Assert.Equal(new[] { 3.0, 3, 3, 90, 90, 90 }, new[] { cubic.get_a(), cubic.get_b(), cubic.get_c(), cubic.get_alpha(), cubic.get_beta(), cubic.get_gamma() });
      Assert.True(cubic.get_axis_v().length() == 0);

      var hex = new Crystal(CrystalSystem.hexagonal_hexagonal_pyramidal, 2, 1, 3, true, false, false, 90, 90, 90);
      Assert.Equal(120, hex.get_gamma());
      // (-1, √3, 0) has length 2 and lies 120° from the x axis.
      Assert.True(hex.get_axis_b().eq_tol(new Vector3d(-1, Math.Sqrt(3), 0), 1e-9));
      Assert.True(hex.get_axis_v().eq_tol(new Vector3d(-1, -Math.Sqrt(3), 0), 1e-9));

      // Monoclinic keeps beta: axis c is found by cutting two planes and the unit sphere.
      var mono = new Crystal(CrystalSystem.monoklin_monoklin_prismatisch, 1, 1, 1, true, false, false, 60, 100, 50);
      Vector3d a = mono.get_axis_a(), c = mono.get_axis_c();
      // The angle between a and c comes from their dot product over their lengths, in degrees.
      Assert.Equal(100, Math.Acos(a * c / (a.length() * c.length())) * 180 / Math.PI, 6);
      Assert.Equal(90, mono.get_gamma());
    }

    [Fact]
    public void measures_the_window_shows()
    {
      Crystal c = cube();
      Konvex.Edge edge = c.m_edges[0];
      // Neighbouring cube faces are perpendicular, so their normals' dot product is 0, and each
      // edge runs from -2 to 2.
      Assert.Equal(0, edge.face1().m_plane.n() * edge.face2().m_plane.n(), 9);
      Assert.Equal(4, (edge.end() - edge.begin()).length(), 9);

      Crystal octahedron = build(CrystalSystem.kubisch_hexakisoktaederisch, new[] { 1.0, 1, 1, 1 });
      Assert.Equal(8, octahedron.m_faces.Count);
      Assert.Equal(12, octahedron.m_edges.Count);
      foreach (Konvex.Edge e in octahedron.m_edges) {
        // Neighbouring octahedron normals have dot product 1/3, and acos(1/3) ≈ 70.53°.
        Assert.Equal(70.53, Math.Acos(e.face1().m_plane.n() * e.face2().m_plane.n()) * 180 / Math.PI, 2);
        Assert.Equal(Math.Sqrt(2), (e.end() - e.begin()).length(), 9);
        Assert.True(e.face1().id() < e.face2().id());
        // begin→end follows face1's polygon, and the same side runs the other way in face2, since
        // both polygons run counter-clockwise seen from outside.
        Assert.Equal(1, e.face1().orientation(e.begin(), e.end()));
        Assert.Equal(-1, e.face2().orientation(e.begin(), e.end()));
      }
      Konvex.Face face = octahedron.m_faces[0];
      // A segment that is no side of the polygon gives 0.
      Assert.Equal(0, face.orientation(face.m_points[0], face.m_points[0] + new Vector3d(0, 0, 5)));
    }

    [Fact]
    public void picking_faces_and_edges()
    {
      Crystal c = cube();
      // (2, 0.3, -1.1) lies on the plane x = 2, at distance 0, so that face is nearest.
      Assert.Same(face_with_normal(c, new Vector3d(1, 0, 0)), c.find_face(new Point3d(2, 0.3, -1.1)));

      // The edge on x = 2, y = 2 is √0.0002 ≈ 0.014 away, within 0.025.
      Konvex.Edge edge = c.find_edge(new Point3d(2.01, 1.99, 0.5), 0.025);
      Assert.NotNull(edge);
      Assert.True(new Vector3d(1, 1, 0).eq_tol(edge.face1().m_plane.n() + edge.face2().m_plane.n(), 1e-9));
      // (2, 1.9, 0.5) lies 0.1 from that edge, so no edge is found.
      Assert.Null(c.find_edge(new Point3d(2, 1.9, 0.5), 0.025));

      // The window finds the edge again in a rebuilt crystal by the ids of its faces.
      Crystal rebuilt = cube();
      // Two builds from the same forms give the same face-id pairs in the same order.
      Assert.Equal(c.m_edges.Select(e => (e.face1().id(), e.face2().id())), rebuilt.m_edges.Select(e => (e.face1().id(), e.face2().id())));
    }

    [Fact]
    public void moving_a_face()
    {
      var c = new Crystal(CrystalSystem.kubisch_hexakisoktaederisch, 1, 1, 1, true, false, false, 90, 90, 90);
      c.add_plane_group(new Vector3d(1, 0, 0), 2);
      Konvex.Face face = face_with_normal(c, new Vector3d(1, 0, 0));
      // Faces exist after add_plane_group, so one can be moved before generation.
      c.set_plane(face.id(), face.m_plane.n(), 3);

      Assert.True(c.genrate_from_planes_with_cuttings());
      // Generation keeps the Face objects and only replaces m_points, so the reference taken
      // earlier shows the new polygon.
      Assert.All(face.m_points, p => Assert.Equal(3, p.m_x, 9));
      // With the x face moved to 3 the body spans -2..3 in x, so the longest edge is 5.
      Assert.Equal(5, c.m_edges.Max(e => (e.end() - e.begin()).length()), 9);
    }

    [Fact]
    public void off_save_and_load()
    {
      string file = Path.GetTempFileName();
      CultureInfo culture = CultureInfo.CurrentCulture;
      try {
        // A German Windows writes a decimal comma unless the file is written invariantly.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The (1,1,1) planes cut off the cube's corners: 6 octagons and 8 triangles, with 24
        // corners and 36 edges.
        Crystal c = build(CrystalSystem.kubisch_hexakisoktaederisch, new[] { 1.0, 0, 0, 2 }, new[] { 1.0, 1, 1, 2.5 });
        c.save_OFF(file);
        // Carriage returns are removed because WriteLine ends lines with the platform newline.
        Assert.StartsWith("OFF\n24 14 36\n", File.ReadAllText(file).Replace("\r", ""));

        // load_OFF replaces the faces, so the class of the loading crystal does not matter here.
        var loaded = new Crystal(CrystalSystem.triklin_triklin_pedial, 1, 1, 1, true, false, false, 90, 90, 90);
        loaded.load_OFF(file);
        Assert.Equal(c.m_faces.Count, loaded.m_faces.Count);
        for (int i = 0; i < c.m_faces.Count; i++) {
          // Loaded normals are recomputed from each polygon's first three corners, so they match
          // only if the corner order was kept.
          Assert.True(c.m_faces[i].m_plane.n().eq_tol(loaded.m_faces[i].m_plane.n(), 1e-9));
          Assert.Equal(c.m_faces[i].m_points.Length, loaded.m_faces[i].m_points.Length);
          Assert.All(c.m_faces[i].m_points.Zip(loaded.m_faces[i].m_points), pair => Assert.True(pair.First.eq_tol(pair.Second, 1e-9)));
        }
        Assert.Equal(c.m_edges.Select(e => (e.face1().id(), e.face2().id())), loaded.m_edges.Select(e => (e.face1().id(), e.face2().id())));

        File.WriteAllText(file, "ply\nformat ascii 1.0\n");
        // A first token other than OFF throws FormatException.
        Assert.ThrowsAny<Exception>(() => loaded.load_OFF(file));
        File.WriteAllText(file, "OFF\n8 6 12\n0 0 0\n");
        // The header promises 8 vertices but gives one, so reading runs past the tokens and
        // throws.
        Assert.ThrowsAny<Exception>(() => loaded.load_OFF(file));
      }
      finally {
        // Restores the culture even when an assert fails.
        CultureInfo.CurrentCulture = culture;
        File.Delete(file);
      }
    }
  }

  // The rules the jobs rest on.
  public class RuleTests
  {
    [Fact]
    public void cut_edge_states()
    {
      var plane = new Plane(new Vector3d(1, 0, 0), 1);
      var p = new Point3d();

      // The end (1,5,0) lies exactly on x = 1 and nothing is outside, so the state is None.
      Assert.Equal(CutEdgeState.None, new CutEdge3d(new Point3d(0, 0, 0), new Point3d(1, 5, 0)).cut_with_plane(plane, ref p));
      Assert.Equal(CutEdgeState.CutAway, new CutEdge3d(new Point3d(2, 0, 0), new Point3d(3, 1, 0)).cut_with_plane(plane, ref p));

      var edge = new CutEdge3d(new Point3d(3, 2, 0), new Point3d(-1, 0, 0));
      // The segment crosses x = 1 halfway, at (1,1,0); the outside begin is replaced by that
      // point.
      Assert.Equal(CutEdgeState.Cut, edge.cut_with_plane(plane, ref p));
      Assert.True(p.eq_tol(new Point3d(1, 1, 0), 1e-12));
      Assert.True(edge.begin().eq_tol(p, 1e-12));
      Assert.True(edge.end().eq_tol(new Point3d(-1, 0, 0), 1e-12));
    }

    [Fact]
    public void symmetry_counts()
    {
      var full = new Crystal(CrystalSystem.kubisch_hexakisoktaederisch, 1, 1, 1, true, false, false, 90, 90, 90);
      full.add_plane_group(new Vector3d(1, 2, 3), 1);
      // A general form in the full cubic class gives 48 faces; the class in the next case is
      // expected to give half as many.
      Assert.Equal(48, full.m_faces.Count);

      var gyroid = new Crystal(CrystalSystem.kubisch_gyroidisch, 1, 1, 1, true, false, false, 90, 90, 90);
      gyroid.add_plane_group(new Vector3d(1, 2, 3), 1);
      Assert.Equal(24, gyroid.m_faces.Count);

      // A class's faces lie among those of a class that holds its symmetry: 3 in -3, 2 (about b) in 2/m.
      foreach (var (sub, super, count) in new[] {
          (CrystalSystem.trigonal_trigonal_pyramidal, CrystalSystem.trigonal_trigonal_rhomboedrisch, 3),
          (CrystalSystem.monoklin_monoklin_sphenoidisch, CrystalSystem.monoklin_monoklin_prismatisch, 2) }) {
        var part = new Crystal(sub, 1, 1, 2, true, false, false, 90, 100, 120);
        part.add_plane_group(new Vector3d(1, 2, 3), 1);
        var whole = new Crystal(super, 1, 1, 2, true, false, false, 90, 100, 120);
        whole.add_plane_group(new Vector3d(1, 2, 3), 1);

        Assert.Equal(count, part.m_faces.Count);
        // Each face normal of the smaller class must occur among those of the larger one.
        Assert.All(part.m_faces, f => Assert.Contains(whole.m_faces, g => g.m_plane.n().eq_tol(f.m_plane.n(), 1e-9)));
      }
    }

    [Fact]
    public void planes_that_leave_no_body()
    {
      var c = new Crystal(CrystalSystem.kubisch_hexakisoktaederisch, 1, 1, 1, true, false, false, 90, 90, 90);
      // With distance -1 the ±x faces demand x ≤ -1 and x ≥ 1 at once, so nothing is left and
      // every polygon is cleared.
      c.add_plane_group(new Vector3d(1, 0, 0), -1);
      Assert.False(c.genrate_from_planes_with_cuttings());
      Assert.All(c.m_faces, f => Assert.Empty(f.m_points));
    }
  }
}

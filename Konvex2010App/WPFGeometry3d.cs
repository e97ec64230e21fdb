/*
 * Builds the WPF 3D scene for a convex crystal. One root ModelVisual3D holds child groups for the
 * coordinate axes, back faces, front faces and edges, and each group is emptied and refilled by
 * its own draw method. draw3d_faces fans each polygon into triangles, sorts them into meshes for
 * plain, selected and highlighted faces, and picks materials from a transparency byte.
 * draw3d_edges turns each edge into two crossed thin quads, also split into plain, selected and
 * highlighted meshes, and draw3d_coord_sys draws the axes with the same quad helper. Both
 * selection-aware methods overwrite matching entries in the caller's selection list with the
 * freshly generated objects that carry the same ids.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using Mathe3d;

namespace Konvex2010App
{
    internal class WPFGeometry3d
    {
        //  Basismodel auf das alle Geometrien aufgebaut werden.
        public ModelVisual3D m_model;

        //  Rückseiten.
        private ModelVisual3D m_model_backfaces;

        //  Vorderseiten.
        private ModelVisual3D m_model_frontfaces;

        //  Alle Kanten des Kristalls.
        private ModelVisual3D m_model_edges;

        /// <summary>
        /// Holds the axis strips. draw3d_coord_sys empties it on every call, even when the axes are
        /// hidden.
        /// </summary>
        private ModelVisual3D m_coord_sys;

        //  Material, welches die Flächen spiegelglänzend machen.
        private Material m_specular_material = new SpecularMaterial(new SolidColorBrush(Colors.Gray), 40);

        /// <summary>
        /// Children are added as axes, back faces, front faces, edges. WPF renders sibling visuals
        /// in this order, so translucent back faces are drawn before the front faces that are seen
        /// over them.
        /// </summary>
        public WPFGeometry3d()
        {
            m_model = new ModelVisual3D();

            m_model_backfaces = new ModelVisual3D();
            m_model_frontfaces = new ModelVisual3D();
            m_model_edges = new ModelVisual3D();
            m_coord_sys = new ModelVisual3D();

            m_model.Children.Add(m_coord_sys);
            m_model.Children.Add(m_model_backfaces);
            m_model.Children.Add(m_model_frontfaces);
            m_model.Children.Add(m_model_edges);
        }

        /// <summary>
        /// Appends two quads along begin–end to the mesh: a flat strip facing normal and a second
        /// strip at right angles to it, both width wide. itriangle is the running vertex index and
        /// must equal Positions.Count on entry. Each call adds 8 positions and 12 indices; starting
        /// at 0, the first quad yields triangles (0,1,2) and (3,0,2), and itriangle ends at 8.
        /// </summary>
        private static void draw3d_edge(Point3D begin, Point3D end, Vector3D normal, double width, MeshGeometry3D triangleMesh, ref int itriangle)
        {
            normal.Normalize();

            Vector3D norm = end - begin;
            norm.Normalize();

            // off is perpendicular to both the edge direction and the normal, so begin±off and
            // end±off span a ribbon lying across the surface.
            Vector3D off = Vector3D.CrossProduct(norm, normal) * width * 0.5;
            // Both ends are lifted 0.001 along the unit normal, so the strip lies just in front of
            // the surface it runs along rather than exactly in it.
            begin += 0.001 * normal;
            end += 0.001 * normal;
            triangleMesh.Positions.Add(begin - off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(begin + off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(end + off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(end - off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);

            // Reusing indices itriangle-4 and itriangle-2 closes the quad as its second triangle,
            // without adding more positions.
            triangleMesh.TriangleIndices.Add(itriangle - 4);
            triangleMesh.TriangleIndices.Add(itriangle - 2);

            // Second quad: the same four-point pattern offset along the normal instead, giving a
            // strip at right angles to the first, so the edge keeps visible width when seen
            // edge-on.
            off = normal * width * 0.5;
            triangleMesh.Positions.Add(begin - off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(begin + off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(end + off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.Positions.Add(end - off);
            triangleMesh.TriangleIndices.Add(itriangle); ++itriangle;
            triangleMesh.Normals.Add(normal);
            triangleMesh.TriangleIndices.Add(itriangle - 4);
            triangleMesh.TriangleIndices.Add(itriangle - 2);
        }

        /// <summary>
        /// Builds one standalone strip in a new mesh starting at index 0. The colour serves as both
        /// diffuse and emissive material, and the same group is the BackMaterial, so both sides
        /// look alike.
        /// </summary>
        public static GeometryModel3D draw3d_edge(Point3D begin, Point3D end, Vector3D normal, double width, System.Windows.Media.Color color)
        {
            MeshGeometry3D triangleMesh = new MeshGeometry3D();
            int itriangle = 0;
            draw3d_edge(begin, end, normal, width, triangleMesh, ref itriangle);
            MaterialGroup myMaterialGroup = new MaterialGroup();
            Material myMaterial = new DiffuseMaterial(new SolidColorBrush(color));
            myMaterialGroup.Children.Add(myMaterial); //  Das Haupt-Material der Fläche.
            Material myEmissiveMaterial = new EmissiveMaterial(new SolidColorBrush(color));
            myMaterialGroup.Children.Add(myEmissiveMaterial); //  Die Fläche muss selbst leuchten, um auf der Rückseite den selben Eindruck zu machen.

            GeometryModel3D myGeometryModel = new GeometryModel3D(triangleMesh, myMaterialGroup);
            myGeometryModel.BackMaterial = myMaterialGroup;

            return myGeometryModel;
        }

        /// <summary>
        /// Rebuilds the front and back face visuals from crystal.m_faces and always returns true.
        /// transparency is the alpha of the unselected face colour; 255 means opaque.
        /// </summary>
        public bool draw3d_faces(Crystal crystal, List<Konvex.Face> selected_faces, Konvex.Face highlighted_face, byte transparency)
        {
            m_model_frontfaces.Children.Clear();
            m_model_backfaces.Children.Clear();

            //  Beschreibt die nicht ausgewaehlten Dreiecke des Wuerfels.
            MeshGeometry3D triangleMesh = new MeshGeometry3D();
            //  Beschreibt die ausgewaehlten Dreiecke des Wuerfels.
            MeshGeometry3D triangleMesh2 = new MeshGeometry3D();
            //  Beschreibt eine zu markierende Dreiecksflaeche.
            MeshGeometry3D triangleMesh3 = new MeshGeometry3D();

            int itriangle = 0;
            int itriangle2 = 0;
            int itriangle3 = 0;

            foreach (Konvex.Face face in crystal.m_faces)
            {
                // Faces with fewer than three points have no area and are skipped, so they can
                // never be matched as highlighted or selected.
                if (face.m_points.GetLength(0) >= 3)
                {

                    bool mark_high = false;
                    if (highlighted_face != null)
                    {
                        // Matching is by id because the crystal's faces can be different objects
                        // from those the caller holds. Reassigning highlighted_face changes only
                        // the local parameter.
                        if (highlighted_face.id() == face.id())
                        {
                            mark_high = true;
                            highlighted_face = face;
                        }
                    }

                    bool is_selected = false;
                    // Every selected entry with this id is replaced in place by the current face
                    // object. The loop does not stop at the first match, so duplicate ids are all
                    // replaced.
                    for (int j = 0; j < selected_faces.Count; ++j)
                    {
                        if (selected_faces[j].id() == face.id())
                        {
                            selected_faces[j] = face;
                            is_selected = true;
                        }
                    }

                    //  Markiere die zu markierende Fläche.
                    if (mark_high)
                    { 
                        // The highlighted face goes into this extra mesh in addition to its plain
                        // or selected mesh, so the orange overlay is drawn over a second copy.
                        add_face(face, triangleMesh3, ref itriangle3);
                    }
                    
                    if (!is_selected)
                    {
                        add_face(face, triangleMesh, ref itriangle);
                    }
                    else
                    {
                        add_face(face, triangleMesh2, ref itriangle2);
                    }
                }
            }

            // Alpha 0 makes this emissive brush fully transparent. It is used on whichever side of
            // a visual should add no colour.
            Color mathColor = Colors.DarkKhaki;
            mathColor.A = 0;

            Material math_nonselectedEmissiveMaterial = new EmissiveMaterial(new SolidColorBrush(mathColor));

            mathColor = Colors.DarkKhaki;
            mathColor.A = transparency;

            MaterialGroup nonselected_mathgroup = new MaterialGroup();

            Material normal_Material = new DiffuseMaterial(new SolidColorBrush(mathColor)); 
            nonselected_mathgroup.Children.Add(normal_Material);
            nonselected_mathgroup.Children.Add(m_specular_material);

            Material selected_normalmat = new DiffuseMaterial(new SolidColorBrush(Colors.Red));
            Material selected_overlapmat = new DiffuseMaterial(new SolidColorBrush(Colors.Red));
            //  Nur wenn eine Transparente Fläche im Spiel ist, werden die Rückseiten gezeichnet.
            if (transparency != 255)
            {
                // Back visuals show only the inner side: their front material is the invisible
                // emissive one, and the colour is the BackMaterial. They are skipped when
                // transparency is 255 because opaque faces hide them.
                ModelVisual3D nonselected_backmeshvisual = new ModelVisual3D();
                GeometryModel3D nonselected_backmesh = new GeometryModel3D(triangleMesh, math_nonselectedEmissiveMaterial);
                nonselected_backmesh.BackMaterial = nonselected_mathgroup;
                nonselected_backmeshvisual.Content = nonselected_backmesh;
                m_model_backfaces.Children.Add(nonselected_backmeshvisual);

                ModelVisual3D selected_backmeshvisual = new ModelVisual3D();
                GeometryModel3D selected_backmesh = new GeometryModel3D(triangleMesh2, math_nonselectedEmissiveMaterial);
                selected_backmesh.BackMaterial = selected_normalmat;
                selected_backmeshvisual.Content = selected_backmesh;
                m_model_backfaces.Children.Add(selected_backmeshvisual);
            }

            // Front visuals do the reverse, with the coloured material in front and the invisible
            // one behind, so each side of a triangle is painted by one visual only.
            ModelVisual3D nonselected_frontmmeshvisual = new ModelVisual3D();
            GeometryModel3D nonselected_frontmesh = new GeometryModel3D(triangleMesh, nonselected_mathgroup);
            nonselected_frontmesh.BackMaterial = math_nonselectedEmissiveMaterial;
            nonselected_frontmmeshvisual.Content = nonselected_frontmesh;
            m_model_frontfaces.Children.Add(nonselected_frontmmeshvisual);

            ModelVisual3D selected_frontmmeshvisual = new ModelVisual3D();
            GeometryModel3D selected_frontmmesh = new GeometryModel3D(triangleMesh2, selected_overlapmat);
            selected_frontmmesh.BackMaterial = math_nonselectedEmissiveMaterial;
            selected_frontmmeshvisual.Content = selected_frontmmesh;
            m_model_frontfaces.Children.Add(selected_frontmmeshvisual);

            // Highlight overlay in orange at alpha 150, with no BackMaterial, so it shows only
            // from the front.
            Color markcolor = Colors.Orange;
            markcolor.A = 150;

            GeometryModel3D markmesh = new GeometryModel3D(triangleMesh3, new DiffuseMaterial(new SolidColorBrush(markcolor)));
            ModelVisual3D markmeshvisual = new ModelVisual3D();
            markmeshvisual.Content = markmesh;
            m_model_frontfaces.Children.Add(markmeshvisual);

            return true;
        }

        /// <summary>
        /// Draws axes a, b and c from the origin, using the crystal's axis vectors as lengths, and
        /// adds v only when it is longer than 1e-7. The strip normal is c for a and b, and a for c
        /// and v, giving each strip a direction other than its own. size_edges is the strip width.
        /// </summary>
        public void draw3d_coord_sys(Crystal crystal, bool show_coord_sys, double size_edges)
        {
            m_coord_sys.Children.Clear();
            if (!show_coord_sys)
                return;

            Point3D begin = new Point3D(0, 0, 0);
            Vector3D a = new Vector3D(crystal.get_axis_a().m_x, crystal.get_axis_a().m_y, crystal.get_axis_a().m_z);
            Vector3D b = new Vector3D(crystal.get_axis_b().m_x, crystal.get_axis_b().m_y, crystal.get_axis_b().m_z);
            Vector3D c = new Vector3D(crystal.get_axis_c().m_x, crystal.get_axis_c().m_y, crystal.get_axis_c().m_z);
            Vector3D v = new Vector3D(crystal.get_axis_v().m_x, crystal.get_axis_v().m_y, crystal.get_axis_v().m_z);

            GeometryModel3D model_a = draw3d_edge(begin, begin + a, c, size_edges, Colors.Red);
            GeometryModel3D model_b = draw3d_edge(begin, begin + b, c, size_edges, Colors.Green);
            GeometryModel3D model_c = draw3d_edge(begin, begin + c, a, size_edges, Colors.Yellow);

            ModelVisual3D mv = new ModelVisual3D();
            mv.Content = model_a;
            m_coord_sys.Children.Add(mv);

            mv = new ModelVisual3D();
            mv.Content = model_b;
            m_coord_sys.Children.Add(mv);

            mv = new ModelVisual3D();
            mv.Content = model_c;
            m_coord_sys.Children.Add(mv);

            if (v.Length > 0.0000001)
            {
                GeometryModel3D model_v = draw3d_edge(begin, begin + v, a, size_edges, Colors.Turquoise);
                mv = new ModelVisual3D();
                mv.Content = model_v;
                m_coord_sys.Children.Add(mv);
            }
        }

        /// <summary>
        /// Rebuilds the edge visuals from crystal.generate_edges() and always returns true. A
        /// size_edges of zero or below only clears the existing edges.
        /// </summary>
        public bool draw3d_edges(Crystal crystal, List<Konvex.Edge> selected_edges, Konvex.Edge edge_highlighted, double size_edges)
        {
            m_model_edges.Children.Clear();

            if (size_edges <= 0)
                return true;           
            
            List<Konvex.Edge> edges = crystal.generate_edges();

            //  Beschreibt die nicht ausgewaehlten Kanten des Wuerfels.
            MeshGeometry3D triangleMesh = new MeshGeometry3D();
            //  Beschreibt die ausgewaehlten Kanten des Wuerfels.
            MeshGeometry3D triangleMesh2 = new MeshGeometry3D();
            //  Beschreibt eine zu markierende Kante.
            MeshGeometry3D triangleMesh3 = new MeshGeometry3D();
            
            //  Index für triangleMesh.TriangleIndices.
            int itriangle = 0;
            //  Index für triangleMesh2.TriangleIndices.
            int itriangle2 = 0;
            //  Index für triangleMesh3.TriangleIndices.
            int itriangle3 = 0;


            foreach (Konvex.Edge edge in edges)
            {
                // Edges need both neighbouring faces, because the pair of face ids identifies an
                // edge in the matching below.
                if (edge.face1() == null || edge.face2() == null)
                    continue;

                // The sum of the two face normals points between the faces; for example,
                // (1,0,0)+(0,1,0) gives (1,1,0). The strip is laid along this bisecting direction.
                Vector3d normal = edge.face1().m_plane.n() + edge.face2().m_plane.n();
                // Normale der Kante.
                Vector3D tnormal = new Vector3D(normal.m_x, normal.m_y, normal.m_z);
                // Endpunkte der Kante.
                Point3D tbegin = new Point3D(edge.begin().m_x, edge.begin().m_y, edge.begin().m_z);
                Point3D tend = new Point3D(edge.end().m_x, edge.end().m_y, edge.end().m_z);

                // Checked before draw3d_edge, which would otherwise normalise a zero-length
                // direction.
                if (edge.begin().eq_tol(edge.end(), 0.0000001))
                    continue;   // Ignoriere die Kante, da Anfang und Endpunkt auf einander liegen.
                
                bool mark_edge = false;

                // An edge matches only when face1 and face2 have the same ids in the same order;
                // the swapped pair does not match.
                if( edge_highlighted != null &&           //  Eine Kante ist Selektiert.
                    edge_highlighted.face1().id() == edge.face1().id() &&     //        Beide Kanten sind gleich.
                    edge_highlighted.face2().id() == edge.face2().id()        ){

                        edge_highlighted = edge;
                        mark_edge = true;
                }
                

                //   Markiere alle Kanten, welche ausgewählte Kanten sind.        
                bool is_selected = false;

                // Selected entries that match are replaced in the caller's list by the current
                // edge object, as in draw3d_faces.
                for (int j = 0; j < selected_edges.Count; ++j)
                {
                    if (selected_edges[j].face1() != null && selected_edges[j].face2() != null)
                    {
                        if (selected_edges[j].face1().id() == edge.face1().id() &&
                        selected_edges[j].face2().id() == edge.face2().id())
                        {
                            is_selected = true;
                            selected_edges[j] = edge;
                        }
                    }

                }

                // Already guaranteed by the early return above.
                if (size_edges > 0)
                {
                    // Like faces, a highlighted edge is drawn once more in the overlay mesh, on
                    // top of its plain or selected strip.
                    if (mark_edge)
                    { 
                        draw3d_edge(tbegin, tend, tnormal, size_edges, triangleMesh3, ref itriangle3);
                    }

                    if (!is_selected)
                    {
                        draw3d_edge(tbegin, tend, tnormal, size_edges, triangleMesh, ref itriangle);
                    }
                    else
                    {
                        draw3d_edge(tbegin, tend, tnormal, size_edges, triangleMesh2, ref itriangle2);
                    }

                }

            }

            // Plain edges are blue and selected edges green. Each colour is both diffuse and
            // emissive and also serves as the back material, so strips look the same from either
            // side.
            MaterialGroup myMaterialGroup = new MaterialGroup();
            Material myMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Blue));
            myMaterialGroup.Children.Add(myMaterial); //  Das Haupt-Material der Fläche.
            Material myEmissiveMaterial = new EmissiveMaterial(new SolidColorBrush(Colors.Blue));
            myMaterialGroup.Children.Add(myEmissiveMaterial); //  Die Fläche muss selbst leuchten, um auf der Rückseite den selben Eindruck zu machen.

            GeometryModel3D myGeometryModel = new GeometryModel3D(triangleMesh, myMaterialGroup);
            myGeometryModel.BackMaterial = myMaterialGroup;
            ModelVisual3D model = new ModelVisual3D();
            model.Content = myGeometryModel;
            m_model_edges.Children.Add(model);



            MaterialGroup myMaterialGroup2 = new MaterialGroup();
            myMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Green));
            myMaterialGroup2.Children.Add(myMaterial); //  Das Haupt-Material der Fläche.
            myEmissiveMaterial = new EmissiveMaterial(new SolidColorBrush(Colors.Green));
            myMaterialGroup2.Children.Add(myEmissiveMaterial); //  Die Fläche muss selbst leuchten, um auf der Rückseite den selben Eindruck zu machen.

            GeometryModel3D myGeometryModel2 = new GeometryModel3D(triangleMesh2, myMaterialGroup2);
            myGeometryModel2.BackMaterial = myMaterialGroup2;
            ModelVisual3D model2 = new ModelVisual3D();
            model2.Content = myGeometryModel2;
            m_model_edges.Children.Add(model2);


            // Markierungs farbe
            Color markcolor = Colors.Orange;
            markcolor.A = 150;

            // The orange alpha-150 overlay holds the highlighted edge; it is added last, so it is
            // drawn over the blue or green strip.
            GeometryModel3D markmesh = new GeometryModel3D(triangleMesh3, new DiffuseMaterial(new SolidColorBrush(markcolor)));
            ModelVisual3D markmeshvisual = new ModelVisual3D();
            markmeshvisual.Content = markmesh;
            m_model_edges.Children.Add(markmeshvisual);
            
            return true;
        }
        
        /// <summary>
        /// Tests the winding of p0, p1 and p2 against n by applying the Mathe3d % and * operators
        /// to the two edge vectors. A positive result keeps the point order; otherwise add_face
        /// swaps the last two points.
        /// </summary>
        private bool orientation_ok(Point3d p0, Point3d p1, Point3d p2, Vector3d n)
        {
            return (p1 - p0) % (p2 - p0) * n > 0;
        }

        /// <summary>
        /// Fan-triangulates the polygon around point 0, so k points give k−2 triangles (0,i+1,i+2);
        /// a square gives (0,1,2) and (0,2,3). Swapping points when the orientation test fails
        /// makes every triangle wind the same way relative to the plane normal, which decides the
        /// side WPF treats as front. Every vertex is added anew with the plane normal, and j, the
        /// running index, grows by 3 per triangle.
        /// </summary>
        private void add_face(Konvex.Face face, MeshGeometry3D triangleMesh, ref int j)
        {
            for (int i = 0; i < face.m_points.GetLength(0) - 2; i++)
            {
                Vector3D normal = new Vector3D(face.m_plane.n().m_x, face.m_plane.n().m_y, face.m_plane.n().m_z);
                bool orientated = orientation_ok(face.m_points[0], face.m_points[i + 1], face.m_points[i + 2], face.m_plane.n());

                triangleMesh.Positions.Add(new Point3D(face.m_points[0].m_x, face.m_points[0].m_y, face.m_points[0].m_z));
                triangleMesh.TriangleIndices.Add(j); j++;
                triangleMesh.Normals.Add(normal);

                if (orientated)
                {
                    triangleMesh.Positions.Add(new Point3D(face.m_points[i + 1].m_x, face.m_points[i + 1].m_y, face.m_points[i + 1].m_z));
                }
                else
                {
                    triangleMesh.Positions.Add(new Point3D(face.m_points[i + 2].m_x, face.m_points[i + 2].m_y, face.m_points[i + 2].m_z));
                }
                
                triangleMesh.TriangleIndices.Add(j); j++;
                triangleMesh.Normals.Add(normal);

                if (!orientated)
                {
                    triangleMesh.Positions.Add(new Point3D(face.m_points[i + 1].m_x, face.m_points[i + 1].m_y, face.m_points[i + 1].m_z));
                }
                else
                {
                    triangleMesh.Positions.Add(new Point3D(face.m_points[i + 2].m_x, face.m_points[i + 2].m_y, face.m_points[i + 2].m_z));
                }
                
                triangleMesh.TriangleIndices.Add(j); j++;
                triangleMesh.Normals.Add(normal);
                
            }
        }

    }
}

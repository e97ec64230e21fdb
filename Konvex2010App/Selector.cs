/*
 * Collects a set number of faces and edges that the user picks in a CrystalWindow, then hands them
 * back to that window. The abstract Selector counts down the faces and edges still wanted on each
 * add_face or add_edge call, and calls completed() when both counts reach zero. Subclasses then
 * write the picked items into the window's angle, length or move fields, redraw with draw3d and
 * call clearSelector. Constructing any selector first clears the window's current selection.
 */
using System.Collections.Generic;
using Mathe3d;
using System.Windows.Controls;

namespace Konvex2010App
{
    internal abstract class Selector
    {
        protected CrystalWindow m_page;
        protected List<Konvex.Edge> m_edges = new List<Konvex.Edge>();
        protected List<Konvex.Face> m_faces = new List<Konvex.Face>();

        /// <summary>
        /// Faces and edges still to be picked. Each accepted add lowers one of them, and once a
        /// count is zero that kind is refused.
        /// </summary>
        public int m_select_faces, m_select_edges;

        public Selector(CrystalWindow page, int select_faces, int select_edges)
        {
            m_page = page;
            m_page.clear_selected();

            m_select_faces = select_faces;
            m_select_edges = select_edges;
        }

        /// <summary>
        /// Returns false without storing anything when no more faces are wanted or when on_add_Face
        /// vetoes the face.
        /// </summary>
        public bool add_face(Konvex.Face face)
        {
            if (m_select_faces == 0)
            {
                return false;
            }

            if (on_add_Face(face))
            {
                m_faces.Add(face);
                m_select_faces--;
                // completed() fires only on the add that brings both counts to zero. If edges are
                // still pending, it waits for the final add_edge.
                if (m_select_faces == 0 && m_select_edges == 0)
                {
                    completed();
                }
                return true;
            }
            else
            {
                // A vetoed face is also dropped from m_faces if it was collected earlier;
                // m_select_faces is left unchanged.
                m_faces.Remove(face);
                return false;
            }
            
        }

        public bool add_edge(Konvex.Edge edge)
        {
            if (m_select_edges == 0)
            {
                return false;
            }
            else
            {
                // There is no hook or duplicate check for edges, so picking the same edge twice
                // fills two slots.
                m_edges.Add(edge);
                m_select_edges--;
                if (m_select_faces == 0 && m_select_edges == 0)
                {
                    completed();
                }
                return true;
            }
        }

        public abstract void completed();

        /// <summary>
        /// Hook that lets a subclass accept or veto a face before it is stored and counted; the
        /// default accepts every face.
        /// </summary>
        public virtual bool on_add_Face(Konvex.Face face)
        {
            return true;
        }
    };

    internal class SelectorAngleEdges : Selector
    {
        /// <summary>
        /// Wants exactly two edges and no faces. The old angle edges are cleared and redrawn so the
        /// previous measurement vanishes while picking.
        /// </summary>
        public SelectorAngleEdges(CrystalWindow page):base(page, 0, 2)
        {
            m_page.m_angle_edge1 = null;
            m_page.m_angle_edge2 = null;
            m_page.draw3d();
        }

        public override void completed()
        {
            m_page.m_angle_edge1 = m_edges[0];
            m_page.m_angle_edge2 = m_edges[1];
            m_page.draw3d();

            m_page.clearSelector();
        }
    }

    internal class SelectorLengthEdges : Selector
    {
        private int m_index;

        /// <summary>
        /// index chooses which slot of m_length_edge is filled; one picked edge completes the
        /// selector.
        /// </summary>
        public SelectorLengthEdges(CrystalWindow page, int index):base(page, 0, 1)
        {
            m_index = index;
            m_page.m_length_edge[m_index] = null;
            
            m_page.draw3d();
        }

        public override void completed()
        {
            m_page.m_length_edge[m_index] = m_edges[0];
            m_page.draw3d();

            m_page.clearSelector();
        }
    }

    internal class SelectorAngleFaces : Selector
    {
        /// <summary>
        /// Wants exactly two faces and no edges, and clears the previous face pair first.
        /// </summary>
        public SelectorAngleFaces(CrystalWindow page)
            : base(page, 2, 0)
        {
            m_page.m_angle_face1 = null;
            m_page.m_angle_face2 = null;
            m_page.draw3d();
        }

        public override void completed()
        {
            m_page.m_angle_face1 = m_faces[0];
            m_page.m_angle_face2 = m_faces[1];
            m_page.draw3d();

            m_page.clearSelector();
        }
    }

    internal class SelectoreMoveFaces : Selector
    {
        /// <summary>
        /// With a quota of 1000 faces, completed runs only after 1000 accepted faces and does
        /// nothing. The faces are gathered into m_move_faces as each one arrives.
        /// </summary>
        public SelectoreMoveFaces(CrystalWindow page)
            : base(page, 1000, 0)
        {
            m_page.draw3d();
        }

        public override void completed(){
        }

        public override bool on_add_Face(Konvex.Face face)
        {
            // A face the window already reports as selected is refused after a redraw, so it is
            // neither counted nor copied a second time.
            if (m_page.is_selected(face))
            {
                m_page.draw3d();
                return false;
            }
            // Stores a copy that has its own new Plane, built from the face's normal and distance,
            // and keeps the same id for later matching.
            m_page.m_move_faces.Add(new Konvex.Face(new Plane(face.m_plane.n(), face.m_plane.d()), face.id()));
            return true;
        }
    }
}

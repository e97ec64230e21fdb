/*
 * Plain data holder with only public fields and no behaviour: five numbered d values with their n
 * components, one show flag per number, a list of Face records, and further numeric and display
 * settings.
 */
using System.Collections.Generic;
using Mathe3d;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Schema;

namespace Konvex2010App
{
    public class XmlData
    {
        /// <summary>
        /// Nested record pairing a double d with a Vector3d n and a long id.
        /// </summary>
        public class Face
        {
            public double d;
            public Vector3d n;
            public long id;
        }
        /// <summary>
        /// Created empty, so it can be enumerated without a null check until replaced.
        /// </summary>
        public List<Face> moved_faces = new List<Face>();
        public double d0, d1, d2, d3, d4;
        /// <summary>
        /// Each numbered n keeps x, y and z as separate doubles, unlike Face.n.
        /// </summary>
        public double n0_x, n0_y, n0_z;
        public double n1_x, n1_y, n1_z;
        public double n2_x, n2_y, n2_z;
        public double n3_x, n3_y, n3_z;
        public double n4_x, n4_y, n4_z;
        /// <summary>
        /// The show flags start true; every other bool here starts false.
        /// </summary>
        public bool show_plane0 = true;
        public bool show_plane1 = true;
        public bool show_plane2 = true;
        public bool show_plane3 = true;
        public bool show_plane4 = true;
        /// <summary>
        /// As a byte, this is limited to 0 through 255.
        /// </summary>
        public byte transparency;
        public double a, b, c, alpha, beta, gamma;
        public double move_faces;
        public double size;
        public double size_edges;
        public bool show_coord_sys;
        public int crystal_system;
    }
}

/*
 * Holds the editable parameters of a crystal view and exposes them as bindable properties: five
 * planes, each with a normal vector, a distance and a visibility flag, plus the lattice lengths a,
 * b, c, the angles alpha, beta, gamma, transparency and display sizes. Setters store the value in
 * a backing field or array slot. Once a CrystalWindow is attached, they raise PropertyChanged and
 * ask the window either to redraw (draw3d) or to rebuild (update_crystal). The lattice-length and
 * angle setters then read the values back from the window's m_crystal, so the crystal's reported
 * values replace the ones entered. set_xmldata and get_xmldata copy the same set of values from
 * and to an XmlData object.
 */
using System;
using System.Collections.ObjectModel;       // ObservableCollection
using System.Runtime.CompilerServices;
using System.Windows;                       // MessageBox
using System.Windows.Input;                 // ICommand
using System.ComponentModel;                // PropertyChangedEventHandler
using Mathe3d;                              // MathClasses

namespace Konvex2010App
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves every value at its field default (zero distances and normals, all planes hidden,
        /// transparency 0, lengths 0) and no window attached. Setters therefore only store values,
        /// without notifying or redrawing, until set_window is called.
        /// </summary>
        public BindingData()
        {
        }
        /// <summary>
        /// Each assignment goes through the public property setter, not the backing field. With a
        /// window attached, each one raises its notification and triggers its own redraw or
        /// rebuild. Because a, b, c and the angle setters read values back from the crystal, an
        /// earlier assignment in this sequence can replace lengths or angles that the XmlData held
        /// before the later ones are written. Without a window, the values are simply stored.
        /// </summary>
        public void set_xmldata(XmlData xml)
        {
            d0 = xml.d0;
            d1 = xml.d1;
            d2 = xml.d2;
            d3 = xml.d3;
            d4 = xml.d4;
            n0_x = xml.n0_x;
            n0_y = xml.n0_y;
            n0_z = xml.n0_z;
            n1_x = xml.n1_x;
            n1_y = xml.n1_y;
            n1_z = xml.n1_z;
            n2_x = xml.n2_x;
            n2_y = xml.n2_y;
            n2_z = xml.n2_z;
            n3_x = xml.n3_x;
            n3_y = xml.n3_y;
            n3_z = xml.n3_z;
            n4_x = xml.n4_x;
            n4_y = xml.n4_y;
            n4_z = xml.n4_z;
            show_plane0 = xml.show_plane0;
            show_plane1 = xml.show_plane1;
            show_plane2 = xml.show_plane2;
            show_plane3 = xml.show_plane3;
            show_plane4 = xml.show_plane4;
            transparency = xml.transparency;
            a = xml.a;
            b = xml.b;
            c = xml.c;
            alpha = xml.alpha;
            beta = xml.beta;
            gamma = xml.gamma;
            move_faces = xml.move_faces;
            size = xml.size;
            size_edges = xml.size_edges;
            show_coord_sys = xml.show_coord_sys;
        }
        /// <summary>
        /// Reads through the property getters, so it copies exactly what the bindings show. Passing
        /// by ref means the caller's variable receives the values whether XmlData is a class or a
        /// struct.
        /// </summary>
        public void get_xmldata(ref XmlData xml)
        {
            xml.d0 = d0;
            xml.d1 = d1;
            xml.d2 = d2;
            xml.d3 = d3;
            xml.d4 = d4;
            xml.n0_x = n0_x;
            xml.n0_y = n0_y;
            xml.n0_z = n0_z;
            xml.n1_x = n1_x;
            xml.n1_y = n1_y;
            xml.n1_z = n1_z;
            xml.n2_x = n2_x;
            xml.n2_y = n2_y;
            xml.n2_z = n2_z;
            xml.n3_x = n3_x;
            xml.n3_y = n3_y;
            xml.n3_z = n3_z;
            xml.n4_x = n4_x;
            xml.n4_y = n4_y;
            xml.n4_z = n4_z;
            xml.show_plane0 = show_plane0;
            xml.show_plane1 = show_plane1;
            xml.show_plane2 = show_plane2;
            xml.show_plane3 = show_plane3;
            xml.show_plane4 = show_plane4;
            xml.transparency = transparency;
            xml.a = a;
            xml.b = b;
            xml.c = c;
            xml.alpha = alpha;
            xml.beta = beta;
            xml.gamma = gamma;
            xml.move_faces = move_faces;
            xml.size = size;
            xml.size_edges = size_edges;
            xml.show_coord_sys = show_coord_sys;
        }


        /// <summary>
        /// Fills the defaults by writing straight into the backing fields, so no PropertyChanged is
        /// raised and the window is neither redrawn nor rebuilt here, even though m_window is
        /// already set.
        /// </summary>
        public BindingData(CrystalWindow win)
        {
            m_window = win;

            // All ten slots start with distance 2.0, a zero normal and visible, though only slots
            // 0 to 4 are reachable through properties.
            for (int i = 0; i < 10; i++)
            {
                m_d[i] = 2.0;
                m_n[i].m_x = 0.0;
                m_n[i].m_y = 0.0;
                m_n[i].m_z = 0.0;
                m_show_plane[i] = true;
            }
            // Default normals for the five planes: (1,0,0), (1,0,1), (1,1,1), (1,1,2) and (1,2,3).
            // Components not assigned here keep the zero set in the loop.
            m_n[0].m_x = 1.0;
            m_n[1].m_x = 1.0;
            m_n[1].m_z = 1.0;
            m_n[2].m_x = 1.0;
            m_n[2].m_y = 1.0;
            m_n[2].m_z = 1.0;
            m_n[3].m_x = 1.0;
            m_n[3].m_y = 1.0;
            m_n[3].m_z = 2.0;
            m_n[4].m_x = 1.0;
            m_n[4].m_y = 2.0;
            m_n[4].m_z = 3.0;

            // Transparency is a byte, so it is limited to 0 to 255.
            m_transparency = 180;
            
            // Unit lengths with 90-degree angles form the starting lattice.
            m_a = 1;
            m_b = 1;
            m_c = 1;

            m_alpha = 90;
            m_beta = 90;
            m_gamma = 90;

            m_angle_edges = 0.0;
            m_angle_faces = 0.0;
            m_move_faces = 1.0;

            m_size = 0.9;
            m_size_edges = 0.05;
            m_show_coord_sys = true;
        }

        public void set_window(CrystalWindow win)
        {
            // Only later property assignments see the new window. Values already stored are not
            // pushed to it, and no redraw happens here.
            m_window = win;
        }

        /// <summary>
        /// Returns the largest plane distance among d0 to d4, multiplied by the largest of a, b and
        /// c. For example, with all distances 2.0 and a=1, b=3, c=1, the result is 2.0 * 3 = 6.0.
        /// Because max starts at 0.0, it stays 0.0 when every distance is zero or negative, and
        /// then the result is 0.0 whatever the lengths are.
        /// </summary>
        public double d_max()
        {
            double max = 0.0;
            int i;
            // Only the five slots exposed as properties d0 to d4 are scanned; slots 5 to 9 hold
            // no plane.
            for (i = 0; i < 5; i++)
            {
                if (m_d[i] > max) max = m_d[i];
            }
            double max_g = Math.Max(m_a, m_b);
            max_g = Math.Max(max_g, m_c);
            return max*max_g;
        }


        /// <summary>
        /// Per-plane storage indexed by plane number. The arrays have ten slots, but only indices 0
        /// to 4 are read or written by the properties, and only those are copied to and from
        /// XmlData.
        /// </summary>
        double[] m_d = new Double[10];
        Vector3d[] m_n = new Vector3d[10];
        bool[] m_show_plane = new Boolean[10];
        byte m_transparency;
        CrystalWindow m_window;
        double m_a, m_b, m_c;
        double m_alpha, m_beta, m_gamma;
        double m_move_faces;
        double m_size;
        double m_size_edges;
        bool m_show_coord_sys;
        double m_angle_edges, m_angle_faces;
        /// <summary>
        /// length_edge and length_edge_2 are never initialized by the constructors or XmlData. They
        /// are written only through their setters.
        /// </summary>
        double m_length_edge;
        double m_length_edge_2;


        /// <summary>
        /// Display-only settings like this one store the value and, with a window attached, notify
        /// and call draw3d without rebuilding the crystal.
        /// </summary>
        public bool show_coord_sys
        {
            get { return this.m_show_coord_sys; }
            set
            {
                this.m_show_coord_sys = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_coord_sys");
                    this.m_window.draw3d();
                }
            }
        }

        public double size_edges
        {
            get { return this.m_size_edges; }
            set
            {
                this.m_size_edges = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("size_edges");
                    this.m_window.draw3d();
                }
            }
        }

        public double size
        {
            get { return this.m_size; }
            set
            {
                this.m_size = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("size");
                    // The new scale is handed to the window before draw3d, so the redraw already
                    // uses it.
                    this.m_window.set_scale(m_size);
                    this.m_window.draw3d();
                }
            }
        }


        /// <summary>
        /// Unlike the display settings, this value changes geometry, so the setter calls
        /// update_crystal instead of draw3d.
        /// </summary>
        public double move_faces
        {
            get { return this.m_move_faces; }
            set
            {
                this.m_move_faces = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("move_faces");
                    this.m_window.update_crystal();
                }
            }
        }

        /// <summary>
        /// This setter and the next three notify even without a window and trigger neither a redraw
        /// nor a rebuild. They only store the value and inform bindings.
        /// </summary>
        public double angle_edges
        {
            get { return this.m_angle_edges; }
            set
            {
                this.m_angle_edges = value;
                OnPropertyChanged("angle_edges");
            }
        }

        public double angle_faces
        {
            get { return this.m_angle_faces; }
            set
            {
                this.m_angle_faces = value;
                OnPropertyChanged("angle_faces");
            }
        }

        public double length_edge
        {
            get { return this.m_length_edge; }
            set
            {
                this.m_length_edge = value;
                OnPropertyChanged("length_edge");
            }
        }

        public double length_edge_2
        {
            get { return this.m_length_edge_2; }
            set
            {
                this.m_length_edge_2 = value;
                OnPropertyChanged("length_edge_2");
            }
        }

        /// <summary>
        /// Notifies before the window check, so bindings see the entered value even without a
        /// window. With a window, the crystal is rebuilt first. All three lengths are then replaced
        /// by get_a, get_b and get_c, and each is notified again, so a value the crystal does not
        /// accept is replaced by what the crystal reports.
        /// </summary>
        public double a
        {
            get { return this.m_a; }
            set
            {
                this.m_a = value;
                OnPropertyChanged("a");
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_a = this.m_window.m_crystal.get_a();
                    OnPropertyChanged("a");
                    this.m_b = this.m_window.m_crystal.get_b();
                    OnPropertyChanged("b");
                    this.m_c = this.m_window.m_crystal.get_c();
                    OnPropertyChanged("c");
                }
            }
        }

        /// <summary>
        /// With a window, rebuilds the crystal and replaces all three lengths with the values the
        /// crystal reports. All notifications for a, b and c are raised only inside this branch.
        /// </summary>
        public double b
        {
            get { return this.m_b; }
            set
            {
                this.m_b = value;
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_a = this.m_window.m_crystal.get_a();
                    OnPropertyChanged("a");
                    this.m_b = this.m_window.m_crystal.get_b();
                    OnPropertyChanged("b");
                    this.m_c = this.m_window.m_crystal.get_c();
                    OnPropertyChanged("c");
                }
            }
        }


        /// <summary>
        /// Follows the same pattern as a, but reads c back first, followed by a and b.
        /// </summary>
        public double c
        {
            get { return this.m_c; }
            set
            {
                this.m_c = value;
                OnPropertyChanged("c");
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_c = this.m_window.m_crystal.get_c();
                    OnPropertyChanged("c");
                    this.m_a = this.m_window.m_crystal.get_a();
                    OnPropertyChanged("a");
                    this.m_b = this.m_window.m_crystal.get_b();
                    OnPropertyChanged("b");
                }
            }
        }

        /// <summary>
        /// After update_crystal, all three angles are read back from the crystal and notified, so
        /// editing one angle can change the other two as the crystal reports them.
        /// </summary>
        public double alpha
        {
            get { return this.m_alpha; }
            set
            {
                this.m_alpha = value;
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_alpha = this.m_window.m_crystal.get_alpha();
                    OnPropertyChanged("alpha");
                    this.m_beta = this.m_window.m_crystal.get_beta();
                    OnPropertyChanged("beta");
                    this.m_gamma = this.m_window.m_crystal.get_gamma();
                    OnPropertyChanged("gamma");
                }
            }
        }

        /// <summary>
        /// Follows the same read-back of all three angles as alpha.
        /// </summary>
        public double beta
        {
            get { return this.m_beta; }
            set
            {
                this.m_beta = value;
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_alpha = this.m_window.m_crystal.get_alpha();
                    OnPropertyChanged("alpha");
                    this.m_beta = this.m_window.m_crystal.get_beta();
                    OnPropertyChanged("beta");
                    this.m_gamma = this.m_window.m_crystal.get_gamma();
                    OnPropertyChanged("gamma");
                }
            }
        }

        /// <summary>
        /// Follows the same read-back of all three angles as alpha and beta.
        /// </summary>
        public double gamma
        {
            get { return this.m_gamma; }
            set
            {
                this.m_gamma = value;
                if (this.m_window != null)
                {
                    this.m_window.update_crystal();
                    this.m_alpha = this.m_window.m_crystal.get_alpha();
                    OnPropertyChanged("alpha");
                    this.m_beta = this.m_window.m_crystal.get_beta();
                    OnPropertyChanged("beta");
                    this.m_gamma = this.m_window.m_crystal.get_gamma();
                    OnPropertyChanged("gamma");
                }
            }
        }

        /// <summary>
        /// Changes only how the model is drawn, so a redraw is enough and no rebuild is needed.
        /// </summary>
        public Byte transparency
        {
            get { return this.m_transparency; }
            set
            {
                this.m_transparency = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("transparency");
                    this.m_window.draw3d();
                }
            }
        }

        //////////////////// p_0
        public double n0_x
        {
            get { return this.m_n[0].m_x; }
            // Each normal component, distance and visibility flag of planes 0 to 4 follows the
            // same pattern as this setter. It stores into the plane's array slot and, with a
            // window attached, notifies and calls update_crystal, because the plane set defines
            // the crystal's shape.
            set
            {
                this.m_n[0].m_x = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n0_x");
                    this.m_window.update_crystal();
                }
            }
        }

        public double n0_y
        {
            get { return this.m_n[0].m_y; }
            set
            {
                this.m_n[0].m_y = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n0_y");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n0_z
        {
            get { return this.m_n[0].m_z; }
            set
            {
                this.m_n[0].m_z = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n0_z");
                    this.m_window.update_crystal();
                }
            }
        }

        /// <summary>
        /// Distance of plane 0. It is included in d_max, along with the other four distances.
        /// </summary>
        public double d0
        {
            get { return this.m_d[0]; }
            set
            {
                this.m_d[0] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("d0");
                    this.m_window.update_crystal();
                }
            }
        }

        /// <summary>
        /// Hiding or showing a plane changes which planes take part, so the setter rebuilds instead
        /// of only redrawing.
        /// </summary>
        public bool show_plane0
        {
            get { return this.m_show_plane[0]; }
            set
            {
                this.m_show_plane[0] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_plane0");
                    this.m_window.update_crystal();
                }
            }
        }

        /// <summary>
        /// Visibility flag of plane 1, stored in slot 1 and followed by a rebuild.
        /// </summary>
        public bool show_plane1
        {
            get { return this.m_show_plane[1]; }
            set
            {
                this.m_show_plane[1] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_plane1");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Visibility flag of plane 2, stored in slot 2.
        /// </summary>
        public bool show_plane2
        {
            get { return this.m_show_plane[2]; }
            set
            {
                this.m_show_plane[2] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_plane2");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Visibility flag of plane 3, stored in slot 3.
        /// </summary>
        public bool show_plane3
        {
            get { return this.m_show_plane[3]; }
            set
            {
                this.m_show_plane[3] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_plane3");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Visibility flag of plane 4, stored in slot 4, the last slot the properties expose.
        /// </summary>
        public bool show_plane4
        {
            get { return this.m_show_plane[4]; }
            set
            {
                this.m_show_plane[4] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("show_plane4");
                    this.m_window.update_crystal();
                }
            }
        }

        //////////////////// p_1

        public double n1_x
        {
            get { return this.m_n[1].m_x; }
            // Normal of plane 1, default (1,0,1). The window rebuild reads it from slot 1.
            set
            {
                this.m_n[1].m_x = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n1_x");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n1_y
        {
            get { return this.m_n[1].m_y; }
            set
            {
                this.m_n[1].m_y = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n1_y");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n1_z
        {
            get { return this.m_n[1].m_z; }
            set
            {
                this.m_n[1].m_z = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n1_z");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Distance of plane 1, default 2.0.
        /// </summary>
        public double d1
        {
            get { return this.m_d[1]; }
            set
            {
                this.m_d[1] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("d1");
                    this.m_window.update_crystal();
                }
            }
        }
        //////////////////// p_2

        public double n2_x
        {
            get { return this.m_n[2].m_x; }
            // Normal of plane 2, default (1,1,1).
            set
            {
                this.m_n[2].m_x = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n2_x");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n2_y
        {
            get { return this.m_n[2].m_y; }
            set
            {
                this.m_n[2].m_y = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n2_y");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n2_z
        {
            get { return this.m_n[2].m_z; }
            set
            {
                this.m_n[2].m_z = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n2_z");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Distance of plane 2, default 2.0.
        /// </summary>
        public double d2
        {
            get { return this.m_d[2]; }
            set
            {
                this.m_d[2] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("d2");
                    this.m_window.update_crystal();
                }
            }
        }
        //////////////////// p_3

        public double n3_x
        {
            get { return this.m_n[3].m_x; }
            // Normal of plane 3, default (1,1,2).
            set
            {
                this.m_n[3].m_x = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n3_x");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n3_y
        {
            get { return this.m_n[3].m_y; }
            set
            {
                this.m_n[3].m_y = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n3_y");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n3_z
        {
            get { return this.m_n[3].m_z; }
            set
            {
                this.m_n[3].m_z = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n3_z");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Distance of plane 3, default 2.0.
        /// </summary>
        public double d3
        {
            get { return this.m_d[3]; }
            set
            {
                this.m_d[3] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("d3");
                    this.m_window.update_crystal();
                }
            }
        }
        //////////////////// p_4

        public double n4_x
        {
            get { return this.m_n[4].m_x; }
            // Normal of plane 4, default (1,2,3).
            set
            {
                this.m_n[4].m_x = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n4_x");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n4_y
        {
            get { return this.m_n[4].m_y; }
            set
            {
                this.m_n[4].m_y = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n4_y");
                    this.m_window.update_crystal();
                }
            }
        }
        public double n4_z
        {
            get { return this.m_n[4].m_z; }
            set
            {
                this.m_n[4].m_z = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("n4_z");
                    this.m_window.update_crystal();
                }
            }
        }
        /// <summary>
        /// Distance of plane 4, the last slot that d_max scans.
        /// </summary>
        public double d4
        {
            get { return this.m_d[4]; }
            set
            {
                this.m_d[4] = value;
                if (this.m_window != null)
                {
                    OnPropertyChanged("d4");
                    this.m_window.update_crystal();
                }
            }
        }


        /// <summary>
        /// Subscribed to by data binding. Every notification in this class passes the property's
        /// own name as a string, so renaming a property also requires changing its string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached. With no subscribers the
        /// call does nothing, so setters can call it unconditionally.
        /// </summary>
        public void OnPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }

}

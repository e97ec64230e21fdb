/*
 * Shows a convex crystal model built from lattice parameters, a crystal class and up to five user
 * planes, and lets the user rotate, scale, measure and reshape it. Each parameter change runs
 * update_crystal, which builds a new Crystal, adds the enabled planes, re-applies stored face
 * offsets through move_faces, generates the solid and calls draw3d to refresh the meshes and the
 * measured angles and lengths in the bound data. The view pose is one accumulated matrix,
 * m_transformations, and rotx puts it on the model. For button rotation, rotx and rotx_completed
 * chain 50 ms one-degree animated steps, coordinated through the m_ani_runs and m_stop flags.
 * Mouse hit tests feed the active Selector, and picked faces and edges are found again in each
 * rebuilt crystal by face id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Mathe3d;
using System.Xml.Serialization;
using System.IO;

namespace Konvex2010App
{
    /// <summary>
    /// Interaction logic for CrystalWindow.xaml
    /// </summary>
    public partial class CrystalWindow : Window
    {
        /// <summary>
        /// Order matters here: the geometry object must exist before its model is added to
        /// mainViewport. m_bindingdata is created after InitializeComponent, so any handler that
        /// runs during InitializeComponent finds it null, and update_crystal then returns early.
        /// Construction ends by starting a continuous rotation about z.
        /// </summary>
        public CrystalWindow()
        {
            m_wpf_geometry = new WPFGeometry3d();
            InitializeComponent();
            m_bindingdata = new BindingData(this);
            
            
            this.DataContext = m_bindingdata;
            
            // The flag is read from the checkbox's initial state here; afterwards
            // normalize_Checked keeps it in step.
            if (normalize_checkBox.IsChecked == true)
            {
                m_normalize = true;
            }
            else
            { m_normalize = false; }
            

            // Sets the base pose (current scale and the -90 degree turn about x) before any
            // rotation is appended.
            init_transformations();               
                        
            mainViewport.Children.Add(m_wpf_geometry.m_model);
           

            // m_scale is still 1.0 here, so set_scale appends the full size factor; for example,
            // size 3 appends a 3x scale.
            set_scale(m_bindingdata.size);
            update_crystal();
            // rotx reads the axis from m_wx, m_wy and m_wz, so m_wz = 1 starts animated one-degree
            // steps about z, which rotx_completed keeps chaining.
            m_wz = 1;
            rotx();
        }

        /// <summary>
        /// Applies a new absolute scale by appending only its ratio to the previous one, because
        /// m_transformations already holds the old scale. Example: going from m_scale 2 to scale 3
        /// appends a factor of 1.5, giving 3 in total. If no step animation is running, rotx is
        /// called to show the new matrix at once; otherwise the next step picks it up.
        /// </summary>
        public void set_scale(double scale)
        {
            double abs_scale = scale / m_scale;
            ScaleTransform3D stf3d = new ScaleTransform3D(abs_scale, abs_scale, abs_scale);
            m_transformations.Append(stf3d.Value);
            m_scale = scale;
            // CompareExchange with equal values only performs an atomic read of m_ani_runs.
            if (Interlocked.CompareExchange(ref m_ani_runs, 0, 0) == 0)
            {
                rotx();
            }
        }

        /// <summary>
        /// Redraws faces, edges and the coordinate system from m_crystal, highlighting the selected
        /// lists and the hovered m_last_face and m_last_edge. It then writes both angles and both
        /// edge lengths to the bound data. It returns false if either draw call reports failure or
        /// anything throws, and in that case the measurements are not updated.
        /// </summary>
        public bool draw3d()
        {
            try
            {

                if (false == m_wpf_geometry.draw3d_faces(m_crystal, m_selected_faces, m_last_face, m_bindingdata.transparency))
                { return false; }


                if (false == m_wpf_geometry.draw3d_edges(m_crystal, m_selected_edges, m_last_edge, m_bindingdata.size_edges))
                { return false; }

                m_wpf_geometry.draw3d_coord_sys(m_crystal, m_bindingdata.show_coord_sys, m_bindingdata.size_edges);

                // Each getter first finds its stored faces or edges in the current crystal, and
                // returns 0 when one is unset or no longer present.
                m_bindingdata.angle_faces = get_angle_faces();
                m_bindingdata.angle_edges = get_angle_edges();
                m_bindingdata.length_edge = get_length_edge(0);
                m_bindingdata.length_edge_2 = get_length_edge(1);             
                

                return true;
            }
            catch
            { return false; }
        }

        /// <summary>
        /// Adds a user plane to m_crystal as a plane group only if normalize() succeeds on n and
        /// |d| exceeds eps, so a zero normal or a d near 0 is dropped. With m_normalize set, n is
        /// passed; otherwise normal is passed.
        /// </summary>
        void add_plane (Vector3d normal, double d)
        {
            
            
            Vector3d n = normal;

            if(true == n.normalize() && Math.Abs(d) > eps)
            {
                if (m_normalize == true)
                {
                    m_crystal.add_plane_group(n, d);
                }
                else
                {
                    m_crystal.add_plane_group(normal, d);
                }
            }    
        }

        /// <summary>
        /// Rebuilds the crystal from the bound data in this order: a new Crystal for the chosen
        /// class and lattice values, the enabled user planes, the stored face offsets, then
        /// generation and drawing. Does nothing while m_bindingdata is null. Skips draw3d when
        /// generation fails, which leaves the previous meshes on screen.
        /// </summary>
        public void update_crystal()
        {

            if (m_bindingdata == null)
                return;


            // The three flags passed to Crystal are true, false, false for the first build. After
            // that, each flag is true exactly when the bound a, b or c differs from the current
            // crystal's value by more than eps_bin, compared before m_crystal is replaced.
            bool equiv_ab = true;
            bool equiv_bc = false;
            bool equiv_ca = false;
            if (m_crystal != null)
            {
                equiv_ab = (Math.Abs(m_bindingdata.a - m_crystal.get_a()) > eps_bin);
                equiv_bc = (Math.Abs(m_bindingdata.b - m_crystal.get_b()) > eps_bin);
                equiv_ca = (Math.Abs(m_bindingdata.c - m_crystal.get_c()) > eps_bin);
            }

            m_crystal = new Crystal(m_crystal_system, m_bindingdata.a,
                                                      m_bindingdata.b,
                                                      m_bindingdata.c,
                                                      equiv_ab, equiv_bc, equiv_ca,
                                                      m_bindingdata.alpha,
                                                      m_bindingdata.beta,
                                                      m_bindingdata.gamma);   
    
            // Each of the five plane slots is used only when its show flag is set; add_plane can
            // still drop it.
            if (m_bindingdata.show_plane0)
            {add_plane(new Vector3d(m_bindingdata.n0_x, m_bindingdata.n0_y, m_bindingdata.n0_z), m_bindingdata.d0); }

            if (m_bindingdata.show_plane1)
            { add_plane(new Vector3d(m_bindingdata.n1_x, m_bindingdata.n1_y, m_bindingdata.n1_z), m_bindingdata.d1); }
            
            if (m_bindingdata.show_plane2)
            {add_plane(new Vector3d(m_bindingdata.n2_x, m_bindingdata.n2_y, m_bindingdata.n2_z), m_bindingdata.d2);}

            if (m_bindingdata.show_plane3)
            { add_plane(new Vector3d(m_bindingdata.n3_x, m_bindingdata.n3_y, m_bindingdata.n3_z), m_bindingdata.d3); }

            if (m_bindingdata.show_plane4)
            { add_plane(new Vector3d(m_bindingdata.n4_x, m_bindingdata.n4_y, m_bindingdata.n4_z), m_bindingdata.d4); }

            // Must run after the planes are added and before generation, so that stored offsets
            // replace the new crystal's planes before the solid is cut.
            move_faces();

            // On failure m_crystal is already the new, ungenerated crystal, while the screen still
            // shows the previous drawing.
            if(false == m_crystal.genrate_from_planes_with_cuttings())
            { return; }

            draw3d();

            
        }


        /// <summary>
        /// Runs when a 50 ms rotation step ends. Clears m_ani_runs and starts the next step unless
        /// m_stop was set by stop, reset, or a direction button that already started its own step.
        /// m_stop is then reset, so the following completion chains again.
        /// </summary>
        private void rotx_completed(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref m_ani_runs, 0);
            
            if (Interlocked.CompareExchange(ref m_stop, 0, 0) == 0)
            { rotx(); }
            
            Interlocked.Exchange(ref m_stop, 0);            
        }

        /// <summary>
        /// Puts m_transformations on the model and, when an axis speed is set, adds one animated
        /// step on top. If several speeds were nonzero, the last one checked wins (z over y over
        /// x). The step animates from 0 to the speed in degrees over 50 ms, while the same final
        /// rotation is appended to m_transformations at once, so the next call starts where this
        /// step ends. With all speeds 0, only the static matrix is applied and no step starts,
        /// which ends the chain.
        /// </summary>
        private void rotx()
        {
            DoubleAnimation myanimation = null;
            RotateTransform3D rstf3d = null;
            RotateTransform3D rstf3d_no_ani = null;
            Transform3DGroup t3gr = new Transform3DGroup();
            double from_angle = 0;
            double to_angle = 0;
            if (m_wx != 0)
            {
                // The angle of 1 given here is overridden, because the animation supplies its own
                // From value of 0.
                rstf3d = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 1));
                rstf3d_no_ani = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), m_wx));
                from_angle = 0;
                to_angle = m_wx;
            }
            if (m_wy != 0)
            {
                rstf3d = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 1));
                rstf3d_no_ani = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), m_wy));
                from_angle = 0;
                to_angle = m_wy;
            }
            if (m_wz != 0)
            {
                rstf3d = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), 1));
                rstf3d_no_ani = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), m_wz));
                from_angle = 0;
                to_angle = m_wz;
            }

            // The accumulated pose is the group's first child, so the animated step is applied
            // after it.
            Transform3D tf3d = new MatrixTransform3D(m_transformations);
            t3gr.Children.Add(tf3d);

            // True whenever the chosen speed is nonzero; for example, to_angle 1 against
            // from_angle 0 gives 1 > eps.
            if(Math.Abs(from_angle - to_angle) > eps)
            {
                

                myanimation = new DoubleAnimation();
                myanimation.From = from_angle;
                myanimation.To = to_angle;
                // Set before the animation begins, so set_scale and the direction buttons see a
                // step in progress until rotx_completed clears it.
                Interlocked.Exchange(ref m_ani_runs, 1);
                myanimation.Duration = new Duration(TimeSpan.FromMilliseconds(50));           
                myanimation.Completed += new EventHandler(rotx_completed);
                rstf3d.Rotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, myanimation);
                t3gr.Children.Add(rstf3d);
                // The step's rotation is committed to the pose now; the animated transform only
                // shows the motion toward it.
                m_transformations.Append(rstf3d_no_ani.Value);
            }


            // Replaces the previous group, so a step still animating on the old group no longer
            // changes the view, although its Completed handler still runs.
            m_wpf_geometry.m_model.Transform = t3gr;
                 

        }

        

       

        /// <summary>
        /// Direction buttons set one speed to plus or minus one degree per step and clear the
        /// others. Copying m_ani_runs into m_stop keeps a running step's completion from chaining,
        /// because rotx below starts a new chain; with no step running, m_stop becomes 0.
        /// </summary>
        private void x_plus_Click(object sender, RoutedEventArgs e)
        {
            m_wx = 1;
            m_wy = 0;
            m_wz = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
          

            rotx();



        }

        /// <summary>
        /// Same pattern as x_plus_Click, turning the other way about x.
        /// </summary>
        private void x_minus_Click(object sender, RoutedEventArgs e)
        {
            m_wx = -1;
            m_wy = 0;
            m_wz = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
            rotx();
        }

        /// <summary>
        /// Zeroes all speeds and sets m_stop, so the running step's completion starts nothing and
        /// the pose reached stays in m_transformations. With no step running, m_stop stays 1 until
        /// a direction button copies m_ani_runs into it.
        /// </summary>
        private void stop_Click(object sender, RoutedEventArgs e)
        {
            m_wx = 0;
            m_wy = 0;
            m_wz = 0;
            Interlocked.Exchange(ref m_stop, 1);
        }

        /// <summary>
        /// Same pattern as x_plus_Click, about y, negative direction.
        /// </summary>
        private void y_minus_Click(object sender, RoutedEventArgs e)
        {
            m_wy = -1;
            m_wx = 0;
            m_wz = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
            rotx();
        }

        /// <summary>
        /// Same pattern as x_plus_Click, about y.
        /// </summary>
        private void y_plus_Click(object sender, RoutedEventArgs e)
        {
            m_wy = 1;
            m_wx = 0;
            m_wz = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
            rotx();
        }

        /// <summary>
        /// Same pattern as x_plus_Click, about z, negative direction.
        /// </summary>
        private void z_minus_Click(object sender, RoutedEventArgs e)
        {
            m_wz = -1;
            m_wx = 0;
            m_wy = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
            rotx();
        }

        /// <summary>
        /// Same pattern as x_plus_Click, about z.
        /// </summary>
        private void z_plus_Click(object sender, RoutedEventArgs e)
        {
            m_wz = 1;
            m_wx = 0;
            m_wy = 0;
            Interlocked.Exchange(ref m_stop, m_ani_runs);
            rotx();
        }

        /// <summary>
        /// Rebuilds after updating the flag, because add_plane reads m_normalize during
        /// update_crystal.
        /// </summary>
        private void normalize_Checked(object sender, RoutedEventArgs e)
        {
            if (normalize_checkBox.IsChecked == true)
            {
                m_normalize = true;
            }
            else
            {m_normalize = false;}
            
            update_crystal();
        }


        /// <summary>
        /// Maps the combo box index to a crystal class; an index outside 0 to 31 keeps the previous
        /// class. The raw index is kept in m_index_crystal_system because save_Click stores the
        /// index rather than the enum.
        /// </summary>
        private void crystemsystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_index_crystal_system = crystalsystem_comboBox.SelectedIndex;
            switch (crystalsystem_comboBox.SelectedIndex)
            {
                case 0:
                    m_crystal_system = Mathe3d.CrystalSystem.kubisch_hexakisoktaederisch;
                    break;
                case 1:
                    m_crystal_system = Mathe3d.CrystalSystem.kubisch_gyroidisch;                    
                    break;
                case 2:
                    m_crystal_system = Mathe3d.CrystalSystem.kubisch_hexakistetraederisch;
                    break;  
                case 3:
                    m_crystal_system = Mathe3d.CrystalSystem.kubisch_disdodekaederisch;
                    break;
                case 4:
                    m_crystal_system = Mathe3d.CrystalSystem.kubisch_tetraoidisch;
                    break;
                case 5:
                    m_crystal_system = Mathe3d.CrystalSystem.hexagonal_dihexagonal_dipyramidal;
                    break;
                case 6:
                    m_crystal_system = Mathe3d.CrystalSystem.hexagonal_hexagonal_dipyramidal;
                    break;
                case 7:
                    m_crystal_system = Mathe3d.CrystalSystem.hexagonal_dihexagonal_pyramidial;
                    break;
                case 8:
                    m_crystal_system = Mathe3d.CrystalSystem.hexagonal_hexagonal_trapezoedrisch;
                    break;
                case 9:
                    m_crystal_system = Mathe3d.CrystalSystem.hexagonal_hexagonal_pyramidal;
                    break;
                case 10:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_ditrigonal_skalenoedrisch;
                    break;
                case 11:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_ditrigonal_dipyramidal;
                    break;
                case 12:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_drigonal_dipyramidal;
                    break;
                case 13:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_ditrigonal_pyramidal;
                    break;
                case 14:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_trigonal_trapezoetrisch;
                    break;
                case 15:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_trigonal_rhomboedrisch;
                    break;
                case 16:
                    m_crystal_system = Mathe3d.CrystalSystem.trigonal_trigonal_pyramidal;
                    break;
                case 17:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_ditetragonal_dipyramidal;
                    break;
                case 18:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_dipyramidal;
                    break;
                case 19:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_ditetragonal_pyramidal;
                    break;
                case 20:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_trapezoedrisch;
                    break;
                case 21:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_skalenoederisch;
                    break;
                case 22:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_pyramidal;
                    break;
                case 23:
                    m_crystal_system = Mathe3d.CrystalSystem.tetragonal_disphenoidisch;
                    break;
                case 24:
                    m_crystal_system = Mathe3d.CrystalSystem.orthorhombisch_rhombisch_dipyramidial;
                    break;
                case 25:
                    m_crystal_system = Mathe3d.CrystalSystem.orthorhombisch_rhombisch_pyramidial;
                    break;
                case 26:
                    m_crystal_system = Mathe3d.CrystalSystem.orthorhombisch_rhombisch_disphenoidisch;
                    break;
                case 27:
                    m_crystal_system = Mathe3d.CrystalSystem.monoklin_monoklin_prismatisch;
                    break;
                case 28:
                    m_crystal_system = Mathe3d.CrystalSystem.monoklin_monoklin_domatisch;
                    break;
                case 29:
                    m_crystal_system = Mathe3d.CrystalSystem.monoklin_monoklin_sphenoidisch;
                    break;
                case 30:
                    m_crystal_system = Mathe3d.CrystalSystem.triklin_triklin_pinakoidal;
                    break;
                case 31:
                    m_crystal_system = Mathe3d.CrystalSystem.triklin_triklin_pedial;
                    break;
            }
            // After the rebuild, the new crystal's a, b, c and angles are copied into the bound
            // data, so the fields show the values that crystal reports for this class.
            update_crystal();

            // m_bindingdata is null only before the constructor assigns it; update_crystal has
            // then built nothing.
            if(m_bindingdata != null)
            {
                m_bindingdata.a = m_crystal.get_a();
                m_bindingdata.b = m_crystal.get_b();
                m_bindingdata.c = m_crystal.get_c();
                m_bindingdata.alpha = m_crystal.get_alpha();
                m_bindingdata.beta = m_crystal.get_beta();
                m_bindingdata.gamma = m_crystal.get_gamma();
            }

            // Stored selections, moved faces and measured items refer to faces of the previous
            // class, so all of them are dropped.
            m_selected_edges.Clear();
            m_selected_faces.Clear();
            m_move_faces.Clear();
            m_length_edge[0] = null;
            m_length_edge[1] = null;
            m_angle_edge1 = null;
            m_angle_edge2 = null;
            m_angle_face1 = null;
            m_angle_face2 = null;
        }

        
   
        /// <summary>
        /// Replaces edge with the current crystal's edge whose face1 and face2 ids match, in that
        /// order, and returns true. Edges lacking either face never match. Returns false and leaves
        /// edge unchanged when no edge matches.
        /// </summary>
        private bool update_edge(ref Konvex.Edge edge, Material material)
        {
            foreach (Mathe3d.Konvex.Edge e in m_crystal.m_edges)
            {
                if (e.face1() != null && edge.face1() != null && e.face2() != null && edge.face2() != null)
                {
                    if (e.face1().id() == edge.face1().id() && e.face2().id() == edge.face2().id())
                    {
                        edge = e;
                        return true;
                        
                    }

                }
            }

            return false;

        }

        /// <summary>
        /// Replaces face with the current crystal's face of the same id and returns true; otherwise
        /// it leaves face unchanged and returns false. This id match is what ties a stored face to
        /// its counterpart after each rebuild.
        /// </summary>
        private bool update_face(ref Konvex.Face face, Material material)
        {
            foreach (Mathe3d.Konvex.Face f in m_crystal.m_faces)
            {
                if (f.id() == face.id())
                {
                    face = f;
                    return true;   
                }
            }

            return false;

        }


        /// <summary>
        /// Returns the angle in degrees between the two chosen edges, or 0 if either edge is unset,
        /// no longer found, or of zero length. Both stored edges are first replaced by their
        /// counterparts in the current crystal, so the result follows every rebuild.
        /// </summary>
        public double get_angle_edges()
        {
            if (m_angle_edge1 == null || m_angle_edge2 == null)
            { return 0; }


            MaterialGroup medge = new MaterialGroup();
            Color edgecolor = Colors.Green;
            Material matedge = new DiffuseMaterial(new SolidColorBrush(edgecolor));
            medge.Children.Add(matedge);
            Material emissive = new EmissiveMaterial(new SolidColorBrush(edgecolor));
            medge.Children.Add(emissive);

            if(false == update_edge(ref m_angle_edge1, medge))
            { return 0; }

            if (false == update_edge(ref m_angle_edge2, medge))
            { return 0; }

            // The second edge is taken from end to begin, the reverse of the first.
            Vector3d v1 = m_angle_edge1.end() - m_angle_edge1.begin(); 
            Vector3d v2 = m_angle_edge2.begin() - m_angle_edge2.end();

            // For a face that both edges share, each vector is reversed when that face reports
            // orientation -1 for the edge's begin and end. If both faces are shared, the check
            // runs twice and a vector can be reversed twice.
            if(m_angle_edge1.face1() == m_angle_edge2.face2() || m_angle_edge1.face1() == m_angle_edge2.face1())
            {
                if (m_angle_edge1.face1().orientation(m_angle_edge1.begin(), m_angle_edge1.end()) == -1)
                {
                    v1 = -1 * v1;
                }
                if (m_angle_edge1.face1().orientation(m_angle_edge2.begin(), m_angle_edge2.end()) == -1)
                {
                    v2 = -1 * v2;
                }
            }

            if (m_angle_edge1.face2() == m_angle_edge2.face2() || m_angle_edge1.face2() == m_angle_edge2.face1())
            {
                if (m_angle_edge1.face2().orientation(m_angle_edge1.begin(), m_angle_edge1.end()) == -1)
                {
                    v1 = -1 * v1;
                }
                if (m_angle_edge1.face2().orientation(m_angle_edge2.begin(), m_angle_edge2.end()) == -1)
                {
                    v2 = -1 * v2;
                }
            }


            // normalize() fails for a zero-length vector, and such a degenerate edge gives 0.
            if (false == v1.normalize())
            { return 0; }

            if (false == v2.normalize())
            { return 0; }

            // Rounding can put the dot product of parallel edges just past 1, so it is kept in
            // [-1, 1]. The result is in degrees, from 0 to 180. For example, a dot product of 0
            // gives 90.
            double angle_inner_product = Math.Max(-1.0, Math.Min(1.0, v1 * v2));
            double angle_in_degree = Math.Acos(angle_inner_product) * 180 / Math.PI;

            return angle_in_degree;




        }


        /// <summary>
        /// Returns the angle in degrees between the plane normals of the two chosen faces, after
        /// replacing each face with its current counterpart. Returns 0 if either face is unset or
        /// missing. Normals pointing the same way give 0, and opposite normals give 180.
        /// </summary>
        public double get_angle_faces()
        {
            if (m_angle_face1 == null || m_angle_face2 == null)
            { return 0; }


            MaterialGroup selectedfacegroup = new MaterialGroup();
            Color selectedcolor = Colors.Crimson;
            Material selectedcol = new DiffuseMaterial(new SolidColorBrush(selectedcolor));
            selectedfacegroup.Children.Add(selectedcol);

            if (false == update_face(ref m_angle_face1, selectedfacegroup))
            { return 0; }

            if (false == update_face(ref m_angle_face2, selectedfacegroup))
            { return 0; }

            Vector3d v1 = m_angle_face1.m_plane.n();
            Vector3d v2 = m_angle_face2.m_plane.n();


            // Clamped for the same rounding reason as in get_angle_edges.
            double angle_inner_product = Math.Max(-1.0, Math.Min(1.0, v1 * v2));
            double angle_in_degree = Math.Acos(angle_inner_product) * 180 / Math.PI;

            return angle_in_degree;



        }

        /// <summary>
        /// Returns the Euclidean length of measuring edge 0 or 1 after finding it in the current
        /// crystal, or 0 if that slot is empty or its edge is gone. For example, begin (0,0,0) and
        /// end (3,4,0) give 5. index must be 0 or 1, the size of m_length_edge.
        /// </summary>
        public double get_length_edge(int index)
        {
            if (m_length_edge[index] == null)
            { return 0; }

                 

            MaterialGroup medge = new MaterialGroup();
            Color edgecolor = Colors.Orange;
            Material matedge = new DiffuseMaterial(new SolidColorBrush(edgecolor));
            medge.Children.Add(matedge);
            Material emissive = new EmissiveMaterial(new SolidColorBrush(edgecolor));
            medge.Children.Add(emissive);

            

            if (false == update_edge(ref m_length_edge[index], medge))
            {return 0; }

            return (m_length_edge[index].end() - m_length_edge[index].begin()).length();
                        
        }


        
        /// <summary>
        /// Clears only the highlight lists and redraws; m_move_faces and the measuring faces and
        /// edges stay.
        /// </summary>
        public void clear_selected()
        {
            m_selected_faces.Clear();
            m_selected_edges.Clear();
             draw3d();
        }

        /// <summary>
        /// Matches with face.is_equal against each stored face, so a different Face object can
        /// still count as selected.
        /// </summary>
        public bool is_selected(Mathe3d.Konvex.Face face)
        {
            return m_selected_faces.Exists(face.is_equal);            
        }


        /// <summary>
        /// Faces and edges picked for measuring. They are kept across rebuilds, matched again by
        /// face id in the getters, and reset when the crystal class changes.
        /// </summary>
        public Mathe3d.Konvex.Edge m_angle_edge1 = null;
        public Mathe3d.Konvex.Edge m_angle_edge2 = null;

        public Mathe3d.Konvex.Face m_angle_face1 = null;
        public Mathe3d.Konvex.Face m_angle_face2 = null;

        /// <summary>
        /// One slot per length field: index 0 feeds length_edge and index 1 feeds length_edge_2.
        /// </summary>
        public Konvex.Edge[] m_length_edge = new Mathe3d.Konvex.Edge[2];

        /// <summary>
        /// these faces will be moved parallel to the initial position
        /// </summary>
        public IList<Mathe3d.Konvex.Face>  m_move_faces = new List<Mathe3d.Konvex.Face>();
        /// <summary>
        /// Selected items are highlighted by draw3d, and selected entries of m_move_faces follow
        /// the move slider in move_faces.
        /// </summary>
        private List<Mathe3d.Konvex.Face>  m_selected_faces = new List<Mathe3d.Konvex.Face>();
        private List<Mathe3d.Konvex.Edge>  m_selected_edges = new List<Mathe3d.Konvex.Edge>();
        
        /// <summary>
        /// Sets the last position far off, so the next drag move computes l of about 2e8 (offsets
        /// near 1e7 and 1e9, times 0.2). That exceeds 10000, so Grid_MouseMove only records the new
        /// position and a press never makes the view jump. The hit test then runs with
        /// LeftButtonDown true to pick.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            m_last_posistion = new Point(10000000, 1000000000);
            Point current_left_pos = args.GetPosition(mainViewport);
            hittest(current_left_pos, true);


        }

        /// <summary>
        /// With a selector active, finds what lies under the mouse. An edge within half the edge
        /// thickness takes precedence, and a face is looked up only when no edge is found. A change
        /// of the hovered item is redrawn as a highlight. On a click the selector decides: add_edge
        /// true appends the edge, add_face true appends the face, and add_face false removes the
        /// equal face, so clicking a face can toggle it.
        /// </summary>
        private void hittest(Point mouseposition, bool LeftButtonDown)
        {
            if(m_selector == null)
            { return; }

            HitTestResult result = VisualTreeHelper.HitTest(mainViewport, mouseposition);
            if (result is RayMeshGeometry3DHitTestResult)
            {
                Point3D point = ((RayMeshGeometry3DHitTestResult)result).PointHit;
                Point3d point_hit = new Point3d(point.X, point.Y, point.Z);

                 Konvex.Edge current_edge = null;
                // Edges are searched only when m_select_edges is positive; otherwise current_edge
                // stays null and the face branch runs.
                if(m_selector.m_select_edges > 0)
                {
                     current_edge = m_crystal.find_edge(point_hit, m_bindingdata.size_edges * 0.5);
                }
              

                if (current_edge != m_last_edge)
                {
                    m_last_edge = current_edge;                    
                    draw3d();

                }
                if (current_edge != null)
                {
                    
                    if (LeftButtonDown)
                    {
                            // When add_edge returns false, the edge is neither added nor removed.
                            if (m_selector.add_edge(current_edge)) 
                            { m_selected_edges.Add(current_edge); }
                            draw3d();
                     
                    }                    
                }
                else
                {
                    Mathe3d.Konvex.Face current_face = null;
                    if(m_selector.m_select_faces > 0)
                    {
                        current_face = m_crystal.find_face(point_hit);  
                    }
                    
                    if (current_face != m_last_face)
                    {
                        m_last_face = current_face;
                        draw3d();


                    }
                    if (current_face != null)
                    {
                        if (LeftButtonDown)
                        {
                            if (m_selector.add_face(current_face)) 
                            { m_selected_faces.Add(current_face);  }
                            else
                            { m_selected_faces.Remove(m_selected_faces.Find(current_face.is_equal)); }
                            draw3d();
                        }                        
                    }    
                }    
            }  

        }





        /// <summary>
        /// Each mode button replaces the current selector, so only one picking mode is active at a
        /// time.
        /// </summary>
        private void button_angle_edge_Click(object sender, RoutedEventArgs e)
        {
            m_selector = new SelectorAngleEdges(this);
        }

        private void button_angle_face_Click(object sender, RoutedEventArgs e)
        {
            m_selector = new SelectorAngleFaces(this);
        }

        private void length_edge_Click(object sender, RoutedEventArgs e)
        {
            // Uses slot 0 of m_length_edge; length_edge_2_Click uses slot 1.
            m_selector = new SelectorLengthEdges(this, 0);
        }

        private void select_face_button_Click(object sender, RoutedEventArgs e)
        { 
            m_selector = new SelectoreMoveFaces(this);
        }

        /// <summary>
        /// Clears moved faces and selections and redraws without rebuilding, so the current solid
        /// keeps its moved planes until the next update_crystal.
        /// </summary>
        private void clear_button_Click(object sender, RoutedEventArgs e)
        {
            m_move_faces.Clear();
            m_selected_faces.Clear();
            m_selected_edges.Clear();
            draw3d();
        }

        /// <summary>
        /// Writes stored face offsets into the freshly built m_crystal; update_crystal calls it
        /// before generation. d_max() scales the slider: a selected face gets offset move_faces *
        /// d, for example 0.5 * 4 = 2, and stores it in its reference entry. Unselected faces keep
        /// their last stored offset. The normal comes from the current crystal's face with the same
        /// id, or from the reference face when no id matches.
        /// </summary>
        public void move_faces()
        {            
            double d = m_bindingdata.d_max();

            foreach (Mathe3d.Konvex.Face reference_face in m_move_faces)
            {
                Mathe3d.Konvex.Face face = reference_face;
                // face is a local variable, so the list entry itself is not replaced by the
                // crystal's face object.
                update_face(ref face, null);
                if (face != null)
                {
                    if (true == is_selected(face))
                    {
                        reference_face.m_plane = new Mathe3d.Plane(reference_face.m_plane.n(), m_bindingdata.move_faces * d);
                    }

                    m_crystal.set_plane(reference_face.id(), face.m_plane.n(), reference_face.m_plane.d());
                }
                
            }
        }
        /// <summary>
        /// Drops moved faces, selections, hover and selector, then rebuilds so every face returns
        /// to the planes given by the bound data.
        /// </summary>
        private void reset_move_Click(object sender, RoutedEventArgs e)
        {
            m_move_faces.Clear();
            m_selected_faces.Clear();
            m_selected_edges.Clear();
            m_last_edge = null;
            m_last_face = null;
            m_selector = null;
            update_crystal();             
        }

        private void length_edge_2_Click(object sender, RoutedEventArgs e)
        {
            m_selector = new SelectorLengthEdges(this, 1);
        }

        /// <summary>
        /// Resets the pose to the current scale followed by a -90 degree turn about x, discarding
        /// all rotations; a new Matrix3D is the identity. Keeping m_scale here lets set_scale keep
        /// working with ratios after a reset.
        /// </summary>
        private void init_transformations ()
        {
            m_transformations = new Matrix3D();
            ScaleTransform3D stf3d = new ScaleTransform3D(m_scale, m_scale, m_scale);
            m_transformations.Append(stf3d.Value);            
            RotateTransform3D rstf3d = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), -90)); // oriantation of z is upward in OpenGl
            m_transformations.Append(rstf3d.Value);
          
        }

        /// <summary>
        /// Stops button rotation and returns the view to the base pose; rotx with all speeds 0 only
        /// applies the static matrix.
        /// </summary>
        private void remove_Click(object sender, RoutedEventArgs e)
        {
            m_wx = 0;
            m_wy = 0;
            m_wz = 0;           
            Interlocked.Exchange(ref m_stop, 1);

            init_transformations();


            rotx();
        }

        /// <summary>
        /// Without the left button, the mouse only hovers through hittest. With the left or right
        /// button held, the view rotates like a trackball. The mesh points under the previous and
        /// current mouse positions are turned by the model's transform and treated as vectors from
        /// the origin. The rotation that takes the old vector to the new one is appended to
        /// m_transformations.
        /// </summary>
        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point current_left_pos = e.GetPosition(mainViewport);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                hittest(current_left_pos, false);
            }

            if (e.LeftButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
            { return; }


            double diff_x = current_left_pos.X - m_last_posistion.X;
            double diff_y = current_left_pos.Y - m_last_posistion.Y;

            // get 3d vectors
            HitTestResult result = VisualTreeHelper.HitTest(mainViewport, current_left_pos);
            // The previous position is hit-tested too, so both ends of the move must be on the
            // crystal; otherwise the move is skipped, but its position is still recorded.
            HitTestResult result2 = VisualTreeHelper.HitTest(mainViewport, m_last_posistion);


            m_last_posistion = current_left_pos;

            // l serves only as a jump guard after the far-off reset in Grid_MouseLeftButtonDown.
            double l = Math.Sqrt(diff_x * diff_x + diff_y * diff_y) * 0.2;

            if (l > 10000)
            { return; }
 

            RayMeshGeometry3DHitTestResult hr3d_1 = result as RayMeshGeometry3DHitTestResult;
            RayMeshGeometry3DHitTestResult hr3d_2 = result2 as RayMeshGeometry3DHitTestResult;
            if(hr3d_1 == null)
            { return; }
            
            if(hr3d_2 == null)
            { return; }

            Point3D p1 = hr3d_1.PointHit;
            Point3D p2 = hr3d_2.PointHit;

            // PointHit is in the model's own coordinates; applying the model transform gives the
            // points as currently shown, so the rotation follows what the user sees.
            p1 = m_wpf_geometry.m_model.Transform.Transform(p1);
            p2 = m_wpf_geometry.m_model.Transform.Transform(p2);             

            Vector3D v = p1 - new Point3D(0, 0, 0);
            Vector3D v2 = p2 - new Point3D(0, 0, 0);

            // The axis v2 x v, with the angle between the two vectors, turns the old point toward
            // the new one. AngleBetween returns degrees, as AxisAngleRotation3D expects. Parallel
            // vectors give a near-zero axis and are skipped.
            Vector3D rotateaxis = Vector3D.CrossProduct(v2, v);
            double rotateangle = Vector3D.AngleBetween(v, v2);


            if (rotateaxis.Length < eps)
            { return; }
           
            rotateaxis.Normalize();

            RotateTransform3D rstf3d = new RotateTransform3D(new AxisAngleRotation3D(rotateaxis, rotateangle));
            m_transformations.Append(rstf3d.Value);          

            // rotx runs with the current speeds before they are zeroed, so a drag ends button
            // rotation once the step already started completes.
            rotx();
            m_wx = 0;
            m_wy = 0;
            m_wz = 0;

        }

        /// <summary>
        /// Writes m_crystal as an OFF file chosen through a WinForms dialog; any exception shows an
        /// error message instead.
        /// </summary>
        private void save_OFF_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_crystal.save_OFF(saveFileDialog1.FileName);

                }
            }
            catch
            {
                MessageBox.Show("Fehler beim Speichern");
            }
        }

        /// <summary>
        /// Loads an OFF file into m_crystal and redraws without calling update_crystal. The next
        /// parameter change builds a new Crystal from the bound data, which replaces the loaded
        /// solid.
        /// </summary>
        private void load_OFF_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.OpenFileDialog OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                if (OpenFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_crystal.load_OFF(OpenFileDialog1.FileName);
                    draw3d();
                }
            }
            catch
            {
                MessageBox.Show("Fehler beim Laden");
            }
        }

        /// <summary>
        /// Saves the bound parameters, the combo index and each moved face's id, offset d and
        /// normal n as XML through XmlSerializer; load_Click reads the same layout.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    StreamWriter writer = new StreamWriter(saveFileDialog1.FileName);
                    XmlData data = new XmlData();
                    m_bindingdata.get_xmldata(ref data);

                    data.crystal_system = this.m_index_crystal_system;
                    data.moved_faces = new List<XmlData.Face>();
                    // faces to be moved
                    foreach (Mathe3d.Konvex.Face face in m_move_faces)
                    {
                        XmlData.Face f = new XmlData.Face();
                        f.id = face.id();
                        f.d = face.m_plane.d();
                        f.n = face.m_plane.n();
                        data.moved_faces.Add(f);                        
                    }

                    XmlSerializer serializer = new XmlSerializer(data.GetType());
                    serializer.Serialize(writer, data);

                    writer.Close();
                }
            }
            catch
            {
                MessageBox.Show("Fehler beim Speichern"); 
            }
            
        }

      

        

        /// <summary>
        /// Restores a saved XML state, and the order matters. Setting the combo index first means
        /// that, if the index changes, the selection handler rebuilds, copies the class's lattice
        /// values into the bound data and clears m_move_faces. Only after that are the moved faces
        /// and saved bound values restored and the crystal rebuilt. Loaded faces are new Face
        /// objects matched by id in move_faces; they are not selected, so they keep their saved
        /// offsets.
        /// </summary>
        private void load_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.OpenFileDialog OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                if (OpenFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(XmlData));
                    XmlData data;
                    using (StreamReader reader = new StreamReader(OpenFileDialog1.FileName))
                    { data = (XmlData)serializer.Deserialize(reader); }

                    crystalsystem_comboBox.SelectedIndex = data.crystal_system;

                    
                    m_move_faces.Clear();

                    foreach (XmlData.Face face in data.moved_faces)
                    {

                        Mathe3d.Konvex.Face f = new Konvex.Face(new Plane(face.n, face.d), face.id);
                        m_move_faces.Add(f);
                    }

                    m_bindingdata.set_xmldata(data);
                    update_crystal();
                }
            }
            catch
            {
                MessageBox.Show("unbekannter Fehler beim Laden");

            }




        }

        /// <summary>
        /// Ends the current picking mode, clears hover highlights and redraws; selections made so
        /// far stay.
        /// </summary>
        public void clearSelector()
        {
            m_last_edge = null;
            m_last_face = null;
            m_selector = null;
            draw3d();
        }

        /// <summary>
        /// Tolerance for near-zero plane offsets, rotation steps and drag axes.
        /// </summary>
        private const double eps = 1e-07;
        /// <summary>
        /// Threshold for comparing the bound a, b and c with the crystal's values in
        /// update_crystal.
        /// </summary>
        private const double eps_bin = 1e-18;

        /// <summary>
        /// Hovered edge and face, drawn highlighted by draw3d; null when nothing is hovered.
        /// </summary>
        Konvex.Edge m_last_edge = null;
        Konvex.Face m_last_face = null;
        /// <summary>
        /// Absolute scale already contained in m_transformations; set_scale appends only ratios to
        /// it.
        /// </summary>
        double m_scale = 1.0;
        /// <summary>
        /// Accumulated view pose: the scale, the base turn, every committed rotation step and every
        /// drag rotation, in the order they were appended.
        /// </summary>
        Matrix3D m_transformations = new Matrix3D();
        BindingData m_bindingdata;
        /// <summary>
        /// Previous mouse position for drag rotation; a left press sets it far off.
        /// </summary>
        Point m_last_posistion;
        /// <summary>
        /// Active picking mode; null disables hit testing.
        /// </summary>
        Selector m_selector = null;
        bool m_normalize;
        /// <summary>
        /// Class used for the next Crystal, set from the combo box.
        /// </summary>
        CrystalSystem m_crystal_system = CrystalSystem.kubisch_hexakisoktaederisch;
        int m_index_crystal_system = 0;
        /// <summary>
        /// Replaced by a new object on each update_crystal.
        /// </summary>
        public Mathe3d.Crystal m_crystal = null;
        /// <summary>
        /// Rotation per step in degrees about x, y and z; the direction buttons set one of them to
        /// plus or minus 1.
        /// </summary>
        private double m_wx;
        private double m_wy;
        private double m_wz;
        /// <summary>
        /// Per window, so one window's animation chain never stops or doubles another's.
        /// </summary>
        private int m_stop;
        /// <summary>
        /// 1 from the start of a rotation step until rotx_completed runs; set_scale reads it, and
        /// the direction buttons copy it into m_stop.
        /// </summary>
        private int m_ani_runs;
        private WPFGeometry3d m_wpf_geometry;     
        

    }
}

/*
 * Draws a line chart by mapping the Points series into the pixel space of the canvas element.
 * Points and the four axis bounds share one change callback, and a canvas resize triggers the same
 * recompute. UpdateTransformedPoints publishes TransformedPoints, holding the mapped points only,
 * and PolyPoints, holding those points plus two bottom-edge points.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;


namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class BasicLineChart : UserControl
    {
        public BasicLineChart()
        {
            InitializeComponent();
            // Every mapped coordinate is scaled by the canvas's ActualWidth and ActualHeight,
            // which stay 0 until layout runs, so the points must be recomputed on each resize or
            // they keep the old scale.
            canvas.SizeChanged += (s, e) => UpdateTransformedPoints();
        }

        #region Properties

        public PointCollection TransformedPoints
        {
            get { return (PointCollection) GetValue(TransformedPointsProperty); }
            set { SetValue(TransformedPointsProperty, value); }
        }

        public PointCollection PolyPoints
        {
            get { return (PointCollection) GetValue(PolyPointsProperty); }
            set { SetValue(PolyPointsProperty, value); }
        }

        public double MinX
        {
            get { return (double)GetValue(MinXProperty); }
            set { SetValue(MinXProperty, value); }
        }

        public double MinY
        {
            get { return (double) GetValue(MinYProperty); }
            set { SetValue(MinYProperty, value); }
        }

        public double MaxX
        {
            get { return (double) GetValue(MaxXProperty); }
            set { SetValue(MaxXProperty, value); }
        }

        public double MaxY
        {
            get { return (double) GetValue(MaxYProperty); }
            set { SetValue(MaxYProperty, value); }
        }

        public Color DeepColor
        {
            get { return (Color) GetValue(DeepColorProperty); }
            set { SetValue(DeepColorProperty, value); }
        }

        public Color LightColor
        {
            get { return (Color) GetValue(LightColorProperty); }
            set { SetValue(LightColorProperty, value); }
        }

        public IEnumerable<Point> Points
        {
            get { return (IEnumerable<Point>) GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty TransformedPointsProperty =
            DependencyProperty.Register("TransformedPoints", typeof(PointCollection), typeof(BasicLineChart),
                                        new PropertyMetadata());

        public static readonly DependencyProperty PolyPointsProperty =
            DependencyProperty.Register("PolyPoints", typeof(PointCollection), typeof(BasicLineChart),
                                        new PropertyMetadata());

        public static readonly DependencyProperty MinXProperty =
            DependencyProperty.Register("MinX", typeof (double), typeof (BasicLineChart),
                                        new PropertyMetadata(0.0, OnPointsChanged));

        public static readonly DependencyProperty MinYProperty =
            DependencyProperty.Register("MinY", typeof (double), typeof (BasicLineChart),
                                        new PropertyMetadata(0.0, OnPointsChanged));

        public static readonly DependencyProperty MaxXProperty =
            DependencyProperty.Register("MaxX", typeof (double), typeof (BasicLineChart),
                                        new PropertyMetadata(0.0, OnPointsChanged));


        public static readonly DependencyProperty MaxYProperty =
            DependencyProperty.Register("MaxY", typeof (double), typeof (BasicLineChart),
                                        new PropertyMetadata(0.0, OnPointsChanged));

        public static readonly DependencyProperty DeepColorProperty =
            DependencyProperty.Register("DeepColor", typeof (Color), typeof (BasicLineChart),
                                        new PropertyMetadata());

        public static readonly DependencyProperty LightColorProperty =
            DependencyProperty.Register("LightColor", typeof (Color), typeof (BasicLineChart),
                                        new PropertyMetadata());

        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof (IEnumerable<Point>), typeof (BasicLineChart),
                                        new PropertyMetadata(null, OnPointsChanged));

        /// <summary>
        /// Points and all four bounds use this callback, so changing any of them rebuilds both
        /// point collections for that chart instance.
        /// </summary>
        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BasicLineChart) d).UpdateTransformedPoints();
        }

        private void UpdateTransformedPoints()
        {
            // With no data, an empty TransformedPoints is published so bindings see an empty line
            // rather than a null collection.
            if (Points == null)
            {
                TransformedPoints = new PointCollection();
                return;
            }
            
            // Each point maps linearly from the box MinX..MaxX by MinY..MaxY onto the canvas; for
            // example with X 0..10, Y 0..100 and a 200x50 canvas, (5, 25) gives rx 0.5 and ry
            // 0.25, flipped to 0.75, so (100, 37.5).
            var points = Points.Select(p =>
                {
                    var x = p.X - MinX;
                    var y = p.Y - MinY;
                    // A zero range (MaxX equal to MinX, or MaxY equal to MinY) makes the divisions
                    // below give infinity or NaN in double arithmetic rather than throw.
                    var width = MaxX - MinX;
                    var height = MaxY - MinY;
                    var rx = x/width;
                    var ry = y/height;
                    // Inverts the vertical ratio because canvas y grows downward, so MinY lands on
                    // the bottom edge and MaxY on the top.
                    ry = 1 - ry;
                    var canvasX = rx*canvas.ActualWidth;
                    var canvasY = ry*canvas.ActualHeight;
                    return new Point(canvasX, canvasY);
                }).ToList();

                
            // Built before the inserts below, so TransformedPoints holds exactly one mapped point
            // per input point.
            TransformedPoints = new PointCollection(points);

            // The guard is needed because First and Last throw on an empty list.
            if (points.Any())
            {
                // Drops vertical legs to the control's ActualHeight at the first and last x, so
                // PolyPoints outlines the region between the line and the bottom edge.
                points.Insert(0, new Point(points.First().X, ActualHeight));
                points.Add(new Point(points.Last().X, ActualHeight));
            }

            PolyPoints = new PointCollection(points);
        }

        #endregion
    }
}

/*
 * Scatters 2D sample offsets inside the unit disc and exports them as an HLSL float2 array. Moving
 * the tap slider or clicking the diagram reruns update, which refills the shared tap list by
 * random rejection sampling and then repaints the diagram. The diagram holds that same list, and
 * getHLSL reads it directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;

namespace FilterKernelGenerator
{
    public class PoissonKernel
    {
        /// <summary>
        /// Offset as a fraction of the disc radius, with x*x + y*y between 1/count and 1.
        /// </summary>
        struct Tap
        {
            public float x;
            public float y;

            public Tap(float _x, float _y)
            {
                x = _x;
                y = _y;
            }
        }

        /// <summary>
        /// Draws the unit circle, each tap as a blue dot, and the center in green; a mouse release
        /// on it raises Click.
        /// </summary>
        class Diagram : FrameworkElement
        {
            private LinkedList<Tap> taps;
            private Pen center_pen;
            private Pen circle_pen;
            private Pen tap_pen;

            public delegate void ClickEventHandler();


            public Diagram(LinkedList<Tap> t)
            {
                taps = t;
                circle_pen = new Pen(new SolidColorBrush(Colors.Black), 1);
                tap_pen = new Pen(new SolidColorBrush(Colors.Blue), 1);
                center_pen = new Pen(new SolidColorBrush(Colors.Green), 1);
            }


            protected override void OnRender(DrawingContext context)
            {
                base.OnRender(context);
                Point center, p;
                // 0.48 of the shorter side keeps the circle inside the element with a small
                // margin.
                double r = ActualWidth > ActualHeight
                    ? ActualHeight * 0.48 : ActualWidth * 0.48;

                center = new Point(ActualWidth * 0.5, ActualHeight * 0.5);

                context.DrawEllipse(null, circle_pen, center, r, r);
                p = new Point();
                foreach (Tap t in taps)
                {
                    p.X = center.X + t.x * r;
                    p.Y = center.Y + t.y * r;
                    context.DrawEllipse(null, tap_pen, p, 2, 2);
                }
                context.DrawEllipse(null, center_pen, center, 2, 2);
            }

            protected override Size MeasureOverride(Size availableSize)
            {
                return availableSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                return finalSize;
            }

            /// <summary>
            /// Both overrides report a hit for any test, so a click anywhere in the element, not
            /// only on drawn strokes, reaches OnMouseUp.
            /// </summary>
            protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
            {
                return new GeometryHitTestResult(this, IntersectionDetail.NotCalculated);
            }

            protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
            {
                return new GeometryHitTestResult(this, IntersectionDetail.NotCalculated);
            }

            /// <summary>
            /// Any button release raises Click, which PoissonKernel wires to regenerate.
            /// </summary>
            protected override void  OnMouseUp(MouseButtonEventArgs e)
            {
                base.OnMouseUp(e);
                Click();
            }

            public void update()
            {
                InvalidateVisual();
            }

            public event ClickEventHandler Click;
        };

        LinkedList<Tap> taps = new LinkedList<Tap>();
        NumberFormatInfo format = new NumberFormatInfo();
        private StackPanel dlg;
        Diagram diagram;
        Label taps_label;
        Slider taps_slider;

        /// <summary>
        /// Same count, new random layout. taps.Count equals the last requested count because update
        /// returns only once the list is full.
        /// </summary>
        private void regenerate()
        {
            update(taps.Count);
        }

        /// <summary>
        /// Picks random points in the square [-1, 1] until one lies in the ring between squared
        /// radius 1/tap_count and 1. It keeps the point only if its squared distance to every
        /// accepted tap is at least that same value. With 16 taps, the minimum radius and the
        /// minimum spacing are both 0.25.
        /// </summary>
        private void update(int tap_count)
        {
            Random r = new Random();
            taps.Clear();
            float min2 = 1.0f / tap_count;
            float x, y, sd2;
            bool is_added;

            while (taps.Count < tap_count)
            {
                do
                {
                    x = (((float)r.NextDouble() - 0.5f) * 2);
                    y = (((float)r.NextDouble() - 0.5f) * 2);
                    sd2 = x * x + y * y;
                } while (sd2 < min2 || sd2 > 1);

                is_added = true;
                foreach (Tap t in taps)
                {
                    float dx = t.x - x;
                    float dy = t.y - y;
                    float d2 = dx * dx + dy * dy;
                    if (d2 < min2)
                    {
                        is_added = false;
                        break;
                    }
                }
                if (!is_added)
                    continue;
                taps.AddLast(new Tap(x, y));
            }

            diagram.update();
        }


        public UIElement Dialog
        {
            get
            {
                return dlg;
            }
        }
      
        /// <summary>
        /// The diagram and its Click handler exist before the slider value is assigned, because
        /// that assignment runs taps_ValueChanged, which samples the taps and repaints.
        /// </summary>
        public PoissonKernel()
        {                                    
            // options dialog
            dlg = new StackPanel();            
            dlg.Margin = new Thickness(10.0, 15.0, 10.0, 10.0);
            dlg.VerticalAlignment = VerticalAlignment.Center;
           
            diagram = new Diagram(taps);
            diagram.Margin = new Thickness(0, 0, 0, 30);
            diagram.Height = 160;
            diagram.Click += new Diagram.ClickEventHandler(regenerate);
            dlg.Children.Add(diagram);

            // tap count
            taps_label = new Label();
            taps_label.Padding = new Thickness(0, 0, 0, 5);
            taps_label.Content = "Taps:";
            dlg.Children.Add(taps_label);

            taps_slider = new Slider();
            taps_slider.Minimum = 2;
            taps_slider.Maximum = 64;
            taps_slider.SmallChange = 1;
            taps_slider.LargeChange = 8;
            taps_slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
            taps_slider.TickFrequency = 1;
            taps_slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(taps_ValueChanged);
            taps_slider.Margin = new Thickness(0, 0, 0, 20);
            dlg.Children.Add(taps_slider);

            taps_slider.Value = 12;
            



            format.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Fractional slider values are truncated to whole tap counts.
        /// </summary>
        void taps_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {            
            update((int)e.NewValue);
            taps_label.Content = "Taps: " + taps.Count;
        }       
        
        
        /// <summary>
        /// Each coordinate gets eight decimals plus a literal 'f' suffix, right-aligned to twelve
        /// characters, and the counter leaves the comma off the last entry. No center tap is added.
        /// </summary>
        public string getHLSL()
        {
            string hlsl = "const unsigned int poisson_kernel_size = " + taps.Count.ToString() + ";\r\n" +
                "const float2 poisson_kernel[poisson_kernel_size] = {\r\n";

            int i = 0;
            
            foreach (Tap t in taps)
            {
                hlsl += "  float2(" + string.Format(format, "{0, 12},{1, 12}",
                    t.x.ToString("0.00000000f", format),
                    t.y.ToString("0.00000000f", format));
                if (++i < taps.Count)
                    hlsl += "),\r\n";
                else
                    hlsl += ")\r\n";
            }
            hlsl += "};\r\n";
            return hlsl;
        }
    };
}

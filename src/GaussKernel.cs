/*
 * Builds a one-dimensional Gaussian filter kernel from three sliders and exports it as HLSL
 * constants. The size and scale sliders rebuild the tap positions, while the sigma slider only
 * recomputes weights at the existing positions. Both paths evaluate gauss, normalize against the
 * separate center weight w0, and pass w0 and the spacing to the nested diagram. The diagram holds
 * the same tap list instance, so it always draws what update_size or update_sigma last left there,
 * and getHLSL reads that list too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;

namespace FilterKernelGenerator
{
    public class GaussKernel
    {
        /// <summary>
        /// One off-center sample: offset x along the filter axis and its weight; y is always 0 here
        /// and is never read.
        /// </summary>
        class Tap
        {
            public float x;
            public float y;
            public float weight;

            public Tap(float _x, float _y, float _w)
            {
                x = _x;
                y = _y;
                weight = _w;
            }
        }

        
        /// <summary>
        /// Plots each tap as a vertical line from a baseline to its weight, draws a green center
        /// line for w0, and labels the largest offset and w0.
        /// </summary>
        class Diagram : FrameworkElement
        {
            /// <summary>
            /// Owned and refilled by GaussKernel; the diagram only reads it while rendering.
            /// </summary>
            private LinkedList<Tap> taps;
            private Pen center_pen;
            private Pen line_pen;
            private Pen circle_pen;
            private double w0 = 1;
            private double scale = 1;
            private Typeface typeface = new Typeface("Verdana");

            public Diagram(LinkedList<Tap> t)
            {
                taps = t;
                line_pen = new Pen(new SolidColorBrush(Colors.LightSteelBlue), 1);
                circle_pen = new Pen(new SolidColorBrush(Colors.Blue), 1);
                center_pen = new Pen(new SolidColorBrush(Colors.Green), 1);
            }

            /// <summary>
            /// Maps an offset to pixels around the horizontal middle. For an even size n the
            /// outermost offset is n/2*scale, so it lands at 0.9 of the half width: width 200, n
            /// 16, scale 1, x 8 gives 100 + 8*100*1.8/16 = 190.
            /// </summary>
            private double getX(double x)
            {                
                double ox = ActualWidth * 0.5;
                return ox + (x * ox * 1.8) / (scale * taps.Count);
            }

            /// <summary>
            /// Scales weights relative to the center weight: 0 maps to 0.9 of the height and w0 to
            /// 0.2, so the center line is the tallest and taps show as fractions of it.
            /// </summary>
            private double getY(double y)
            {                
                return ((1 - y / w0) * 0.7 + 0.2) * ActualHeight;
            }

            protected override void OnRender(DrawingContext context)
            {
                base.OnRender(context);
                Point a, b;
                double maxX;
                
                a = new Point();
                b = new Point();
                // The list is built in ascending order, so the last tap has the largest positive
                // offset.
                maxX = taps.Last.Value.x;
               
                // draw taps                                
                foreach (Tap t in taps)
                {                       
                    a.X = b.X = getX(t.x);
                    a.Y = getY(0);
                    b.Y = getY(t.weight);                    
                    context.DrawLine(line_pen, a, b);
                    context.DrawEllipse(null, circle_pen, b, 2, 2);
                }

                // draw center
                a.X = b.X = getX(0);
                // a.Y still holds the baseline from the loop, so the center line starts level with
                // the taps.
                b.Y = getY(w0);
                context.DrawLine(center_pen, a, b);
                context.DrawEllipse(null, center_pen, b, 2, 2);

                FormattedText text0 = new FormattedText(maxX.ToString("0.00"), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, 12, Brushes.Black);
                FormattedText textw0 = new FormattedText(w0.ToString("0.00"), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, 12, Brushes.Black);
                // The offset label is centred under the outermost tap at the bottom edge, and the
                // weight label is centred over the center line.
                a.X = getX(maxX);
                a.Y = ActualHeight - text0.Height;
                a.X -= text0.Width * 0.5;
                context.DrawText(text0, a);
                a.X = getX(0) - textw0.Width * 0.5;
                a.Y = textw0.Height;
                context.DrawText(textw0, a);
            }

            /// <summary>
            /// Reports all the space it is offered as its desired size; the fixed Height set by
            /// GaussKernel fixes the vertical size.
            /// </summary>
            protected override Size MeasureOverride(Size availableSize)
            {
                return availableSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                return finalSize;
            }

            public void update(float w0, float scale)
            {
                this.w0 = w0;
                this.scale = scale;
                this.InvalidateVisual();
            }
        };


        /// <summary>
        /// Off-center taps only, from most negative to most positive offset; the center sample is
        /// kept in w0.
        /// </summary>
        LinkedList<Tap> taps = new LinkedList<Tap>();
        float w0;
        float sigma = 1.0f;
        float kernel_scale = 1.0f;
        /// <summary>
        /// Count of off-center taps, kept even by size_ValueChanged.
        /// </summary>
        int size;
        NumberFormatInfo format = new NumberFormatInfo();
        StackPanel dlg;
        Label size_label;
        Slider size_slider;
        Label scale_label;
        Slider scale_slider;
        Label sigma_label;
        Slider sigma_slider;
        Diagram diagram;


        /// <summary>
        /// Divides the center weight and every tap weight by their combined sum, so the kernel adds
        /// up to 1. With sigma 1, scale 1 and two taps, the raw weights 0.3989 + 0.2420 + 0.2420 =
        /// 0.8829 become 0.4519 for the center and 0.2741 per tap.
        /// </summary>
        private void normalize()
        {            
            float weight = w0;
            foreach (Tap t in taps)
                weight += t.weight;
            foreach (Tap t in taps)
                t.weight /= weight; 
            w0 /= weight;
        }

        /// <summary>
        /// Restarting from raw gauss values keeps earlier normalizations from compounding; the
        /// positions are unchanged.
        /// </summary>
        private void update_sigma()
        {
            w0 = gauss(0, sigma);
            foreach (Tap t in taps)
                t.weight = gauss(t.x, sigma);
            normalize();
            draw();
        }

        /// <summary>
        /// Offsets are i*kernel_scale for i from -size/2 to size/2, skipping 0, which is w0. Size 4
        /// with scale 0.5 gives -1, -0.5, 0.5, 1.
        /// </summary>
        private void update_size()
        {            
            taps.Clear();
                                
            w0 = gauss(0, sigma);
            float x;            
            for (int i = -size / 2; i < 0; ++i)
            {
                x = i * kernel_scale;
                taps.AddLast(new Tap(x, 0, gauss(x, sigma)));
            }
            for (int i = 1; i <= size / 2; ++i)
            {
                x = i * kernel_scale;
                taps.AddLast(new Tap(x, 0, gauss(x, sigma)));
            }
            
            normalize();     
            draw();
        }

        /// <summary>
        /// Normal density with mean 0. Its constant factor cancels out in normalize, so only ratios
        /// reach the output; gauss(0, 1) is about 0.3989.
        /// </summary>
        public float gauss(float x, float sigma)
        {            
            float xs = x / sigma;
            return 1 / ((float)Math.Sqrt(2 * (float)Math.PI) * sigma) *
                (float)Math.Exp(-(xs * xs) / 2);
        }


        public UIElement Dialog
        {
            get
            {
                return dlg;
            }
        }
      
        /// <summary>
        /// Handlers are attached after each range is set, and the diagram exists before the closing
        /// value assignments. Each of those assignments runs its handler, which rebuilds the taps,
        /// sets the label and redraws.
        /// </summary>
        public GaussKernel()
        {
            // options dialog
            dlg = new StackPanel();
            dlg.Margin = new Thickness(10.0, 15.0, 10.0, 10.0);
            dlg.VerticalAlignment = VerticalAlignment.Center;

            // filter size
            size_label = new Label();
            size_label.Padding = new Thickness(0, 0, 0, 5);
            dlg.Children.Add(size_label);

            size_slider = new Slider();
            size_slider.Minimum = 2;
            size_slider.Maximum = 64;
            size_slider.SmallChange = 2;
            size_slider.LargeChange = 8;
            size_slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
            size_slider.TickFrequency = 2;
            size_slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(size_ValueChanged);
            dlg.Children.Add(size_slider);

            // kernel scaling
            sigma_label = new Label();
            sigma_label.Padding = new Thickness(0, 10, 0, 5);
            dlg.Children.Add(sigma_label);

            sigma_slider = new Slider();
            sigma_slider.Minimum = 0.1;
            sigma_slider.Maximum = 32;
            sigma_slider.SmallChange = 0.1;
            sigma_slider.LargeChange = 1;
            sigma_slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
            sigma_slider.TickFrequency = 1;
            sigma_slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sigma_ValueChanged);
            dlg.Children.Add(sigma_slider);


            // kernel separation
            scale_label = new Label();
            scale_label.Padding = new Thickness(0, 10, 0, 5);     
            dlg.Children.Add(scale_label);

            scale_slider = new Slider();
            scale_slider.Minimum = 0.2;
            scale_slider.Maximum = 2;
            scale_slider.SmallChange = 0.01;
            scale_slider.LargeChange = 0.1;
            scale_slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
            scale_slider.TickFrequency = 0.1;
            scale_slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scale_ValueChanged);            
            dlg.Children.Add(scale_slider);


            diagram = new Diagram(taps);
            diagram.Margin = new Thickness(0, 30, 0, 0);
            diagram.Height = 180;
            dlg.Children.Add(diagram);


            size_slider.Value = 16;
            scale_slider.Value = 1.0;
            sigma_slider.Value = 1.0;
           
            format.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Truncates, then rounds down to an even count: 17.6 gives 16. The taps are rebuilt only
        /// when that even count changes.
        /// </summary>
        void size_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int new_size = (int)e.NewValue / 2 * 2;
            if (new_size != size)
            {
                size = new_size;
                update_size();
                size_label.Content = "Size: " + size;
            }
        }
        /// <summary>
        /// Rounded to two decimals, so the weights are computed from the same value the label
        /// shows.
        /// </summary>
        void sigma_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sigma = (float)Math.Round(e.NewValue, 2);
            update_sigma();
            sigma_label.Content = "Sigma: " + sigma;
        }

        /// <summary>
        /// Spacing moves the taps, so the full rebuild is needed.
        /// </summary>
        void scale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {            
            kernel_scale = (float)Math.Round(e.NewValue, 2);            
            update_size();            
            scale_label.Content = "Scale: " + kernel_scale;
        } 

        private void draw()
        {
            diagram.update(w0, kernel_scale);
        }

        /// <summary>
        /// The 'f' in the format strings is copied literally as the HLSL float suffix. Offsets are
        /// right-aligned to seven characters, and the counter leaves the comma off the last entry.
        /// The center sample appears only as w0, not in the array.
        /// </summary>
        public string getHLSL()
        {
            string hlsl = "const unsigned int gauss_kernel_size = " + taps.Count.ToString() + ";\r\n" +
                "const float w0 = " + w0.ToString("0.00000000f", format) + ";\r\n" +
                "const float2 gauss_kernel[gauss_kernel_size] = {\r\n";

            int i = 0;
            foreach (Tap t in taps)
            {
                hlsl += "  float2(" +              
                    string.Format(format, "{0, 7}, ",
                    t.x.ToString("0.00f", format)) +
                    t.weight.ToString("0.00000000f", format);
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

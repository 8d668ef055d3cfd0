/*
 * Draws a 260-degree arc gauge with SkiaSharp: a pale full-length track and, over it, a LineColor
 * arc whose length is GaugeValue's share of the MinValue to MaxValue range. Each PaintSurface
 * event stores its arguments in a field and calls drawGauge, which takes the canvas from them. A
 * hidden Slider is used only to trigger repaints: stepping its Value raises ValueChanged, which
 * invalidates the surface. Changes to GaugeValue made through the bindable property invalidate the
 * surface directly.
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Sysanix.Controls
{

    public class ActivityRing : SKCanvasView
    {

        /// <summary>
        /// Holds the latest paint arguments for drawGauge. If drawGauge runs before the first paint
        /// this is null, and the resulting exception is caught and logged.
        /// </summary>
        SKPaintSurfaceEventArgs args;
        public static readonly BindableProperty LineColorProperty = BindableProperty.Create("LineColor", typeof(Color), typeof(ActivityRing), Color.Default, BindingMode.TwoWay);
        /// <summary>
        /// Only GaugeValue has a change callback, so setting the other properties does not repaint
        /// on its own.
        /// </summary>
        public static readonly BindableProperty GaugeValueProperty = BindableProperty.Create("GaugeValue", typeof(int), typeof(ActivityRing), 0, BindingMode.OneWay, propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty BarWidthProperty = BindableProperty.Create("BarWidth", typeof(int), typeof(ActivityRing), null, BindingMode.TwoWay);
        public static readonly BindableProperty MinValueProperty = BindableProperty.Create("MinValue", typeof(int), typeof(ActivityRing), null, BindingMode.TwoWay);
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create("MaxValue", typeof(int), typeof(ActivityRing), null, BindingMode.TwoWay);
        public static readonly BindableProperty GaugeWidthProperty = BindableProperty.Create("GaugeWidth", typeof(int), typeof(ActivityRing), null, BindingMode.TwoWay);

        public static readonly BindableProperty BarHeightProperty = BindableProperty.Create("BarHeight", typeof(double), typeof(ActivityRing), 0.0, BindingMode.TwoWay);

        /// <summary>
        /// This slider is never added to a layout. drawGauge reads GaugeValue, not this Value, so
        /// each change here only forces a repaint.
        /// </summary>
        Slider sweepAngleSlider = new Slider();

        public ActivityRing()
        {
            try
            {
                VerticalOptions = LayoutOptions.Center;
                PaintSurface += OnCanvasViewPaintSurface;
                sweepAngleSlider.Minimum = 0;
                sweepAngleSlider.Maximum = 260;
                sweepAngleSlider.IsVisible = false;
                sweepAngleSlider.ValueChanged += sliderValueChanged;

                // GaugeValue still has its default of 0 at this point, so the animation sets the
                // slider to 1 and then back to 0 without looping.
                initiateProgressUpdate();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        public int GaugeValue
        {
            get => (int)GetValue(GaugeValueProperty);
            // Bindings and SetValue calls bypass this setter. Only direct assignment steps the
            // slider in increments of 5 before the value is stored; for example, 12 steps through
            // 0, 5 and 10.
            set
            {
                for (int i = 0; i < value; i += 5)
                {
                    sweepAngleSlider.Value = i;
                    Task.Delay(5);
                }

                SetValue(GaugeValueProperty, value);

            }
        }

        public double BarHeight
        {
            get => (double)GetValue(BarHeightProperty);
            set => SetValue(BarHeightProperty, value);
        }

        public int BarWidth
        {
            get => (int)GetValue(BarWidthProperty);
            set => SetValue(BarWidthProperty, value);
        }

        public int GaugeWidth
        {
            get => (int)GetValue(GaugeWidthProperty);
            set => SetValue(GaugeWidthProperty, value);
        }

        public int MinValue
        {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            this.args = args;
            this.drawGauge();
        }

        private void sliderValueChanged(Object sender, ValueChangedEventArgs args)
        {
            InvalidateSurface();
        }

        private async void initiateProgressUpdate()
        {
            await animateProgress(GaugeValue);
        }

        /// <summary>
        /// Steps the slider from 0 toward progress in increments of 5, pausing 3 ms each time, then
        /// sets it exactly to progress; for example, 12 gives 0, 5, 10, 12.
        /// </summary>
        private async Task animateProgress(int progress)
        {
            sweepAngleSlider.Value = 1;
            for (int i = 0; i < progress; i += 5)
            {
                sweepAngleSlider.Value = i;
                await Task.Delay(3);

            }

            sweepAngleSlider.Value = progress;
        }

        static void OnPropertyChanged(BindableObject bindable, object oldVal, object newVal)
        {
            (bindable as ActivityRing)?.InvalidateSurface();
        }

        public void drawGauge()
        {
            int StrokeWidth = GaugeWidth;
            // Skia measures angles clockwise from the positive x axis with y pointing down. The
            // arc therefore runs from -220 to 40 degrees and leaves a 100-degree gap centred at
            // the bottom.
            float FirstAngle = -220;
            float SweepAngle = 260;

            // The float cast makes this a float division. For example, MinValue 0, MaxValue 100
            // and GaugeValue 50 give 0.5, which is a 130-degree progress arc. MaxValue must differ
            // from MinValue to get a finite fraction.
            float percentage = ((float)GaugeValue - MinValue) / (MaxValue - MinValue);
            float progressSweepAngle = SweepAngle * percentage;

            try
            {
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                canvas.Clear();

                float LineWidth = Convert.ToInt32(BarHeight);
                int CanvasWidth = info.Width / 2;
                float LineHeight = Convert.ToInt32(BarHeight * 1.5);

                // The bounds form a square of side 2 × LineHeight, centred on the canvas's
                // horizontal midpoint, with its top LineWidth pixels down. For example, width 300
                // and BarHeight 40 give (90, 40, 210, 160).
                int cordX = (int)(CanvasWidth - LineHeight);
                int cordY = (int)(LineHeight - LineHeight + LineWidth);
                int secondCordX = (int)(CanvasWidth + LineHeight);
                int secondCordY = (int)(LineHeight + LineHeight + LineWidth);

                using SKPaint GaugeBorderColor = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.FromHex("#DBECF8").ToSKColor(),
                    StrokeWidth = StrokeWidth,
                    StrokeCap = SKStrokeCap.Round
                };

                using SKPaint paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = LineColor.ToSKColor(),
                    StrokeWidth = StrokeWidth,
                    StrokeCap = SKStrokeCap.Round
                };

                SKRect rect = new SKRect(cordX, cordY, secondCordX, secondCordY);
                using SKPath pathGaugeBorder = new SKPath();
                pathGaugeBorder.AddArc(rect, FirstAngle, SweepAngle);

                // The track is drawn first so that the progress arc, which uses the same rect and
                // start angle, paints over it.
                canvas.DrawPath(pathGaugeBorder, GaugeBorderColor);

                using SKPath path = new SKPath();
                path.AddArc(rect, FirstAngle, progressSweepAngle);
                canvas.DrawPath(path, paint);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}

// Stand-in for SkiaSharp.Views.Forms: a canvas view that paints on a raster SkiaSharp surface of its requested size in device pixels.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints at once into a surface sized from the size requests or the screen; SkiaSharp
        /// instead redraws later at the view's laid-out size.
        /// </summary>
        public void InvalidateSurface()
        {
            double width = WidthRequest > 0 ? WidthRequest : Xamarin.Forms.Forms.ScreenSize.Width;
            double height = HeightRequest > 0 ? HeightRequest : Xamarin.Forms.Forms.ScreenSize.Width;
            double density = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            var info = new SKImageInfo((int)(width * density), (int)(height * density));
            using (SKSurface surface = SKSurface.Create(info))
            {
                if (surface != null)
                    PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) => new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}

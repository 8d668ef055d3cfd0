// Stand-in for ZXing.Net.Mobile's camera scanner: the camera sees the picture file named by SYSANIX_CAMERA.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        /// <summary>
        /// Decodes one picture once, whereas ZXing.Net.Mobile shows a camera view and scans frames
        /// until a read or cancel.
        /// </summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            string file = Environment.GetEnvironmentVariable("SYSANIX_CAMERA");
            if (file == null)
                return Task.FromResult<Result>(null);

            using (SKBitmap picture = SKBitmap.Decode(file))
            using (SKBitmap pixels = picture?.Copy(SKColorType.Bgra8888))
            {
                if (pixels == null)
                    return Task.FromResult<Result>(null);
                var reader = new BarcodeReaderGeneric();
                reader.Options.PossibleFormats = options.PossibleFormats;
                return Task.FromResult(reader.Decode(pixels.Bytes, pixels.Width, pixels.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
            }
        }
    }
}

// Stand-in for Play Services Vision (Com.Google.Android.Gms.Vision[.Barcodes]): a camera that sees what the device holds before it, and a ZXing.Net barcode detector.
using Android.Content;
using Android.Util;
using Android.Views;
using Com.Google.Android.Gms.Vision.Barcodes;
using StandIn;

namespace Com.Google.Android.Gms.Vision
{
    /// <summary>
    /// No real camera runs: a started CameraSource sees nothing until See renders a text as a
    /// 240-pixel QR code and passes that one frame to its detector.
    /// </summary>
    public class Frame : Java.Lang.Object
    {
        internal byte[] Pixels;
        internal int Width, Height;
    }

    public abstract class Detector : Java.Lang.Object
    {
        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray items) { DetectedItems = items; }
            public SparseArray DetectedItems { get; }
        }

        IProcessor processor;
        public void SetProcessor(IProcessor processor) => this.processor = processor;
        public abstract SparseArray Detect(Frame frame);
        internal void Receive(Frame frame) => processor?.ReceiveDetections(new Detections(Detect(frame)));
    }

    public class CameraSource : Java.Lang.Object
    {
        readonly Detector detector;
        CameraSource(Detector d) { detector = d; }

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            if (!Droid.Has(Droid.P + "CAMERA")) throw new Java.Lang.SecurityException("camera: no CAMERA permission");
            if (!Droid.Cameras.Contains(this)) Droid.Cameras.Add(this);
            return this;
        }

        public void Stop() => Droid.Cameras.Remove(this);

        internal void See(string text)
        {
            var w = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 240, Height = 240, Margin = 2, CharacterSet = "UTF-8" }
            };
            var p = w.Write(text);
            detector.Receive(new Frame { Pixels = p.Pixels, Width = p.Width, Height = p.Height });
        }

        public class Builder(Context context, Detector detector)
        {
            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;
            public CameraSource Build() => new(detector);
        }
    }
}

namespace Com.Google.Android.Gms.Vision.Barcodes
{
    public enum BarcodeFormat { QrCode = 256 }

    public class Barcode : Java.Lang.Object
    {
        public string RawValue;
    }

    public class BarcodeDetector : Detector
    {
        BarcodeFormat formats;

        /// <summary>
        /// Play Services can find several barcodes in one frame; this detector decodes at most one
        /// QR code and stores it under key 0.
        /// </summary>
        public override SparseArray Detect(Frame frame)
        {
            var found = new SparseArray();
            var reader = new ZXing.BarcodeReaderGeneric();
            reader.Options.PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE };
            var r = formats.HasFlag(BarcodeFormat.QrCode)
                ? reader.Decode(new ZXing.RGBLuminanceSource(frame.Pixels, frame.Width, frame.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32)) : null;
            if (r != null) found.Append(0, new Barcode { RawValue = r.Text });
            return found;
        }

        public class Builder(Context context)
        {
            readonly BarcodeDetector d = new();
            public Builder SetBarcodeFormats(BarcodeFormat format) { d.formats = format; return this; }
            public BarcodeDetector Build() => d;
        }
    }
}

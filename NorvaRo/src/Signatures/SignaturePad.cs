/*
 * Canvas that records pen strokes from mouse or touch as lists of points and redraws them as line
 * segments, optionally over a loaded image. A press starts a new stroke; each move to a new
 * position appends a point, raises OnSignatureChanged and forces a redraw; release stops capture.
 * GetBitmap renders the whole canvas, image and strokes, to PNG bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

namespace NorvaRo.Signatures
{
    public class PointData
    {
        public List<Point> Points { get; set; } = new List<Point>();
    }

    public class SignaturePad : Canvas
    {
        private bool isCapturing;
        private Point mouseDownPoint;
        /// <summary>
        /// One PointData is added per press; strokes are removed only by Clear.
        /// </summary>
        private List<PointData> PathData = new List<PointData>();

        private PointData currentPointData;
        public Color PenColour { get; set; } = Color.FromRgb(0, 0, 0);
        public ePenThickness PenThickness { get; set; } = ePenThickness.Biro;
        public delegate void OnSignatureChangedHandler();

        public event OnSignatureChangedHandler OnSignatureChanged;

        private ImageSource originalImage = null;
        public enum ePenThickness
        {
            Fine,
            Biro,
            Feltip,
            Marker
        }
        public SignaturePad()
        {
            // A transparent rather than null background lets the whole canvas area receive
            // hit-test input.
            this.Focusable = true;
            this.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Drops the strokes and the loaded image but does not raise OnSignatureChanged.
        /// </summary>
        public void Clear()
        {
            PathData.Clear();
            originalImage = null;
            InvalidateVisual();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Any mouse button starts a stroke, but OnMouseMove adds points only while the left
            // button is down. A press without movement leaves an empty stroke.
            isCapturing = true;
            mouseDownPoint = e.GetPosition(this);
            currentPointData = new PointData();
            PathData.Add(currentPointData);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!isCapturing) return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(this);
                Draw(p);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            EndDraw();
            base.OnMouseUp(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            BeginDraw(e.GetTouchPoint(this).Position);
            base.OnTouchDown(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            if (!isCapturing) return;

            TouchPoint p = e.GetTouchPoint(this);
            Draw(p.Position);

            base.OnTouchMove(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            EndDraw();
            base.OnTouchUp(e);
        }

        private void BeginDraw(Point current)
        {
            isCapturing = true;
            mouseDownPoint = current;
            currentPointData = new PointData();
            PathData.Add(currentPointData);
        }

        private void Draw(Point current)
        {
            // Identical positions are skipped. The press point itself is never stored, so a
            // stroke's line starts at the first moved-to point and needs two such points to draw a
            // segment.
            if (mouseDownPoint.X != current.X || mouseDownPoint.Y != current.Y)
            {
                currentPointData.Points.Add(current);
                mouseDownPoint = current;
                InvalidateVisual();
                OnSignatureChanged?.Invoke();
            }
        }

        private void EndDraw()
        {
            isCapturing = false;
        }

        /// <summary>
        /// Maps the enum to pen width: Fine 1, Biro 2, Feltip 3, Marker 6, and anything else 1.
        /// </summary>
        private double getPenThickness()
        {
            switch (this.PenThickness)
            {
                case ePenThickness.Fine:
                    return 1;
                case ePenThickness.Biro:
                    return 2;
                case ePenThickness.Feltip:
                    return 3;
                case ePenThickness.Marker:
                    return 6;
                default:
                    return 1;
            }
        }

        Pen p;
        protected override void OnRender(DrawingContext dc)
        {
            // The pen is rebuilt on each render from the current PenColour and PenThickness, so
            // changing either restyles every stroke already drawn, not just new ones.
            p = new Pen(new SolidColorBrush(PenColour), getPenThickness()) { LineJoin = PenLineJoin.Round };

            if (originalImage != null)
            {
                // The image is stretched to the pad's current size, so its own aspect ratio is not
                // kept when the pad's differs.
                dc.DrawImage(originalImage, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
            }

            foreach (PointData pd in PathData)
            {
                for (int x = 0; x < pd.Points.Count; x++)
                {
                    if (x < pd.Points.Count - 1)
                    {
                        dc.DrawLine(p, pd.Points[x], pd.Points[x + 1]);
                    }
                }
            }
            base.OnRender(dc);
        }

        public void LoadSignature(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // OnLoad caches the pixels so the image outlives the disposed stream. Only the
                    // first frame is used, and undecodable data is ignored, keeping any earlier
                    // image.
                    BitmapSource img = System.Windows.Media.Imaging.BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                    originalImage = img;

                    InvalidateVisual();
                }
            }
            catch (Exception Ex)
            { }
        }


        public byte[] GetBitmap()
        {
            byte[] pngByteArray = null;
            // The size is the truncated ActualWidth and ActualHeight at 96 dpi, so 300.7 by 120.2
            // gives a 300 by 120 PNG. The pad must be laid out with a nonzero size first.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(this);
            BitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

            using (MemoryStream ms = new MemoryStream())
            {
                pngEncoder.Save(ms);
                pngByteArray = ms.ToArray();
            }

            return pngByteArray;
        }

    }
}

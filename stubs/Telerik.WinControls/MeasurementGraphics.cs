// Stand-in for Telerik's WinForms controls (not served by any registry): a Graphics to measure
// text with, drawn on no window.
using System.Drawing;

namespace Telerik.WinControls
{
    public class MeasurementGraphics
    {
        private MeasurementGraphics() { Graphics = Graphics.FromImage(new Bitmap(1, 1)); }

        public Graphics Graphics { get; private set; }

        public static MeasurementGraphics CreateMeasurementGraphics() { return new MeasurementGraphics(); }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartMixDirector
{
    /// <summary>
    /// A mic's level meter. The bar spans the threshold control's range, empty at -60 dB and
    /// below (the monitor passes -180 dB for silence) and full at 0 dB.
    /// </summary>
    public class DbMeterBar : Control
    {
        private const double EmptyDb = -60.0;

        public double DbValue { get; private set; } = -180.0;

        public DbMeterBar()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
        }

        public void SetDbValue(double dbValue)
        {
            DbValue = Math.Clamp(dbValue, -180.0, 0.0);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            double fill = Math.Clamp((DbValue - EmptyDb) / -EmptyDb, 0.0, 1.0);
            e.Graphics.FillRectangle(Brushes.LimeGreen, 0, 0, (int)(Width * fill), Height);
        }
    }
}

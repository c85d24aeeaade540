// Stand-in for the Direct3D waveform renderer: a plain control that draws the latest audio block
// as a line in its ForeColor.
using System;
using System.Drawing;
using System.Windows.Forms;
using CMCCommon;

namespace D3DView
{
    public class WaveformView : UserControl
    {
        private float[] latest;
        private bool started;

        public WaveformView()
        {
            DoubleBuffered = true;
        }

        public void Start()
        {
            started = true;
        }

        /// <summary>
        /// May be called from any thread.
        /// </summary>
        public void AddAudio(ExtFloatStream stream)
        {
            latest = stream.Samples;
            if (started && IsHandleCreated && !IsDisposed)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(Invalidate));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float[] samples = latest;
            if (samples == null || samples.Length < 2 || Width < 2)
            {
                return;
            }
            PointF[] points = new PointF[Width];
            for (int x = 0; x < points.Length; x++)
            {
                float s = samples[x * (samples.Length - 1) / (points.Length - 1)];
                points[x] = new PointF(x, Height / 2f * (1 - s));
            }
            using (Pen pen = new Pen(ForeColor))
            {
                e.Graphics.DrawLines(pen, points);
            }
        }
    }
}

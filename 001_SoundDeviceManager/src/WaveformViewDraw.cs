/*
 * Passes each float stream chunk it receives on to a waveform view, and drops the chunk when no
 * view is set.
 */
using CMCCommon;
using D3DView;

namespace SoundDeviceManager
{
    class WaveformViewDraw: IExternalFloatStreamReceiver
    {
        public WaveformView View = null;
        public WaveformViewDraw(WaveformView view)
        {
           View = view;
        }

        public void onStreamData(ExtFloatStream stream)
        {
            // View is a public field that can be set to null after construction, so it is checked
            // on every call.
            if (View != null)
            {
                View.AddAudio(stream);
            }
        }
    }
}

/*
 * Holds static colors for panels, the form background, status text and playback and record
 * indicators, plus two test WAV file names; the fields are not readonly, so any code can reassign
 * them.
 */
using System.Drawing;
using StudentLocalization;

namespace SoundDeviceManager
{
    static internal class Constants
    {
        public static Color COLOR_PANEL_BG = Color.FromArgb(202, 224, 244);
        public static Color COLOR_PANEL_BG_BELLAVEX = Color.FromArgb(231, 243, 255);
        /// <summary>
        /// The four-argument FromArgb takes alpha first, so 255 makes this fully opaque with RGB
        /// 240, 240, 240.
        /// </summary>
        public static Color COLOR_FORM_BG = Color.FromArgb(255, 240, 240, 240);
        public static Color COLOR_STATUS_TEXT = Color.FromArgb(85, 141, 194);
        public static Color COLOR_STATUS_HILIGHT = Color.Red;

        public static Color COLOR_PLAYBACK = Color.FromArgb(0, 128, 0);
        public static Color COLOR_RECORD = Color.FromArgb(213, 43, 30);

        public static string AUDIO_FILE_TEST = "test_leveled.wav";
        public static string AUDIO_FILE_TEST_OLD = "test.wav";
    }
}

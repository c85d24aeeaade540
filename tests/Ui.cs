/*
 * Test helpers that drive the main window on the test thread, with no running message loop of
 * their own. Start writes two DWORD values under a registry key, creates and shows the window,
 * then pumps events until the mixer view's panel is enabled. Get reads instance fields by
 * reflection, public or not, so tests reach controls by their field names. Pump and Idle keep the
 * UI responsive by calling Application.DoEvents in 10 ms steps. The assembly attribute runs tests
 * one at a time, since they share that registry key, the config file and Console.Out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SoundDeviceManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the main window as Program does, with the layout registry values given, and reaches
    /// its parts by name.
    /// </summary>
    internal static class Ui
    {
        public static string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Checks done once more after the loop, so a condition that turns true on the last step
        /// still passes. Without that, the timeout would fail the test through the "timed out"
        /// assertion. The default limit is 5000 ms.
        /// </summary>
        public static void Pump(Func<bool> done, int ms = 5000)
        {
            Stopwatch w = Stopwatch.StartNew();
            while (!done() && w.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// Has no exit condition: Idle(200) runs about twenty 10 ms steps so queued events can
        /// settle.
        /// </summary>
        public static void Idle(int ms)
        {
            Stopwatch w = Stopwatch.StartNew();
            while (w.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The stored configuration of the main window's mixer.
        /// </summary>
        public static string Config = Path.Combine(Dir, "SoundDeviceManager.cfg");

        public static frmMain Start(int phoneSystemMode = 0, int devicesDisabled = 0)
        {
            // The values are written before frmMain is constructed, so they are already present
            // when the window starts.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(frmMain.REGISTRY_SHARED_COMPONENTS + "\\SoundDeviceWizard"))
            {
                k.SetValue("PhoneSystemMode", phoneSystemMode, RegistryValueKind.DWord);
                k.SetValue("DevicesDisabled", devicesDisabled, RegistryValueKind.DWord);
            }
            frmMain f = new frmMain();
            f.Show();
            MixerView view = View(f);
            // The enabled panel is the sign that the window has finished starting; the 200 ms idle
            // afterwards lets any pending events run.
            Pump(() => Get<Panel>(view, "panelBG").Enabled);
            Idle(200);
            return f;
        }

        public static MixerView View(frmMain f)
        {
            return Get<MixerView>(f, "mixerView");
        }

        public static T Get<T>(object o, string name)
        {
            // Only fields are searched, not properties. An unknown name makes GetField return null
            // and throw here, and a wrong T fails the cast.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
        }
    }
}

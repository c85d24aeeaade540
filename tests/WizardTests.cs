/*
 * Tests of the device test wizard opened from the main window, each test running against a fresh
 * window. The constructor deletes the stored config, starts the window with default registry
 * values and captures console output so assertions can search it. Dispose restores the console,
 * closes the window and deletes the whole shared registry tree. Tick calls the wizard's private
 * timer handler directly, so runs advance by an exact number of ticks instead of by wall time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using MixerControl;
using SoundDeviceManager;
using Xunit;

namespace Tests
{
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// Receives everything the window writes to the console during a test; stdout is kept so
        /// Dispose can put it back.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter stdout = Console.Out;
        private frmMain main;
        private MixerView view;

        public WizardTests()
        {
            // Deleted before Start so the window begins without a stored mixer configuration; a
            // missing file is not an error.
            File.Delete(Ui.Config);
            main = Ui.Start();
            view = Ui.View(main);
            // Redirected only after Start, so the log holds just the output of the test body.
            Console.SetOut(log);
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            main.Close();
            // Removes the parent key, which also drops any InstalledProduct value a test set, so
            // it cannot leak into the next test.
            Registry.LocalMachine.DeleteSubKeyTree(frmMain.REGISTRY_SHARED_COMPONENTS);
        }

        private frmTestWizard Open()
        {
            frmTestWizard w = new frmTestWizard();
            w.MixerView = view;
            // The mixer view and localization are assigned before Show, so the wizard has them
            // from its first display.
            w.LOCAL = Ui.Get<StudentLocalization.Localization>(main, "m_LOCAL");
            w.Show();
            return w;
        }

        private static void Tick(frmTestWizard w, int times)
        {
            // Each invoke counts as one timer tick whatever the timer's interval; the sender is
            // null.
            MethodInfo tick = typeof(frmTestWizard).GetMethod("timerTest_Tick", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < times; i++)
            {
                tick.Invoke(w, new object[] { null, EventArgs.Empty });
            }
        }

        private static string State(frmTestWizard w)
        {
            // Gives the state's name as text, such as "Playing", "Recording" or "Idle".
            return Ui.Get<object>(w, "m_TestState").ToString();
        }

        /// <summary>
        /// Clicks the main window's Test button and returns the text of the message it shows.
        /// </summary>
        private string Refusal()
        {
            string text = null;
            // The timer is started before the click so it can fire while the click is still
            // running. It finds the message window by type name, reads its text and closes it,
            // which lets PerformClick return. If no message appears, text stays null.
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        t.Stop();
                        text = Ui.Get<string>(f, "msgbox_text");
                        f.Close();
                        return;
                    }
                }
            };
            t.Start();
            Ui.Get<Button>(main, "btnTest").PerformClick();
            // Stopped again for the case where no message window was found, so the timer does not
            // keep running after this method.
            t.Stop();
            return text;
        }

        [Fact]
        public void WizardStepsThroughDevicesAndRunsTests()
        {
            // Three devices are selected, so the wizard has three steps, starting with playback.
            view.cboPlayback.SelectedIndex = 1;
            view.cboMicrophone.SelectedIndex = 2;
            view.cboLineIn.SelectedIndex = 1;
            frmTestWizard w = Open();
            Label status = Ui.Get<Label>(w, "lblStatus");
            Button next = Ui.Get<Button>(w, "btnNext"), prev = Ui.Get<Button>(w, "btnPrev");
            Button start = Ui.Get<Button>(w, "btnStartTest"), close = Ui.Get<Button>(w, "btnTestClose");
            Assert.Equal("Step 1/3", status.Text);
            Assert.False(prev.Enabled);
            Assert.True(next.Enabled);
            Assert.Equal("Headset Earphone (USB Headset)", Ui.Get<Label>(w, "lblTestDeviceName").Text);

            // playback: plays test.wav on the playback device until the bar is full
            start.PerformClick();
            Assert.Equal("Playing", State(w));
            Assert.Equal("Stop", start.Text);
            // the first tick locks navigation and Close
            Tick(w, 1);
            Assert.False(close.Enabled);
            Assert.False(next.Enabled);
            // One plus 99 makes 100 ticks, which fills the bar and ends playback.
            Tick(w, 99);
            Assert.Equal("Idle", State(w));
            Assert.True(close.Enabled);
            Assert.Contains("samples on \"Headset Earphone (USB Headset)\"", log.ToString());

            next.PerformClick();
            Assert.Equal("Step 2/3", status.Text);
            Assert.Equal("Microphone (Onboard Audio)", Ui.Get<Label>(w, "lblTestDeviceName").Text);
            // capture: records for half the bar, then plays the recording back
            start.PerformClick();
            Assert.Equal("Recording", State(w));
            // Gives the recording some real time before the ticks. After 51 ticks the state is
            // Playing, and 50 more return it to Idle.
            Ui.Idle(300);
            Tick(w, 1);
            Assert.False(prev.Enabled);
            Tick(w, 50);
            Assert.Equal("Playing", State(w));
            Assert.Contains("samples from \"Microphone (Onboard Audio)\"", log.ToString());
            Tick(w, 50);
            Assert.Equal("Idle", State(w));
            Assert.True(prev.Enabled);

            next.PerformClick();
            Assert.Equal("Step 3/3", status.Text);
            Assert.False(next.Enabled);
            close.PerformClick();
            Assert.True(w.IsDisposed);
        }

        [Fact]
        public void StopEndsARunEarly()
        {
            // Only a playback device is chosen; clicking Start again after 10 ticks aborts the run
            // and disables the timer.
            view.cboPlayback.SelectedIndex = 2;
            frmTestWizard w = Open();
            Button start = Ui.Get<Button>(w, "btnStartTest");
            start.PerformClick();
            Tick(w, 10);
            start.PerformClick();
            Assert.Equal("Idle", State(w));
            Assert.Equal("Start", start.Text);
            Assert.False(Ui.Get<Timer>(w, "timerTest").Enabled);
            // a single device has nowhere to step
            Assert.False(Ui.Get<Button>(w, "btnNext").Enabled);
            w.Close();
        }

        [Fact]
        public void RefusalsReachTheUser()
        {
            // The first message comes with nothing selected; with only a microphone selected, a
            // playback device is still required.
            Assert.Equal("No devices to test!", Refusal());
            view.cboMicrophone.SelectedIndex = 1;
            Assert.Equal("Playback device must be selected before starting the test!", Refusal());
            // The single open form is the main window, showing that both messages were closed and
            // no wizard stayed open.
            Assert.Single(Application.OpenForms);
        }

        [Fact]
        public void VolumeSliderSetsTheDeviceAndThePage()
        {
            // Two devices are selected, so Next moves to the line-in page.
            view.cboPlayback.SelectedIndex = 1;
            view.cboLineIn.SelectedIndex = 1;
            frmTestWizard w = Open();
            Ui.Get<Button>(w, "btnNext").PerformClick();
            TrackBar volume = Ui.Get<TrackBar>(w, "tbVolume");
            volume.Value = 35;
            // Setting Value does not raise Scroll, so the handler is invoked directly. 35 on the
            // slider becomes 0.35 in the mixer, while the playback slider keeps 50.
            typeof(frmTestWizard).GetMethod("tbVolume_Scroll", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(w, new object[] { volume, EventArgs.Empty });
            Assert.Equal(35, view.tbLineIn.Value);
            Assert.Equal(0.35f, view.mixer.GetVolume(StudyAudioDevice.LineIn));
            Assert.Equal(50, view.tbPlayback.Value);
            w.Close();
        }

        [Fact]
        public void InstalledProductChoosesLogoAndTitle()
        {
            // With no InstalledProduct value, the wizard shows picLogo and the default title.
            view.cboPlayback.SelectedIndex = 1;
            frmTestWizard w = Open();
            Assert.Equal("Brightline Sound Device Manager", w.Text);
            Assert.True(Ui.Get<PictureBox>(w, "picLogo").Visible);
            w.Close();
            // Written between two wizard instances so the second Open picks it up; Dispose's tree
            // deletion removes it.
            Registry.LocalMachine.CreateSubKey(frmMain.REGISTRY_SHARED_COMPONENTS + "\\SoundDeviceWizard").SetValue("InstalledProduct", "FTE");
            w = Open();
            Assert.Equal("Harborview Labs Sound Device Manager", w.Text);
            Assert.False(Ui.Get<PictureBox>(w, "picLogo").Visible);
            Assert.True(Ui.Get<PictureBox>(w, "picCompanyLogoFTE").Visible);
            w.Close();
        }
    }
}

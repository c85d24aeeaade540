/*
 * Tests drive the mixer page of the main window through its controls: device lists and the
 * selections they restore, volume sliders tied to the mixer, sidetone, the phone-system gain
 * sliders and test buttons, a language file, hidden lists, and teardown on close. xUnit builds a
 * new instance for every test, so each test starts with both files deleted, and each ends with the
 * shared registry key tree removed. Persistence tests close the window, open a fresh one and
 * compare the restored values.
 */
using System.IO;
using System.Windows.Forms;
using MixerControl;
using SoundDeviceManager;
using Xunit;

namespace Tests
{
    public class MixerViewTests : System.IDisposable
    {
        public MixerViewTests()
        {
            // With the settings file gone, a test sees default values unless it writes its own
            // lines first, as the first test does.
            File.Delete(Ui.Config);
            // Removing the language file keeps every text at its default, so only
            // LocalizationFileChangesItsTextsOnly sees translated texts.
            File.Delete(Application.StartupPath + "/SoundDeviceManager.lang");
        }

        public void Dispose()
        {
            // Removing the whole shared-components tree after each test keeps values one window
            // wrote there from reaching the next test.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(frmMain.REGISTRY_SHARED_COMPONENTS);
        }

        [Fact]
        public void MainWindowFillsListsAndSelectsStoredDevices()
        {
            // Settings are Name=Value lines, and volumes are stored as fractions that the sliders
            // show out of 100, so 0.42 reads back as 42 and 0.7 as 70.
            File.WriteAllLines(Ui.Config, new[] {
                "Playback=Speakers (Onboard Audio)", "Microphone=Microphone (Onboard Audio)",
                "Volume.Speakers (Onboard Audio)=0.42", "Volume.Microphone (Onboard Audio)=0.7" });
            frmMain f = Ui.Start();
            MixerView v = Ui.View(f);
            // Index 0 of the playback list is an empty entry, so the two playback devices sit at
            // indexes 1 and 2; index 0 stands for no device.
            Assert.Equal(3, v.cboPlayback.Items.Count);
            Assert.Equal("", v.cboPlayback.Items[0].ToString());
            Assert.Equal(3, v.cboMicrophone.Items.Count);
            Assert.Equal(2, v.cboLineIn.Items.Count);
            Assert.Equal("Speakers (Onboard Audio)", v.cboPlayback.Text);
            Assert.Equal("Microphone (Onboard Audio)", v.cboMicrophone.Text);
            Assert.Equal(42, v.tbPlayback.Value);
            Assert.Equal(70, v.tbMicrophone.Value);
            // The playback slider is enabled because a stored device was selected; line-in has no
            // stored device, so its slider stays disabled.
            Assert.True(v.tbPlayback.Enabled);
            Assert.False(v.tbLineIn.Enabled);
            f.Close();
        }

        [Fact]
        public void ChoosingDevicesAssociatesThemAndSurvivesRestart()
        {
            frmMain f = Ui.Start();
            MixerView v = Ui.View(f);
            // Index 2 is "Speakers (Onboard Audio)", as the restart check shows; no volume is
            // stored for it, so the slider starts at 50.
            v.cboPlayback.SelectedIndex = 2;
            Assert.True(v.tbPlayback.Enabled);
            Assert.Equal(50, v.tbPlayback.Value);
            // Assert.Same requires the mixer to hold the very object in the list, not an equal
            // copy.
            Assert.Same(v.cboPlayback.SelectedItem, v.mixer.GetAssociatedDevice(StudyAudioDevice.Playback));
            // loopback follows playback
            Assert.Same(v.cboPlayback.SelectedItem, v.cboLoopback.SelectedItem);
            Assert.Same(v.cboPlayback.SelectedItem, v.mixer.GetAssociatedDevice(StudyAudioDevice.Loopback));
            v.cboMicrophone.SelectedIndex = 1;
            f.Close();

            // The second window must restore playback index 2 and microphone index 1, which is
            // "Headset Microphone (USB Headset)", from what the first window saved.
            f = Ui.Start();
            v = Ui.View(f);
            Assert.Equal("Speakers (Onboard Audio)", v.cboPlayback.Text);
            Assert.Equal("Headset Microphone (USB Headset)", v.cboMicrophone.Text);
            f.Close();
        }

        [Fact]
        public void EmptyPlaybackEntryClearsPlaybackAndLoopbackSelection()
        {
            frmMain f = Ui.Start();
            MixerView v = Ui.View(f);
            // A device is chosen first so that moving to the empty entry clears a real
            // association.
            v.cboPlayback.SelectedIndex = 1;
            v.cboPlayback.SelectedIndex = 0;
            // The empty entry leaves the playback slider disabled at 0 and the mixer with no
            // playback device, and it leaves the loopback list with no selection (-1) rather than
            // on its own empty entry.
            Assert.False(v.tbPlayback.Enabled);
            Assert.Equal(0, v.tbPlayback.Value);
            Assert.Null(v.mixer.GetAssociatedDevice(StudyAudioDevice.Playback));
            Assert.Equal(-1, v.cboLoopback.SelectedIndex);
            f.Close();
        }

        [Fact]
        public void SlidersAndMixerVolumesFollowEachOther()
        {
            frmMain f = Ui.Start();
            MixerView v = Ui.View(f);
            v.cboMicrophone.SelectedIndex = 1;
            v.tbMicrophone.Value = 65;
            // Setting Value in code does not raise TrackBar.Scroll, so the handler is called
            // directly, as a drag would call it: 65 becomes a volume of 0.65 and a tooltip of
            // "65".
            v.trackbar_Scroll(v.tbMicrophone, null);
            Assert.Equal(0.65f, v.mixer.GetVolume(StudyAudioDevice.Microphone));
            Assert.Equal("65", v.ttip.GetToolTip(v.tbMicrophone));
            // The reverse direction needs no handler call: setting the mixer volume to 0.3 moves
            // the slider to 30.
            v.mixer.SetVolume(StudyAudioDevice.Microphone, 0.3f);
            Assert.Equal(30, v.tbMicrophone.Value);
            // a drag with no device changes nothing
            v.tbLineIn.Value = 80;
            v.trackbar_Scroll(v.tbLineIn, null);
            // Either a null or an empty tooltip passes.
            Assert.Equal("", v.ttip.GetToolTip(v.tbLineIn) ?? "");
            f.Close();
        }

        [Fact]
        public void SidetoneFollowsThePlaybackDevice()
        {
            frmMain f = Ui.Start();
            MixerView v = Ui.View(f);
            CheckBox chk = Ui.Get<CheckBox>(v, "chkSidetone");
            // While no playback device is chosen, sidetone is unavailable, so the box is disabled
            // and its label carries "(Not available)".
            Assert.False(chk.Enabled);
            Assert.Equal("Use sidetone (Not available)", chk.Text);
            v.cboPlayback.SelectedIndex = 1;
            Ui.Idle(100);
            Assert.True(chk.Enabled);
            Assert.Equal("Use sidetone", chk.Text);
            // Checking the box shows the sidetone slider and unmutes sidetone in the mixer; muted
            // starts as true, so a false result shows that GetSidetoneMute wrote it.
            chk.Checked = true;
            Assert.True(v.tbSidetone.Visible);
            bool muted = true;
            v.mixer.GetSidetoneMute(ref muted);
            Assert.False(muted);
            v.tbSidetone.Value = 30;
            // tbSidetone_Scroll is not public, so it is invoked by reflection with the slider as
            // sender; 30 on the slider is saved as SidetoneVolume=0.3.
            typeof(MixerView).GetMethod("tbSidetone_Scroll", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(v, new object[] { v.tbSidetone, null });
            Assert.Contains("SidetoneVolume=0.3", File.ReadAllText(Ui.Config));
            // The device at index 2 offers no sidetone, so the box goes back to disabled,
            // unchecked and marked unavailable.
            v.cboPlayback.SelectedIndex = 2;
            Ui.Idle(100);
            Assert.False(chk.Enabled);
            Assert.False(chk.Checked);
            Assert.Equal("Use sidetone (Not available)", chk.Text);
            f.Close();
        }

        [Fact]
        public void PhoneSystemGainsAreStoredAndComeBack()
        {
            frmMain f = Ui.Start(1);
            MixerView v = Ui.View(f);
            // In this mode the line-in panel is hidden and the handset and base gain sliders are
            // used instead.
            Assert.False(Ui.Get<Panel>(v, "panelLineIn").Visible);
            TrackBar gain = Ui.Get<TrackBar>(v, "tbPlayHandset");
            // Gains are in dB and may be negative; setting Value alone, with no Scroll call,
            // updates the label to "-12 dB" and the value that the next window restores.
            gain.Value = -12;
            Assert.Equal("-12 dB", Ui.Get<Label>(v, "lblPlayHandsetValue").Text);
            Ui.Get<TrackBar>(v, "tbMicBase").Value = 7;
            f.Close();

            f = Ui.Start(1);
            v = Ui.View(f);
            Assert.Equal(-12, Ui.Get<TrackBar>(v, "tbPlayHandset").Value);
            Assert.Equal(7, Ui.Get<TrackBar>(v, "tbMicBase").Value);
            // A gain left untouched comes back as 0.
            Assert.Equal(0, Ui.Get<TrackBar>(v, "tbPlayBase").Value);
            f.Close();
        }

        [Fact]
        public void PhoneSystemTestButtonsPlayPauseAndReturnToTest()
        {
            frmMain f = Ui.Start(1);
            MixerView v = Ui.View(f);
            v.cboPlayback.SelectedIndex = 2;
            Button both = Ui.Get<Button>(v, "btnPlayBothTest");
            Button handset = Ui.Get<Button>(v, "btnPlayHandsetTest");
            Button baseTest = Ui.Get<Button>(v, "btnPlayBaseTest");
            // Each button's Tag is read as a bool. After the handset test starts, the combined
            // button also reads true and shows Stop, while the base button stays false.
            handset.PerformClick();
            Assert.Equal("Stop", handset.Text);
            Assert.True((bool)both.Tag);
            Assert.Equal("Stop", both.Text);
            Assert.False((bool)baseTest.Tag);
            // the combined button stops what plays
            both.PerformClick();
            Assert.Equal("Test", handset.Text);
            Assert.Equal("Test", both.Text);
            // A second click on the combined button starts the base and handset samples together.
            both.PerformClick();
            Assert.Equal("Stop", baseTest.Text);
            Assert.Equal("Stop", handset.Text);
            // The condition reads the stub view's private latest array, which only AddAudio sets,
            // so it holds once audio has reached the base waveform.
            Ui.Pump(() => v.wavePlayBase.Tag == null && Ui.Get<float[]>(v.wavePlayBase, "latest") != null);
            // the 2 s sample ends by itself
            Ui.Pump(() => both.Text == "Test", 5000);
            // When the sample ends on its own, both flags return to false along with the Test
            // texts.
            Assert.False((bool)baseTest.Tag);
            Assert.False((bool)handset.Tag);
            f.Close();
        }

        [Fact]
        public void LocalizationFileChangesItsTextsOnly()
        {
            // Only two keys are given: they replace their two texts, while the microphone label
            // keeps its default "Microphone device".
            File.WriteAllLines(Application.StartupPath + "/SoundDeviceManager.lang", new[] { "DEVICE_PLAYBACK=Wiedergabe", "BTN_PLAY_TEST_SAMPLE=Probe" });
            frmMain f = Ui.Start(1);
            MixerView v = Ui.View(f);
            Assert.Equal("Wiedergabe", v.lblPlayback.Text);
            Assert.Equal("Microphone device", v.lblMicrophone.Text);
            Assert.Equal("Probe", Ui.Get<Button>(v, "btnPlayBaseTest").Text);
            f.Close();
        }

        [Fact]
        public void DevicesDisabledHidesTheLists()
        {
            // With devices disabled, the playback list is hidden, the microphone list is disabled
            // and the playback slider is 300 pixels wide.
            frmMain f = Ui.Start(0, 1);
            MixerView v = Ui.View(f);
            Assert.False(v.cboPlayback.Visible);
            Assert.False(v.cboMicrophone.Enabled);
            Assert.Equal(300, v.tbPlayback.Width);
            f.Close();
        }

        [Fact]
        public void ClosingDisposesThePage()
        {
            frmMain f = Ui.Start(1);
            MixerView v = Ui.View(f);
            v.cboPlayback.SelectedIndex = 1;
            f.Close();
            // Closing clears the mixer and the device refresh thread fields and disposes the
            // page's controls.
            Assert.Null(v.mixer);
            Assert.Null(Ui.Get<System.Threading.Thread>(v, "deviceRefreshThread"));
            Assert.True(v.cboPlayback.IsDisposed);

            // closed while the configuration is still loading: the loader ends without a wait
            f = new frmMain();
            v = Ui.View(f);
            object mixerLock = Ui.Get<object>(v.mixer, "sync");
            System.Threading.ManualResetEvent held = new System.Threading.ManualResetEvent(false);
            // Another thread holds the lock for 500 ms; WaitOne makes sure it holds the lock
            // before Show, so the load runs into it.
            new System.Threading.Thread(() => { lock (mixerLock) { held.Set(); System.Threading.Thread.Sleep(500); } }).Start();
            held.WaitOne();
            f.Show();
            Ui.Pump(() => Ui.Get<Panel>(v, "panelBG").Visible);
            System.Diagnostics.Stopwatch closing = System.Diagnostics.Stopwatch.StartNew();
            f.Close();
            // The 5 s bound is ten times the hold, so it catches a close that hangs rather than
            // one that waits out the lock.
            Assert.True(closing.ElapsedMilliseconds < 5000);
            Assert.Null(v.mixer);
        }
    }
}

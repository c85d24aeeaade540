/*
 * A wizard dialog walks the user through each selected sound device in turn and adjusts that
 * device's volume while a test runs. For playback it plays a sample file; for capture devices it
 * records and then plays the recording back. On load it gathers the mixer view's device combo
 * boxes that have a selection, then AssociateTestControls binds the slider, labels and progress
 * panel to the device at m_iCurrentDevice. A Start click sets m_TestState and starts the Tester,
 * timerTest_Tick grows the progress bars and moves the state from Recording to Playing to Idle,
 * and EnableControlsByTestState then syncs the buttons. MixerView and LOCAL must be assigned
 * before the form loads, because Load reads both.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Logger;
using MixerControl;
using Microsoft.Win32;
using AudioTester;

namespace SoundDeviceManager
{
    /// <summary>
    /// Summary description for frmTestWizard.
    /// </summary>

    public class frmTestWizard : System.Windows.Forms.Form
    {
        /// <summary>
        /// Source of every visible string; it must be set through LOCAL before Load, which uses it
        /// for error messages and in LoadLocalizations.
        /// </summary>
        private StudentLocalization.Localization m_LOCAL;
        /// <summary>
        /// Created in code during Load rather than by the designer; it always shows the volume of
        /// whichever device is current, mirroring that device's trackbar in the main mixer view.
        /// </summary>
        private System.Windows.Forms.TrackBar tbVolume;
        /// <summary>
        /// Backing field of MixerView; Record, Play and AssociateTestControls reach the mixer
        /// through it.
        /// </summary>
        private MixerView mixerView;

        /// <summary>
        /// Holds mixer-view combo boxes in the order playback, microphone, line in, loopback,
        /// limited to those with a selection; each combo's Tag holds its StudyAudioDevice.
        /// </summary>
        private System.Collections.ArrayList testDevices = new ArrayList();
        /// <summary>
        /// Index into testDevices of the device on screen; NextTest moves it, and the Prev/Next
        /// enabling is what keeps it in range.
        /// </summary>
        private int m_iCurrentDevice = 0;
        /// <summary>
        /// Drives both the timer's progress animation and the button states; Idle means no
        /// recording or playback is running.
        /// </summary>
        private TestState m_TestState = TestState.Idle;

        /// <summary>
        /// Does the wave reading, recording and playback; it is replaced by a new instance on every
        /// Prev/Next navigation.
        /// </summary>
        private AudioTester.Tester m_Tester;

        private System.ComponentModel.IContainer components;

        // Localized strings to be used later on
        private string stringButtonStart = "";
        /// <summary>
        /// Cached localized texts, filled by LoadLocalizations and read by later handlers; until
        /// then they are empty.
        /// </summary>
        private string stringButtonStop = "";
        private string stringButtonWaiting = "";
        private string stringTestAdjustDuringRecording = "";
        private string stringTestDone = "";
        private string stringTestInfoCaption = "";
        private string stringTestMicrophoneInfo = "";
        private string stringTestPlaybackInfo1 = "";
        private string stringTestPlaybackInfo2 = "";
        private string stringTestPlaying = "";
        private string stringTestProvideAudio = "";
        private string stringTestRecording = "";
        private string stringTestStep = "";
        private string stringTestWaitingStart = "";
        private string stringExtInfoSpeakAdjust = "";
        private string stringExtInfoListenAdjust = "";
        private string stringExtInfoListen = "";
        private string stringExtInfoStartAdjust = "";
        private System.Windows.Forms.Panel pnlCaption;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblTestInfo;
        private System.Windows.Forms.Label lblTestCaption;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnPrev;
        private System.Windows.Forms.Button btnTestClose;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Label lblTestDeviceCaption;
        private System.Windows.Forms.Label lblTestDeviceName;
        private System.Windows.Forms.Panel pnlProgressBG;
        private System.Windows.Forms.Label lblPlay;
        private System.Windows.Forms.Button btnStartTest;
        private System.Windows.Forms.Label lblItemCaption;
        private System.Windows.Forms.Label lblItemInfo;
        private System.Windows.Forms.Label lblRecord;
        private System.Windows.Forms.Timer timerTest;
        private System.Windows.Forms.Label lblPlayed;
        private System.Windows.Forms.Label lblRecorded;
        private System.Windows.Forms.Label lblExtraInfo;
        private System.Windows.Forms.PictureBox picCompanyLogoFTE;
        private System.Windows.Forms.PictureBox picCompanyLogoIxvorix;

        /// <summary>
        /// A capture-device run passes through Recording and then Playing; a playback run goes
        /// straight to Playing.
        /// </summary>
        private enum TestState
        {
            Idle,
            Recording,
            Playing
        }

        /// <summary>
        /// Form constructor
        /// </summary>
        public frmTestWizard()
        {
            m_Tester = new Tester();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        } // constructor

        /// <summary>
        /// After form load
        /// </summary>
        private void frmTestWizard_Load(object sender, System.EventArgs e)
        {
                // Must run first: it fills testDevices, which AssociateTestControls and every
                // handler index into. Throwing here aborts the load.
                if (!GetDevicesToTest())
                    throw new Exception(LOCAL.GetString("TEST_ERR_NODEVICES", "No devices to test!"));

                // Required because capture tests play their recordings through testDevices[0],
                // which is the playback combo only when it has a selection.
                if (MixerView.cboPlayback.Text.Length == 0)
                    throw new Exception(LOCAL.GetString("TEST_ERR_NOPLAYBACK", "Playback device must be selected before starting the test!"));

            this.BackColor = Constants.COLOR_FORM_BG;

            // The layout below is chained, with each control placed relative to controls
            // positioned before it, so reordering these statements shifts the positions.
            pnlCaption.Height = 80;
            pnlCaption.Width = this.ClientSize.Width;
            pnlCaption.Location = new Point(0, 0);
            pnlCaption.BackColor = Constants.COLOR_PANEL_BG;
            pnlCaption.Anchor = System.Windows.Forms.AnchorStyles.Top |
                            System.Windows.Forms.AnchorStyles.Left |
                            System.Windows.Forms.AnchorStyles.Right;

            lblTestCaption.Location = new Point(15, 15);
            lblTestInfo.Location = new Point(lblTestCaption.Left + 11, lblTestCaption.Top + lblTestCaption.Height + 10);

            // Right-aligned 20 px from the form edge; the alternate logos share this spot and only
            // one logo is left visible.
            picLogo.Location = new Point(this.ClientSize.Width - picLogo.Width - 20, 25);
            picCompanyLogoFTE.Location = picLogo.Location;
            picCompanyLogoIxvorix.Location = picLogo.Location;
            picCompanyLogoIxvorix.Visible = false;

            // The InstalledProduct value under the shared key picks the logo. A missing key, or
            // any value other than the matched one, keeps the default logo. The key is opened
            // read-only and closed after reading.
            RegistryKey wizardKey = Registry.LocalMachine.OpenSubKey(frmMain.REGISTRY_SHARED_COMPONENTS + "\\SoundDeviceWizard", false);
            if (wizardKey != null)
            {
                if ((string)wizardKey.GetValue("InstalledProduct", "Study") == "FTE")
                {
                    picLogo.Visible = false;
                    picCompanyLogoFTE.Visible = true;
                }
                else
                {
                    picCompanyLogoFTE.Visible = false;
                    picLogo.Visible = true;
                }

                wizardKey.Close();
            }
            else
            {
                picCompanyLogoFTE.Visible = false;
                picLogo.Visible = true;
            }

            lblTestDeviceCaption.Location = new Point(lblTestCaption.Left, pnlCaption.Height + 10);
            lblTestDeviceName.Location = new Point(lblTestDeviceCaption.Left + lblTestDeviceCaption.Width + 15, lblTestDeviceCaption.Top + 3);

            // Parented directly to the form, so it is placed in form coordinates under the device
            // caption.
            tbVolume = new TrackBar();
            tbVolume.Parent = this;
            tbVolume.Location = new Point(lblTestDeviceCaption.Left, lblTestDeviceCaption.Top + lblTestDeviceCaption.Height + 8);
            // The width of 400 also becomes the progress panel's width below, which makes the
            // timer step 400 / 100 = 4 px per tick.
            tbVolume.Size = new Size(400, 10);
            tbVolume.Minimum = 0;
            tbVolume.Maximum = 100;
            tbVolume.TickFrequency = 10;
            // Scroll fires only on user interaction, so the code that sets Value in
            // AssociateTestControls does not push a volume change back to the mixer.
            tbVolume.Scroll += new EventHandler(tbVolume_Scroll);

            pnlProgressBG.Location = new Point(lblTestDeviceCaption.Left, tbVolume.Top + tbVolume.Height + 5);
            // The panel matches the slider's width and the start button's height, so the bar
            // thresholds in timerTest_Tick follow the slider width.
            pnlProgressBG.Size = new Size(tbVolume.Width, btnStartTest.Height);
            pnlProgressBG.BackColor = Color.LightGreen;

            // The info column starts 40 px to the right of the progress panel, level with the
            // device caption.
            lblItemCaption.Location = new Point(pnlProgressBG.Left + pnlProgressBG.Width + 40, lblTestDeviceCaption.Top);
            lblItemInfo.Location = new Point(lblItemCaption.Left, lblItemCaption.Top + lblItemCaption.Height);
            lblItemInfo.Width = 220;

            btnStartTest.Width = 200;
            btnStartTest.Location = new Point(lblItemCaption.Left, pnlProgressBG.Top);

            pnlBottom.Height = 50;
            pnlBottom.Width = this.ClientSize.Width;
            // Pinned to the bottom of the client area; the extra-info label below is placed from
            // this panel's top, so this must come first.
            pnlBottom.Location = new Point(0, this.ClientSize.Height - pnlBottom.Height);
            pnlBottom.BackColor = Constants.COLOR_PANEL_BG;
            pnlBottom.Anchor = System.Windows.Forms.AnchorStyles.Bottom |
                            System.Windows.Forms.AnchorStyles.Left |
                            System.Windows.Forms.AnchorStyles.Right;

            // Sits 3 px above the bottom panel, spanning the slider's width; it starts blank until
            // a run writes hints into it.
            lblExtraInfo.Location = new Point(tbVolume.Left, pnlBottom.Top - lblExtraInfo.Height - 3);
            lblExtraInfo.Width = tbVolume.Width;
            lblExtraInfo.Text = "";

            // Centred vertically in its parent panel, whose height was set to 50 just above.
            btnTestClose.Location = new Point(btnTestClose.Parent.Width - btnTestClose.Width - 20, (btnTestClose.Parent.Height - btnTestClose.Height) / 2);
            btnTestClose.Click += new EventHandler(btnTestClose_Click);

            btnNext.Location = new Point(250, btnTestClose.Top);
            btnPrev.Location = new Point(btnNext.Left - btnPrev.Width - 5, btnTestClose.Top);
            btnPrev.Enabled = false;
            // Next is offered only when more than one device is listed; Prev starts disabled
            // because the index starts at 0.
            btnNext.Enabled = testDevices.Count > 1;

            lblStatus.Location = new Point(10, (lblStatus.Parent.Height - lblStatus.Height) / 2);
            lblStatus.Visible = true;
            lblStatus.ForeColor = Constants.COLOR_STATUS_TEXT;

            // Overrides the designer's 500 ms. At 4 px per tick, a playback run needs about 100
            // ticks, roughly 11 seconds.
            timerTest.Interval = 110;

            // Strings must load first, because AssociateTestControls writes the cached strings
            // into labels and would otherwise write empty text.
            LoadLocalizations();
            AssociateTestControls();

            Visible = true;

        } // frmTestWizard_Load()

        /// <summary>
        /// This method gets the devices that have to be tested. The testable devices are selected
        /// </summary>
        private bool GetDevicesToTest()
        {
            // Cleared first so that a repeated call cannot add duplicate entries.
            testDevices.Clear();

            // Playback is added first, so when it has a selection it is always testDevices[0],
            // which Play relies on.
            if (MixerView.cboPlayback.Text.Length > 0)
                testDevices.Add(MixerView.cboPlayback);

            if (MixerView.cboMicrophone.Text.Length > 0)
                testDevices.Add(MixerView.cboMicrophone);

            if (MixerView.cboLineIn.Text.Length > 0)
                testDevices.Add(MixerView.cboLineIn);

            // Loopback is listed only when its combo is also enabled, not just filled in.
            if (MixerView.cboLoopback.Text.Length > 0 && MixerView.cboLoopback.Enabled == true)
                testDevices.Add(MixerView.cboLoopback);

            return testDevices.Count > 0;

        } // GetDevicesToTest()

        /// <summary>
        /// Navigation method, takes steps of 1 or -1. Based on the offset the actual testing device
        /// and controls that are related to testing the device are selected.
        /// </summary>
        /// <param name="offset">
        /// Navigation direction
        /// </param>
        private void NextTest(int offset)
        {
            // Nothing clamps the index; it stays in range only because Prev and Next are disabled
            // at the ends. An offset of 0 just refreshes the current device's controls, which
            // EnableControlsByTestState uses.
            m_iCurrentDevice += offset;
            AssociateTestControls();

            // Example: with 3 devices at index 2, Prev is enabled and Next is disabled; at index 0
            // it is the reverse.
            btnPrev.Enabled = !m_iCurrentDevice.Equals(0);
            btnNext.Enabled = !m_iCurrentDevice.Equals(testDevices.Count - 1);

        } // NextTest()

        /// <summary>
        /// Method selects all the actual controls that are related to testing
        /// the device in question
        /// </summary>
        private void AssociateTestControls()
        {
            // The current combo's Tag chooses every branch below; a Tag that is not a
            // StudyAudioDevice makes this cast throw.
            StudyAudioDevice device = (StudyAudioDevice) ((ComboBox) testDevices[m_iCurrentDevice]).Tag;

            // The progress labels are hidden first so leftovers from the previous device or run do
            // not show; the branches re-show what this device needs.
            lblRecord.Visible = false;
            lblRecorded.Visible = false;
            lblPlayed.Visible = false;

            switch (device)
            {

                case StudyAudioDevice.Playback:
                    // Copies the main trackbar's value. Setting Value from code does not raise
                    // Scroll, so no volume is written back.
                    tbVolume.Value = MixerView.tbPlayback.Value;
                    lblTestDeviceCaption.Text = MixerView.lblPlayback.Text + ":";
                    lblTestDeviceName.Text = MixerView.cboPlayback.Text;

                    // For playback the play label fills the whole progress panel, disabled, as a
                    // placeholder until a run starts.
                    lblPlay.Dock = DockStyle.Fill;
                    lblPlay.Visible = true;
                    lblPlay.Enabled = false;

                    lblItemInfo.Text = stringTestPlaybackInfo1 + " " + stringTestPlaybackInfo2;

                    lblPlay.Text = stringTestWaitingStart;
                    break;

                case StudyAudioDevice.Microphone:
                    tbVolume.Value = MixerView.tbMicrophone.Value;
                    lblTestDeviceCaption.Text = MixerView.lblMicrophone.Text + ":";
                    lblTestDeviceName.Text = MixerView.cboMicrophone.Text;

                    lblItemInfo.Text = stringTestMicrophoneInfo + " " + stringTestAdjustDuringRecording;
                    break;

                case StudyAudioDevice.LineIn:
                    tbVolume.Value = MixerView.tbLineIn.Value;
                    lblTestDeviceCaption.Text = MixerView.lblLineIn.Text + ":";
                    lblTestDeviceName.Text = MixerView.cboLineIn.Text;

                    lblItemInfo.Text = stringTestProvideAudio + " " + stringTestAdjustDuringRecording;
                    break;

                case StudyAudioDevice.Loopback:
                    tbVolume.Value = MixerView.tbLoopback.Value;
                    lblTestDeviceCaption.Text = MixerView.lblLoopback.Text + ":";
                    lblTestDeviceName.Text = MixerView.cboLoopback.Text;

                    lblItemInfo.Text = stringTestProvideAudio + " " + stringTestAdjustDuringRecording;
                    break;

            }
            // Capture devices split the progress panel: recording on the left half and playback of
            // the recording on the right half. This matches the half-width thresholds in
            // timerTest_Tick.
            switch (device)
            {

                case StudyAudioDevice.Microphone:
                case StudyAudioDevice.LineIn:
                case StudyAudioDevice.Loopback:
                    lblPlay.Dock = DockStyle.Right;
                    // Example: a 400 px panel gives each half 200 px, and the record label copies
                    // this size.
                    lblPlay.Width = pnlProgressBG.Width / 2;
                    lblPlay.Text = "";
                    lblPlay.Visible = true;

                    lblRecord.Dock = DockStyle.Left;
                    lblRecord.Size = lblPlay.Size;
                    lblRecord.BackColor = Color.LightPink;
                    lblRecord.Text = stringTestWaitingStart;

                    lblRecord.Enabled = false;
                    lblRecord.Visible = true;
                    break;

            }

            // select active capture device here
            if (device != StudyAudioDevice.Playback)
            {
                // Capture-device selection failures are logged and not rethrown, so the wizard
                // stays on the current device and remains usable.
                try
                {
                    mixerView.mixer.SelectActiveCaptureDevice(device);
                }
                catch (System.Exception ex)
                {
                    LoggerClient.Log.LogError("SoundDeviceManager", new string[] { "AssociateTestControls: " + ex.Message + " " + ex.StackTrace });
                }
            }

            lblItemCaption.Text = stringTestInfoCaption;

            // Re-placed because the caption text just changed, and with it the auto-sized caption
            // width.
            lblTestDeviceName.Location = new Point(lblTestDeviceCaption.Left + lblTestDeviceCaption.Width + 15, lblTestDeviceCaption.Top + 3);
            // Example: index 1 of 3 devices shows the step text followed by "2/3".
            lblStatus.Text = stringTestStep + " " + (m_iCurrentDevice + 1).ToString() + "/" + testDevices.Count.ToString();

            // The tooltip is refreshed with the slider value just copied from the mixer.
            MixerView.ttip.SetToolTip(tbVolume, tbVolume.Value.ToString());
        } // AssociateTestControls()

        /// <summary>
        /// This method loads in all the localized versions of the strings
        /// </summary>
        private void LoadLocalizations()
        {
            // Same registry check as in Load; for the matched product the brand word in the title
            // is replaced by the alternate name.
            RegistryKey wizardKey = Registry.LocalMachine.OpenSubKey(frmMain.REGISTRY_SHARED_COMPONENTS + "\\SoundDeviceWizard", false);
            if (wizardKey != null)
            {
                if ((string)wizardKey.GetValue("InstalledProduct", "Study") == "FTE")
                {
                    this.Text = LOCAL.GetString("APP_TITLE", "Brightline Sound Device Manager").Replace("Brightline", "Harborview Labs");
                }
                else
                {
                    this.Text = LOCAL.GetString("APP_TITLE", "Brightline Sound Device Manager");
                }

                wizardKey.Close();
            }
            else
            {
                this.Text = LOCAL.GetString("APP_TITLE", "Brightline Sound Device Manager");
            }

            lblTestCaption.Text = LOCAL.GetString("TEST_CAPTION", "Testing associated device volumes");
            lblTestInfo.Text = LOCAL.GetString("TEST_PROCEDURE_INFO", "Start the test and listen the device volume. Adjust if needed. When you are satisfied with the volume level then click the 'Next' button to continue.");
            btnNext.Text = LOCAL.GetString("BTN_NEXT", "Next");
            btnPrev.Text = LOCAL.GetString("BTN_PREV", "Previous");
            btnTestClose.Text = LOCAL.GetString("BTN_CLOSE", "Close");


            btnStartTest.Text = LOCAL.GetString("BTN_START", "Start");


            // The start text is read again into a cache, because EnableControlsByTestState
            // restores the button text from this field when a run ends.
            stringButtonStart = LOCAL.GetString("BTN_START", "Start");
            stringButtonStop = LOCAL.GetString("BTN_STOP", "Stop");
            stringButtonWaiting = LOCAL.GetString("TEST_WAITING_START", "Waiting for start...");
            stringTestAdjustDuringRecording = LOCAL.GetString("TEST_ADJUST_DURING_REC", "Adjust volume during recording.");
            stringTestDone = LOCAL.GetString("TEST_DONE", "Done");
            stringTestInfoCaption = LOCAL.GetString("TEST_INFO_CAPTION", "Test info");
            stringTestMicrophoneInfo = LOCAL.GetString("TEST_MIC_INFO", "Speak to the microphone and listen to the recording.");
            stringTestPlaybackInfo1 = LOCAL.GetString("TEST_PLAYBACK_INFO_1", "A sample audio will be played.");
            stringTestPlaybackInfo2 = LOCAL.GetString("TEST_PLAYBACK_INFO_2", "Adjust volume during playing.");
            stringTestPlaying = LOCAL.GetString("TEST_PLAYING", "Playing...");
            stringTestRecording = LOCAL.GetString("TEST_RECORDING", "Recording...");
            stringTestStep = LOCAL.GetString("TEST_STEP", "Step");
            stringTestWaitingStart = LOCAL.GetString("TEST_WAITING_START", "Waiting for start...");
            stringTestProvideAudio = LOCAL.GetString("TEST_PROVIDE_AUDIO", "Provide audio to the device and listen to the recording.");
            stringExtInfoSpeakAdjust = LOCAL.GetString("TEST_SPEAK_ADJUST", "Speak and adjust");
            stringExtInfoListenAdjust = LOCAL.GetString("TEST_LISTEN_ADJUST", "Listen and adjust");
            stringExtInfoListen = LOCAL.GetString("TEST_LISTEN", "Listen the recording");
            stringExtInfoStartAdjust = LOCAL.GetString("TEST_START_ADJUST", "Start audio and adjust");

        } // LoadLocalizations()

        /// <summary>
        /// Method keeps all the test controls state up-to-date with the
        /// actual test state.
        /// </summary>
        private void EnableControlsByTestState()
        {
            // Called after every timer tick and after a stop. Idle calls NextTest(0), which
            // re-binds the current device's controls, resets the progress labels and restores
            // Prev/Next by position.
            switch (m_TestState)
            {

                case TestState.Idle:
                    NextTest(0);
                    btnTestClose.Enabled = true;
                    btnStartTest.Enabled = true;
                    btnStartTest.Text = stringButtonStart;
                    lblExtraInfo.Text = "";
                    break;

                // Playing and Recording lock navigation and Close, so the index and the window
                // cannot change mid-run; the start button stays enabled and acts as Stop.
                case TestState.Playing:
                    btnNext.Enabled = false;
                    btnPrev.Enabled = false;
                    btnTestClose.Enabled = false;

                    btnStartTest.Text = stringButtonStop;
                    break;

                case TestState.Recording:
                    btnNext.Enabled = false;
                    btnPrev.Enabled = false;
                    btnTestClose.Enabled = false;

                    btnStartTest.Text = stringButtonStop;
                    break;

            }

        } // EnableControlsByTestState()

        //----------------------------------
        // Playback functions using Tester

        /// <summary>
        /// This method opens a file that will be played.
        /// </summary>
        /// <param name="filename">The name and location of the file to play back</param>
        /// <returns>True if the method was successful in opening the file, false otherwise</returns>
        private bool OpenFileToPlayer(string filename)
        {
            // Loads the wave into the tester; this method returns true once ReadWave returns.
            m_Tester.ReadWave(filename);

            return true;

        } // OpenFileToPlayer()

        /// <summary>
        /// Method starts the playback to the playback device.
        /// </summary>
        private void Play()
        {
            // Always uses testDevices[0], the playback combo, whatever the current device is, so
            // recordings from capture devices are heard through the playback device.
            StudyAudioDevice device = (StudyAudioDevice)((ComboBox)testDevices[0]).Tag;
            // The Tester addresses devices by the name of the device the mixer associates with
            // this slot.
            string stringSelectedDevice = mixerView.mixer.GetAssociatedDevice(device).DeviceName;
            LoggerClient.Log.LogInformation("SoundDeviceManager", new string[] { "Playback with \"" + stringSelectedDevice + "\"" });

            m_Tester.StartPlayback(stringSelectedDevice);
        } //Play()

        /// <summary>
        /// Method stops the playback of the playback device.
        /// </summary>
        private void StopPlayback()
        {
            m_Tester.StopPlayback();
        } // StopPlayback()

        /// <summary>
        /// Stops the recording of the microphone
        /// </summary>
        private void StopRecord()
        {
            m_Tester.StopRecord();
        }

        /// <summary>
        /// Method starts the recording of the associated test device.
        /// </summary>
        private void Record()
        {
            // Unlike Play, recording uses the current device's slot.
            StudyAudioDevice device = (StudyAudioDevice)((ComboBox)testDevices[m_iCurrentDevice]).Tag;
            string stringSelectedDevice = mixerView.mixer.GetAssociatedDevice(device).DeviceName;
            LoggerClient.Log.LogInformation("SoundDeviceManager", new string[] { "Recording with " + stringSelectedDevice });

            m_Tester.StartRecord(stringSelectedDevice);

        } // Record()

        /// <summary>
        /// Method clears the playback buffer data.
        /// </summary>
        private void ClearBuffer()
        {
            // Called before each run starts, so data from an earlier run does not carry into the
            // new test.
            m_Tester.ClearBuffer();

        } // ClearBuffer()

        // Properties

        /// <summary>
        /// The main application's common mixer view
        /// </summary>
        public MixerView MixerView
        {
            // Must be assigned before the form loads, because Load and GetDevicesToTest
            // dereference it at once.
            get { return mixerView; }
            set { mixerView = value; }
        } // MixerView

        /// <summary>
        /// Specifies the current localization class
        /// </summary>
        public StudentLocalization.Localization LOCAL
        {
            // Must be assigned before the form loads, because Load uses it for its error messages.
            get { return m_LOCAL; }
            set { m_LOCAL = value; }
        } // LOCAL

        // Form event handlers

        private void tbVolume_Scroll(object sender, System.EventArgs e)
        {
            TrackBar track = (TrackBar)sender;

            // Routes the slider value to the main mixer's trackbar for the current device, then
            // calls that trackbar's own Scroll handler, so the volume is applied by the same code
            // path as in the main window.
            StudyAudioDevice device = (StudyAudioDevice)((ComboBox)testDevices[m_iCurrentDevice]).Tag;
            switch (device)
            {
                case StudyAudioDevice.Playback:
                    MixerView.tbPlayback.Value = track.Value;
                    MixerView.trackbar_Scroll(MixerView.tbPlayback, e);
                    break;
                case StudyAudioDevice.LineIn:
                    MixerView.tbLineIn.Value = track.Value;
                    MixerView.trackbar_Scroll(MixerView.tbLineIn, e);
                    break;
                case StudyAudioDevice.Microphone:
                    MixerView.tbMicrophone.Value = track.Value;
                    MixerView.trackbar_Scroll(MixerView.tbMicrophone, e);
                    break;
                case StudyAudioDevice.Loopback:
                    MixerView.tbLoopback.Value = track.Value;
                    MixerView.trackbar_Scroll(MixerView.tbLoopback, e);
                    break;

            }

            MixerView.ttip.SetToolTip(track, track.Value.ToString());

        } // tbVolume_Scroll()

        private void btnTestClose_Click(object sender, System.EventArgs e)
        {
            Close();
        } // btnTestClose_Click()

        private void btnNext_Click(object sender, System.EventArgs e)
        {
            // Rebinds the controls for the new index first, then replaces the Tester with a fresh
            // instance.
            NextTest(1);
            m_Tester = new Tester();

        } // btnNext_Click()

        private void btnPrev_Click(object sender, System.EventArgs e)
        {
            NextTest(-1);
            m_Tester = new Tester();

        } // btnPrev_Click()

        private void timerTest_Tick(object sender, System.EventArgs e)
        {
            StudyAudioDevice device = (StudyAudioDevice)((ComboBox)testDevices[m_iCurrentDevice]).Tag;
            // This is the integer step per tick: a 400 px panel gives 4 px per tick. A panel
            // narrower than 100 px would give 0, and the bars would never grow.
            int iCalculatedPadStep = pnlProgressBG.Width / 100;

            switch (device)
            {
                case StudyAudioDevice.Playback:
                    // The bar starts at 1 px and passes the 400 px panel width after 100 ticks (1
                    // + 4·100 = 401), about 11 seconds at 110 ms.
                    lblPlayed.Width = lblPlayed.Width + iCalculatedPadStep;
                    lblExtraInfo.Text = stringExtInfoListenAdjust;

                    if (lblPlayed.Width > pnlProgressBG.Width)
                    {
                        timerTest.Enabled = false;
                        lblPlayed.Text = stringButtonWaiting;
                        lblExtraInfo.Text = "";
                        m_TestState = TestState.Idle;
                        // A playback run ends by stopping both playback and recording on the
                        // Tester.
                        StopPlayback();
                        StopRecord();                   
                    }
                    break;

                case StudyAudioDevice.Microphone:
                case StudyAudioDevice.LineIn:
                case StudyAudioDevice.Loopback:
                    if (m_TestState == TestState.Recording)
                    {
                        // Brought to the front so the growing bar draws over the docked record
                        // label beneath it.
                        lblRecorded.Width = lblRecorded.Width + iCalculatedPadStep;
                        lblRecorded.BringToFront();

                        // Change info text
                        if (device == StudyAudioDevice.Microphone)
                        {
                            lblExtraInfo.Text = stringExtInfoSpeakAdjust;
                        }
                        else
                        {
                            lblExtraInfo.Text = stringExtInfoStartAdjust;
                        }

                        // Recording ends once the bar passes half the panel: starting at 1 px and
                        // growing 4 px per tick, this happens after 50 ticks (201 > 200), about
                        // 5.5 seconds.
                        if (lblRecorded.Width > (pnlProgressBG.Width / 2))
                        {
                            lblRecorded.Text = stringTestDone;
                            lblPlay.Text = stringTestPlaying;

                            m_TestState = TestState.Playing;

                            // Switches from recording to playback in the same tick. The return
                            // skips EnableControlsByTestState, so navigation stays locked as it
                            // was set during Recording.
                            StopRecord();
                            Play();
                            return;
                        }
                    }
                    if (m_TestState == TestState.Playing)
                    {
                        // This bar starts at the panel's midpoint, set in btnStartTest_Click, and
                        // grows by the same step; its width passes 200 px after 50 ticks.
                        lblPlayed.Width = lblPlayed.Width + iCalculatedPadStep;

                        lblExtraInfo.Text = stringExtInfoListen;

                        if (lblPlayed.Width > (pnlProgressBG.Width / 2))
                        {

                            timerTest.Enabled = false;
                            lblPlayed.Text = stringTestDone;
                            lblPlayed.BringToFront();

                            m_TestState = TestState.Idle;
                            lblExtraInfo.Text = "";
                            StopPlayback();
                        }
                        else
                        {
                            if (lblPlayed.Width >= pnlProgressBG.Width)
                            {
                                StopPlayback();
                                m_TestState = TestState.Idle;
                            }

                        }
                    }
                    break;

            }

            // After any state change on this tick, buttons and labels are synced; on Idle this
            // also re-binds the device's controls.
            EnableControlsByTestState();
        } // timerTest_Tick()

        private void btnStartTest_Click(object sender, System.EventArgs e)
        {
            // An Idle click starts a run. The timer is enabled here, but its first tick can only
            // run after this handler returns on the UI thread, so the state and Tester below are
            // set up before any tick.
            if (m_TestState == TestState.Idle)
            {
                btnStartTest.Text = stringButtonStop;
                timerTest.Enabled = true;
            }
            else
            {
                // Any non-Idle click stops the run. The timer goes off first so no tick advances
                // the state; then the controls reset and both recording and playback stop,
                // whichever was running.
                timerTest.Enabled = false;
                m_TestState = TestState.Idle;
                EnableControlsByTestState();

                StopRecord();
                StopPlayback();

                return;
            }

            StudyAudioDevice device = (StudyAudioDevice)((ComboBox)testDevices[m_iCurrentDevice]).Tag;

            switch (device)
            {
                case StudyAudioDevice.Playback:
                    // Stops anything still running and clears the buffer before loading the sample
                    // file.
                    StopRecord();
                    StopPlayback();
                    ClearBuffer();

                    if (!OpenFileToPlayer(Constants.AUDIO_FILE_TEST_OLD))
                    {
                        timerTest.Enabled = false;
                        m_TestState = TestState.Idle;
                        EnableControlsByTestState();
                        return;
                    }

                    m_TestState = TestState.Playing;
                    lblPlay.Text = stringTestPlaying;
                    // The played bar resets to 1 px wide at the panel's left edge; the timer
                    // widens it from there across the full width.
                    lblPlayed.Size = new Size(1, pnlProgressBG.Height);
                    lblPlayed.Location = new Point(0, 0);
                    lblPlayed.BackColor = Color.FromArgb(65, 226, 65);
                    lblPlayed.Text = "";
                    lblPlayed.Visible = true;

                    Play();
                    break;

                case StudyAudioDevice.Microphone:
                case StudyAudioDevice.LineIn:
                case StudyAudioDevice.Loopback:
                    m_TestState = TestState.Recording;
                    lblRecord.Text = stringTestRecording;
                    // The recorded bar starts 1 px wide at the left edge and fills the left half
                    // during Recording.
                    lblRecorded.Size = new Size(1, pnlProgressBG.Height);
                    lblRecorded.Location = new Point(0, 0);
                    lblRecorded.BackColor = Color.FromArgb(255, 89, 114);
                    lblRecorded.Text = "";
                    lblRecorded.Visible = true;

                    lblPlayed.Size = new Size(1, pnlProgressBG.Height);
                    // The played bar starts at the panel's midpoint, so it fills the right half
                    // after the recording bar has filled the left.
                    lblPlayed.Location = new Point((pnlProgressBG.Width / 2), 0);
                    lblPlayed.BackColor = Color.FromArgb(65, 226, 65);
                    lblPlayed.Text = "";
                    lblPlayed.Visible = true;

                    lblPlay.Text = "";

                    // Playback is stopped and the buffer cleared before recording begins, so the
                    // new recording starts from an empty buffer.
                    StopPlayback();
                    ClearBuffer();
                    Record();

                    break;

            }
        } // btnStartTest_Click()

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A run still active when the window closes ends with it.
                StopRecord();
                // Both stop calls and the component disposal run only when disposing is true; the
                // base class is always called.
                StopPlayback();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTestWizard));
            this.pnlCaption = new System.Windows.Forms.Panel();
            this.picCompanyLogoIxvorix = new System.Windows.Forms.PictureBox();
            this.picCompanyLogoFTE = new System.Windows.Forms.PictureBox();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblTestInfo = new System.Windows.Forms.Label();
            this.lblTestCaption = new System.Windows.Forms.Label();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnPrev = new System.Windows.Forms.Button();
            this.btnTestClose = new System.Windows.Forms.Button();
            this.lblTestDeviceCaption = new System.Windows.Forms.Label();
            this.lblTestDeviceName = new System.Windows.Forms.Label();
            this.pnlProgressBG = new System.Windows.Forms.Panel();
            this.lblRecorded = new System.Windows.Forms.Label();
            this.lblPlayed = new System.Windows.Forms.Label();
            this.lblRecord = new System.Windows.Forms.Label();
            this.lblPlay = new System.Windows.Forms.Label();
            this.btnStartTest = new System.Windows.Forms.Button();
            this.lblItemCaption = new System.Windows.Forms.Label();
            this.lblItemInfo = new System.Windows.Forms.Label();
            this.timerTest = new System.Windows.Forms.Timer(this.components);
            this.lblExtraInfo = new System.Windows.Forms.Label();
            this.pnlCaption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCompanyLogoIxvorix)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCompanyLogoFTE)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.pnlBottom.SuspendLayout();
            this.pnlProgressBG.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCaption
            // 
            this.pnlCaption.Controls.Add(this.picCompanyLogoIxvorix);
            this.pnlCaption.Controls.Add(this.picCompanyLogoFTE);
            this.pnlCaption.Controls.Add(this.picLogo);
            this.pnlCaption.Controls.Add(this.lblTestInfo);
            this.pnlCaption.Controls.Add(this.lblTestCaption);
            this.pnlCaption.Location = new System.Drawing.Point(12, 12);
            this.pnlCaption.Name = "pnlCaption";
            this.pnlCaption.Size = new System.Drawing.Size(670, 51);
            this.pnlCaption.TabIndex = 4;
            // 
            // picCompanyLogoIxvorix
            // 
            this.picCompanyLogoIxvorix.Image = ((System.Drawing.Image)(resources.GetObject("picCompanyLogoIxvorix.Image")));
            this.picCompanyLogoIxvorix.Location = new System.Drawing.Point(270, 38);
            this.picCompanyLogoIxvorix.Name = "picCompanyLogoIxvorix";
            this.picCompanyLogoIxvorix.Size = new System.Drawing.Size(120, 37);
            this.picCompanyLogoIxvorix.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picCompanyLogoIxvorix.TabIndex = 3;
            this.picCompanyLogoIxvorix.TabStop = false;
            // 
            // picCompanyLogoFTE
            // 
            this.picCompanyLogoFTE.Image = ((System.Drawing.Image)(resources.GetObject("picCompanyLogoFTE.Image")));
            this.picCompanyLogoFTE.Location = new System.Drawing.Point(268, 0);
            this.picCompanyLogoFTE.Name = "picCompanyLogoFTE";
            this.picCompanyLogoFTE.Size = new System.Drawing.Size(187, 37);
            this.picCompanyLogoFTE.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picCompanyLogoFTE.TabIndex = 2;
            this.picCompanyLogoFTE.TabStop = false;
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = ((System.Drawing.Image)(resources.GetObject("picLogo.Image")));
            this.picLogo.Location = new System.Drawing.Point(480, 3);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(186, 28);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picLogo.TabIndex = 2;
            this.picLogo.TabStop = false;
            // 
            // lblTestInfo
            // 
            this.lblTestInfo.Location = new System.Drawing.Point(26, 23);
            this.lblTestInfo.Name = "lblTestInfo";
            this.lblTestInfo.Size = new System.Drawing.Size(448, 28);
            this.lblTestInfo.TabIndex = 1;
            this.lblTestInfo.Text = "lblTestInfo";
            // 
            // lblTestCaption
            // 
            this.lblTestCaption.AutoSize = true;
            this.lblTestCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestCaption.Location = new System.Drawing.Point(23, 0);
            this.lblTestCaption.Name = "lblTestCaption";
            this.lblTestCaption.Size = new System.Drawing.Size(99, 15);
            this.lblTestCaption.TabIndex = 0;
            this.lblTestCaption.Text = "lblTestCaption";
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnNext);
            this.pnlBottom.Controls.Add(this.lblStatus);
            this.pnlBottom.Controls.Add(this.btnPrev);
            this.pnlBottom.Controls.Add(this.btnTestClose);
            this.pnlBottom.Location = new System.Drawing.Point(12, 188);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(623, 60);
            this.pnlBottom.TabIndex = 5;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(312, 17);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(130, 26);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(27, 17);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(56, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "lblStatus";
            this.lblStatus.Visible = false;
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new System.Drawing.Point(176, 17);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(130, 26);
            this.btnPrev.TabIndex = 1;
            this.btnPrev.Text = "btnPrev";
            this.btnPrev.UseVisualStyleBackColor = true;
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // btnTestClose
            // 
            this.btnTestClose.Location = new System.Drawing.Point(507, 17);
            this.btnTestClose.Name = "btnTestClose";
            this.btnTestClose.Size = new System.Drawing.Size(102, 26);
            this.btnTestClose.TabIndex = 0;
            this.btnTestClose.Text = "btnTestClose";
            this.btnTestClose.UseVisualStyleBackColor = true;
            // 
            // lblTestDeviceCaption
            // 
            this.lblTestDeviceCaption.AutoSize = true;
            this.lblTestDeviceCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestDeviceCaption.Location = new System.Drawing.Point(35, 86);
            this.lblTestDeviceCaption.Name = "lblTestDeviceCaption";
            this.lblTestDeviceCaption.Size = new System.Drawing.Size(142, 15);
            this.lblTestDeviceCaption.TabIndex = 6;
            this.lblTestDeviceCaption.Text = "lblTestDeviceCaption";
            // 
            // lblTestDeviceName
            // 
            this.lblTestDeviceName.AutoSize = true;
            this.lblTestDeviceName.Location = new System.Drawing.Point(238, 86);
            this.lblTestDeviceName.Name = "lblTestDeviceName";
            this.lblTestDeviceName.Size = new System.Drawing.Size(100, 13);
            this.lblTestDeviceName.TabIndex = 7;
            this.lblTestDeviceName.Text = "lblTestDeviceName";
            // 
            // pnlProgressBG
            // 
            this.pnlProgressBG.Controls.Add(this.lblRecorded);
            this.pnlProgressBG.Controls.Add(this.lblPlayed);
            this.pnlProgressBG.Controls.Add(this.lblRecord);
            this.pnlProgressBG.Controls.Add(this.lblPlay);
            this.pnlProgressBG.Location = new System.Drawing.Point(38, 137);
            this.pnlProgressBG.Name = "pnlProgressBG";
            this.pnlProgressBG.Size = new System.Drawing.Size(338, 32);
            this.pnlProgressBG.TabIndex = 8;
            // 
            // lblRecorded
            // 
            this.lblRecorded.Enabled = false;
            this.lblRecorded.Location = new System.Drawing.Point(274, 6);
            this.lblRecorded.Name = "lblRecorded";
            this.lblRecorded.Size = new System.Drawing.Size(61, 21);
            this.lblRecorded.TabIndex = 3;
            this.lblRecorded.Text = "lblRecorded";
            this.lblRecorded.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblRecorded.Visible = false;
            // 
            // lblPlayed
            // 
            this.lblPlayed.Enabled = false;
            this.lblPlayed.Location = new System.Drawing.Point(71, 6);
            this.lblPlayed.Name = "lblPlayed";
            this.lblPlayed.Size = new System.Drawing.Size(65, 21);
            this.lblPlayed.TabIndex = 2;
            this.lblPlayed.Text = "lblPlayed";
            this.lblPlayed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblPlayed.Visible = false;
            // 
            // lblRecord
            // 
            this.lblRecord.Enabled = false;
            this.lblRecord.Location = new System.Drawing.Point(178, 6);
            this.lblRecord.Name = "lblRecord";
            this.lblRecord.Size = new System.Drawing.Size(61, 21);
            this.lblRecord.TabIndex = 1;
            this.lblRecord.Text = "lblRecord";
            this.lblRecord.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblRecord.Visible = false;
            // 
            // lblPlay
            // 
            this.lblPlay.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblPlay.Enabled = false;
            this.lblPlay.Location = new System.Drawing.Point(0, 0);
            this.lblPlay.Name = "lblPlay";
            this.lblPlay.Size = new System.Drawing.Size(65, 32);
            this.lblPlay.TabIndex = 0;
            this.lblPlay.Text = "lblPlay";
            this.lblPlay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblPlay.Visible = false;
            // 
            // btnStartTest
            // 
            this.btnStartTest.Location = new System.Drawing.Point(410, 137);
            this.btnStartTest.Name = "btnStartTest";
            this.btnStartTest.Size = new System.Drawing.Size(130, 26);
            this.btnStartTest.TabIndex = 9;
            this.btnStartTest.Text = "btnStartTest";
            this.btnStartTest.UseVisualStyleBackColor = true;
            this.btnStartTest.Click += new System.EventHandler(this.btnStartTest_Click);
            // 
            // lblItemCaption
            // 
            this.lblItemCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItemCaption.Location = new System.Drawing.Point(410, 68);
            this.lblItemCaption.Name = "lblItemCaption";
            this.lblItemCaption.Size = new System.Drawing.Size(225, 21);
            this.lblItemCaption.TabIndex = 10;
            this.lblItemCaption.Text = "lblItemCaption";
            // 
            // lblItemInfo
            // 
            this.lblItemInfo.Location = new System.Drawing.Point(413, 88);
            this.lblItemInfo.Name = "lblItemInfo";
            this.lblItemInfo.Size = new System.Drawing.Size(209, 43);
            this.lblItemInfo.TabIndex = 11;
            this.lblItemInfo.Text = "lblItemInfo";
            // 
            // timerTest
            // 
            this.timerTest.Interval = 500;
            this.timerTest.Tick += new System.EventHandler(this.timerTest_Tick);
            // 
            // lblExtraInfo
            // 
            this.lblExtraInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExtraInfo.ForeColor = System.Drawing.Color.OrangeRed;
            this.lblExtraInfo.Location = new System.Drawing.Point(12, 162);
            this.lblExtraInfo.Name = "lblExtraInfo";
            this.lblExtraInfo.Size = new System.Drawing.Size(623, 20);
            this.lblExtraInfo.TabIndex = 12;
            this.lblExtraInfo.Text = "lblExtraInfo";
            this.lblExtraInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmTestWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(694, 260);
            this.Controls.Add(this.lblExtraInfo);
            this.Controls.Add(this.lblItemInfo);
            this.Controls.Add(this.lblItemCaption);
            this.Controls.Add(this.btnStartTest);
            this.Controls.Add(this.pnlProgressBG);
            this.Controls.Add(this.lblTestDeviceName);
            this.Controls.Add(this.lblTestDeviceCaption);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTestWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmTestWizard";
            this.Load += new System.EventHandler(this.frmTestWizard_Load);
            this.pnlCaption.ResumeLayout(false);
            this.pnlCaption.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCompanyLogoIxvorix)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCompanyLogoFTE)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.pnlProgressBG.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        } // InitializeComponent()

        #endregion
    }
}

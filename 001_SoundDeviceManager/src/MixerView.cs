/*
 * Builds a settings page for choosing sound devices, and keeps it in step with a Mixer object.
 * Create stacks four panels (playback, microphone, line-in, loopback), each with a device combo
 * box and a 0–100 volume track bar. In phone-system mode it also adds base and handset waveform
 * views with -30..30 dB gain sliders and test buttons. The mixer, LOCAL and DevicesDisabled
 * properties are read by Create, so they must be set before it runs. A background thread loads the
 * mixer configuration, then selects the associated devices and enables the page, while mixer
 * events reach the controls through BeginInvoke. Picking a device associates it in the mixer and
 * reopens the audio tester channels that draw into the waveform views; Dispose stops the loader
 * and releases everything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MixerControl;
using D3DView;
using Logger;
using StudentLocalization;
using System.Text;
using System.Collections.Generic;
using AudioTester;
using SoundDeviceWizard;
using System.Threading;
using CMCCommon;

namespace SoundDeviceManager
{
    /// <summary>
    /// Owns every control it creates under panelBG, the tester channels it opens and the mixer it
    /// is given, so its owner must call Dispose to stop the loader thread and release them.
    /// </summary>
    public class MixerView : IDisposable
    {
        /// <summary>
        /// Set in Create and cleared under deviceRefreshSync, either by the loader at its last step
        /// or by Dispose; while non-null the loader may still be running.
        /// </summary>
        private Thread deviceRefreshThread;
        /// <summary>
        /// Backing field of the mixer property; both names refer to the same object, and Dispose
        /// disposes it and sets it to null.
        /// </summary>
        private MixerControl.Mixer m_Mixer;
        /// <summary>
        /// True when the OS major version is 5 or lower; Vista onward reports 6 or more. It decides
        /// where loopback devices come from and whether the loopback controls and track bar are
        /// enabled.
        /// </summary>
        private bool m_isXP;
        /// <summary>
        /// Only read inside Create, so DevicesDisabled has no effect once the page is built.
        /// </summary>
        private bool m_bDevicesDisabled;

        /// <summary>
        /// Each section is placed at the Bottom of the one above plus 5 px, so a section's height
        /// must be final before the next one is positioned. phoneSystemMode is compared with
        /// SystemConfiguration.PhoneSystemMode values: UseSidetone adds the sidetone controls, and
        /// UsePhoneSystem adds the phone channel views and hides line-in and loopback.
        /// </summary>
        public void Create(Control parent, CTesterInterface tester, int phoneSystemMode)
        {
            this.phoneSystemMode = phoneSystemMode;
            if (phoneSystemMode == SystemConfiguration.PhoneSystemMode.UseSidetone)
            {
               useSidetone = true;
            }
            audiotester = tester;
            // The four waveform views exist only in phone-system mode; clearing them here lets
            // Dispose's null checks skip the ones that were never built.
            waveMicBase = null;
            waveMicHandset = null;
            wavePlayBase = null;
            wavePlayHandset = null;

            int bottomThreshold = 0;

            // Computed before any section is built, because the loopback label, combo box and list
            // filling below all depend on it.
            m_isXP = System.Environment.OSVersion.Version.Major <= 5;
            panelBG = new Panel();
            panelBG.Parent = parent;
            panelBG.Dock = DockStyle.Fill;
            panelBG.AutoSize = true;
            panelBG.AutoScroll = true;
            panelBG.Enabled = false; //Avoid user input before first time loading
            panelBG.Visible = false; // Avoid showing default values.

            // The tooltip on each track bar shows its current 0–100 value; it is refreshed
            // whenever a value is applied.
            ttip = new ToolTip();
            ttip.ShowAlways = true;
            ttip.UseFading = false;

            // Section background colours alternate through sectionIndex++ % 2: playback gets the
            // light tint, microphone the panel default, line-in the tint again, and loopback the
            // default.
            Color[] rgb ={ Color.FromArgb(242, 250, 253), panelBG.BackColor };
            // Incremented once per section, so the four sections take indices 0 to 3 into the
            // two-colour array.
            int sectionIndex = 0;

            #region Playback

            // The playback panel is given no Location, so it sits at the top-left of panelBG;
            // every later section is positioned below it.
            panelPlayback = new Panel();
            panelPlayback.Parent = panelBG;
            panelPlayback.BackColor = rgb[sectionIndex++ % 2];

            lblPlayback = new Label();
            lblPlayback.Parent = panelPlayback;
            lblPlayback.Location = new Point(20, 15);
            lblPlayback.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
            lblPlayback.AutoSize = true;

            cboPlayback = new ComboBox();
            cboPlayback.Parent = panelPlayback;
            // The combo box goes 3 px under its label, and the track bar below is placed from the
            // combo box in the same way.
            cboPlayback.Location = new Point(lblPlayback.Left, lblPlayback.Top + lblPlayback.Height + 3);
            cboPlayback.Size = new Size(400, 30);
            cboPlayback.DropDownStyle = ComboBoxStyle.DropDownList;
            cboPlayback.Text = "";
            cboPlayback.SelectedValueChanged +=
                new EventHandler(cboMixers_SelectedValueChanged);
            // The Tag carries the StudyAudioDevice that the shared handlers
            // cboMixers_SelectedValueChanged and trackbar_Scroll cast back. Every combo box and
            // track bar wired to them needs one.
            cboPlayback.Tag = StudyAudioDevice.Playback;
            cboPlayback.TabStop = false;

            // With devices disabled the combo box is hidden and raised by its own height, so the
            // track bar placed from Top + Height takes its slot. Example: a combo box at Top 31
            // with Height 21 moves to 10, and the track bar lands at 34 instead of 55.
            if (m_bDevicesDisabled)
            {
                cboPlayback.Visible = false;
                cboPlayback.Top = cboPlayback.Top - cboPlayback.Height;
            }

            // The 0–100 range maps to mixer volume 0.0–1.0 by dividing or multiplying by 100. The
            // bar stays disabled until AssociateAudioDevice binds a device with a name to it.
            tbPlayback = new TrackBar();
            tbPlayback.Parent = panelPlayback;
            tbPlayback.Location = new Point(cboPlayback.Left, cboPlayback.Top + cboPlayback.Height + 3);
            tbPlayback.Size = new Size(cboPlayback.Width, 8);
            tbPlayback.Minimum = 0;
            tbPlayback.Maximum = 100;
            tbPlayback.TickFrequency = 10;
            tbPlayback.Scroll +=
                new EventHandler(trackbar_Scroll);
            tbPlayback.Tag = StudyAudioDevice.Playback;
            tbPlayback.Enabled = false;
            tbPlayback.TabStop = false;

            // panelBG is docked to fill its parent, so each section takes whatever width the
            // parent gives it at this moment; the height ends at the track bar.
            panelPlayback.Size = new Size(panelBG.Width, tbPlayback.Top + tbPlayback.Height);

            if (m_bDevicesDisabled)
            {
                tbPlayback.Width = 300;
            }

            // Both are created in every mode, so CultureChanged, ApplySidetoneToUI and the
            // sidetone handlers can refer to them; they are only added to the panel in sidetone
            // mode.
            chkSidetone = new CheckBox();
            tbSidetone = new TrackBar();
            tbSidetone.Minimum = 0;
            tbSidetone.Maximum = 100;

            // The sidetone slider starts hidden and is shown by chkSidetone_CheckedChanged when
            // the box is checked. The panel still grows to the slider's bottom, so its space is
            // kept either way.
            if (useSidetone)
            {
                chkSidetone.Parent = panelPlayback;
                chkSidetone.Location = new Point(tbPlayback.Left, tbPlayback.Top + tbPlayback.Height);
                chkSidetone.AutoSize = true;
                // stringSidetoneEnabled may still be null on the first Create; the CultureChanged
                // call near the end of Create sets the final text.
                chkSidetone.Text = stringSidetoneEnabled;
                chkSidetone.CheckedChanged += new EventHandler(chkSidetone_CheckedChanged);

                tbSidetone.Parent = panelPlayback;
                tbSidetone.Location = new Point(tbPlayback.Left + 10, chkSidetone.Top + chkSidetone.Height + 3);
                tbSidetone.Size = new Size(tbPlayback.Width - 10, 10);
                tbSidetone.TickFrequency = 10;
                tbSidetone.Scroll +=
                    new EventHandler(tbSidetone_Scroll);
                tbSidetone.TabStop = false;
                tbSidetone.Visible = false;

                panelPlayback.Size = new Size(panelBG.Width, tbSidetone.Bottom);
            }

            // Shared by the four waveform views: 40 px is inset on each side, and each view is 96
            // px tall.
            const int leftPadding = 40;
            const int rightPadding = 40;
            const int hgt = 96;

            // The phone-system layout adds a test button for both channels, then a waveform view,
            // a name label, a dB label, a gain slider and a test button for each of base and
            // handset.
            if (phoneSystemMode == SystemConfiguration.PhoneSystemMode.UsePhoneSystem)
            {
                btnPlayBothTest = new Button();
                btnPlayBothTest.Parent = panelPlayback;
                btnPlayBothTest.AutoSize = true;
                btnPlayBothTest.Location = new Point(cboPlayback.Left, cboPlayback.Bottom + 4);
                btnPlayBothTest.Text = "Test";
                btnPlayBothTest.BackColor = panelBG.BackColor;
                btnPlayBothTest.BringToFront();
                btnPlayBothTest.Click += new EventHandler(btnPlayBothTest_Click);
                // Each test button's Tag holds a bool that is true while its sample plays. The
                // click handlers, UpdatePlayBothTestButton and CultureChanged all cast it, so it
                // must be set before any of them run.
                btnPlayBothTest.Tag = false;

                // The combined test button shares the track bar's row, so the bar is moved right
                // and shortened by the button width plus a 4 px gap.
                tbPlayback.Left = btnPlayBothTest.Right + 4;
                tbPlayback.Width -= btnPlayBothTest.Width + 4;

                wavePlayBase = new WaveformView();
                // Width is the panel width minus both paddings and the combo box's left edge.
                // Example: a 600 px panel gives 600 − 40 − 40 − 20 = 500 px, with the view placed
                // at x = 60.
                wavePlayBase.Size = new Size(panelPlayback.Width - leftPadding - rightPadding - cboPlayback.Left, hgt);
                wavePlayBase.Parent = panelPlayback;
                wavePlayBase.Location = new Point(cboPlayback.Left + leftPadding, tbPlayback.Bottom);
                wavePlayBase.BackColor = Constants.COLOR_FORM_BG;
                wavePlayBase.ForeColor = Constants.COLOR_PLAYBACK;
                wavePlayBase.BorderStyle = BorderStyle.FixedSingle;
                wavePlayBase.Start();
                // The draw object is handed to the audio tester when the playback channels are
                // opened in cboMixers_SelectedValueChanged.
                drawPlayBase = new WaveformViewDraw(wavePlayBase);

                lblPlayBase = new Label();
                lblPlayBase.Parent = panelPlayback;
                lblPlayBase.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
                lblPlayBase.AutoSize = true;
                lblPlayBase.Location = new Point(wavePlayBase.Left, wavePlayBase.Bottom + 4);

                lblPlayBaseValue = new Label();
                lblPlayBaseValue.Parent = panelPlayback;
                lblPlayBaseValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
                lblPlayBaseValue.AutoSize = true;
                lblPlayBaseValue.Location = new Point(lblPlayBase.Left, lblPlayBase.Bottom);
                lblPlayBaseValue.Text = "0 dB";

                // The slider starts 50 px right of the view's left edge and is 50 px shorter,
                // leaving room on its left for the name and dB labels placed at the view's left
                // edge.
                tbPlayBase = new TrackBar();
                tbPlayBase.Parent = panelPlayback;
                tbPlayBase.AutoSize = false;
                tbPlayBase.MinimumSize = new Size(0, 0);
                tbPlayBase.Size = new System.Drawing.Size(wavePlayBase.Right - wavePlayBase.Left - 50, 30);
                tbPlayBase.Location = new Point(wavePlayBase.Left + 50, wavePlayBase.Bottom);
                tbPlayBase.Minimum = -30;
                tbPlayBase.Maximum = 30;
                tbPlayBase.Value = 0;
                // Unlike Scroll, ValueChanged also fires when code sets Value. A gain loaded
                // through mixer_StorageValueChanged therefore updates the label and tester channel
                // and is written back to storage. Value is set to 0 before the handler is
                // attached, so nothing fires here.
                tbPlayBase.ValueChanged += new System.EventHandler(tbPlayBase_ValueChanged);

                btnPlayBaseTest = new Button();
                btnPlayBaseTest.Parent = panelPlayback;
                btnPlayBaseTest.AutoSize = true;
                // The button overlaps the top-left corner of the waveform view; it was added after
                // the view, and BringToFront keeps it drawn on top.
                btnPlayBaseTest.Location = new Point(wavePlayBase.Left + 2, wavePlayBase.Top + 2);
                btnPlayBaseTest.Text = "Test";
                btnPlayBaseTest.BackColor = panelBG.BackColor;
                btnPlayBaseTest.BringToFront();
                btnPlayBaseTest.Click += new EventHandler(btnPlayBaseTest_Click);
                btnPlayBaseTest.Tag = false;

                wavePlayHandset = new WaveformView();
                wavePlayHandset.Parent = panelPlayback;
                wavePlayHandset.Size = new Size(wavePlayBase.Width, hgt);
                // The handset view is stacked 4 px below the base gain slider and shares the base
                // view's width.
                wavePlayHandset.Location = new Point(wavePlayBase.Left, tbPlayBase.Bottom + 4);
                wavePlayHandset.BackColor = Constants.COLOR_FORM_BG;
                wavePlayHandset.ForeColor = Constants.COLOR_PLAYBACK;
                wavePlayHandset.BorderStyle = BorderStyle.FixedSingle;
                wavePlayHandset.Start();
                drawPlayHandset = new WaveformViewDraw(wavePlayHandset);

                lblPlayHandset = new Label();
                lblPlayHandset.Parent = panelPlayback;
                lblPlayHandset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
                lblPlayHandset.AutoSize = true;
                lblPlayHandset.Location = new Point(wavePlayHandset.Left, wavePlayHandset.Bottom + 4);

                lblPlayHandsetValue = new Label();
                lblPlayHandsetValue.Parent = panelPlayback;
                lblPlayHandsetValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
                lblPlayHandsetValue.AutoSize = true;
                lblPlayHandsetValue.Location = new Point(lblPlayHandset.Left, lblPlayHandset.Bottom);
                lblPlayHandsetValue.Text = "0 dB";

                tbPlayHandset = new TrackBar();
                tbPlayHandset.Parent = panelPlayback;
                tbPlayHandset.AutoSize = false;
                tbPlayHandset.MinimumSize = new Size(0, 0);
                tbPlayHandset.Size = new System.Drawing.Size(wavePlayHandset.Right - wavePlayHandset.Left - 50, 30);
                tbPlayHandset.Location = new Point(wavePlayHandset.Left + 50, wavePlayHandset.Bottom);
                tbPlayHandset.Minimum = -30;
                tbPlayHandset.Maximum = 30;
                tbPlayHandset.Value = 0;
                tbPlayHandset.ValueChanged += new System.EventHandler(tbPlayHandset_ValueChanged);

                btnPlayHandsetTest = new Button();
                btnPlayHandsetTest.Parent = panelPlayback;
                btnPlayHandsetTest.AutoSize = true;
                btnPlayHandsetTest.Location = new Point(wavePlayHandset.Left + 2, wavePlayHandset.Top + 2);
                btnPlayHandsetTest.Text = "Test";
                btnPlayHandsetTest.BackColor = panelBG.BackColor;
                btnPlayHandsetTest.BringToFront();
                btnPlayHandsetTest.Click += new EventHandler(btnPlayHandsetTest_Click);
                btnPlayHandsetTest.Tag = false;

                // This is the final playback height in phone-system mode; the microphone section
                // is positioned from it.
                panelPlayback.Size = new Size(panelBG.Width, tbPlayHandset.Bottom + 4);
            }

            #endregion

            #region Microphone

            // Holds the bottom edge of the section above; the next panel starts 5 px lower.
            bottomThreshold = panelPlayback.Bottom;

            panelMicrophone = new Panel();
            panelMicrophone.Parent = panelBG;
            panelMicrophone.BackColor = rgb[sectionIndex++ % 2];
            panelMicrophone.Location = new Point(0, bottomThreshold + 5);

            lblMicrophone = new Label();
            lblMicrophone.Parent = panelMicrophone;
            lblMicrophone.Location = new Point(20, 15);
            lblMicrophone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
            lblMicrophone.AutoSize = true;

            cboMicrophone = new ComboBox();
            cboMicrophone.Parent = panelMicrophone;
            cboMicrophone.Location = new Point(lblMicrophone.Left, lblMicrophone.Bottom + 3);
            cboMicrophone.Size = new Size(400, 30);
            cboMicrophone.DropDownStyle = ComboBoxStyle.DropDownList;
            cboMicrophone.Text = "";
            cboMicrophone.SelectedValueChanged +=
                new EventHandler(cboMixers_SelectedValueChanged);
            cboMicrophone.Tag = StudyAudioDevice.Microphone;
            cboMicrophone.TabStop = false;
            cboMicrophone.Enabled = !m_bDevicesDisabled;

            if (m_bDevicesDisabled)
            {
                cboMicrophone.Visible = false;
                cboMicrophone.Top = cboMicrophone.Top - cboMicrophone.Height;
            }

            tbMicrophone = new TrackBar();
            tbMicrophone.Parent = panelMicrophone;
            tbMicrophone.Location = new Point(cboMicrophone.Left, cboMicrophone.Bottom + 3);
            tbMicrophone.Size = tbPlayback.Size;
            tbMicrophone.Minimum = 0;
            tbMicrophone.Maximum = 100;
            tbMicrophone.TickFrequency = 10;
            tbMicrophone.Scroll +=
                new EventHandler(trackbar_Scroll);
            tbMicrophone.Tag = StudyAudioDevice.Microphone;
            tbMicrophone.Enabled = false;
            tbMicrophone.TabStop = false;

            panelMicrophone.Size = new Size(panelBG.Width, tbMicrophone.Bottom);

            // Microphone channels get views and gain sliders but no test buttons; the views use
            // the record colour instead of the playback colour.
            if (phoneSystemMode == SystemConfiguration.PhoneSystemMode.UsePhoneSystem)
            {
                waveMicBase = new WaveformView();
                waveMicBase.Size = new Size(panelMicrophone.Width - leftPadding - rightPadding - tbMicrophone.Left, hgt);
                waveMicBase.Parent = panelMicrophone;
                waveMicBase.Location = new Point(tbMicrophone.Left + leftPadding, tbMicrophone.Bottom);
                waveMicBase.BackColor = Constants.COLOR_FORM_BG;
                waveMicBase.ForeColor = Constants.COLOR_RECORD;
                waveMicBase.BorderStyle = BorderStyle.FixedSingle;
                waveMicBase.Start();
                drawMicBase = new WaveformViewDraw(waveMicBase);

                lblMicBase = new Label();
                lblMicBase.Parent = panelMicrophone;
                lblMicBase.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
                lblMicBase.AutoSize = true;
                lblMicBase.Location = new Point(waveMicBase.Left, waveMicBase.Bottom + 4);

                lblMicBaseValue = new Label();
                lblMicBaseValue.Parent = panelMicrophone;
                lblMicBaseValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
                lblMicBaseValue.AutoSize = true;
                lblMicBaseValue.Location = new Point(lblMicBase.Left, lblMicBase.Bottom);
                lblMicBaseValue.Text = "0 dB";

                tbMicBase = new TrackBar();
                tbMicBase.Parent = panelMicrophone;
                tbMicBase.AutoSize = false;
                tbMicBase.MinimumSize = new Size(0, 0);
                tbMicBase.Size = new System.Drawing.Size(waveMicBase.Right - waveMicBase.Left - 50, 30);
                tbMicBase.Location = new Point(waveMicBase.Left + 50, waveMicBase.Bottom);
                tbMicBase.Minimum = -30;
                tbMicBase.Maximum = 30;
                tbMicBase.Value = 0;
                // Writes the base input gain to storage under its own key, separate from the
                // output gain keys used by the playback sliders.
                tbMicBase.ValueChanged += new System.EventHandler(tbMicBase_ValueChanged);

                waveMicHandset = new WaveformView();
                waveMicHandset.Parent = panelMicrophone;
                waveMicHandset.Size = new Size(waveMicBase.Width, hgt);
                waveMicHandset.Location = new Point(waveMicBase.Left, tbMicBase.Bottom + 4);
                waveMicHandset.BackColor = Constants.COLOR_FORM_BG;
                waveMicHandset.ForeColor = Constants.COLOR_RECORD;
                waveMicHandset.BorderStyle = BorderStyle.FixedSingle;
                waveMicHandset.Start();
                drawMicHandset = new WaveformViewDraw(waveMicHandset);

                lblMicHandset = new Label();
                lblMicHandset.Parent = panelMicrophone;
                lblMicHandset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
                lblMicHandset.AutoSize = true;
                lblMicHandset.Location = new Point(waveMicHandset.Left, waveMicHandset.Bottom + 4);

                lblMicHandsetValue = new Label();
                lblMicHandsetValue.Parent = panelMicrophone;
                lblMicHandsetValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
                lblMicHandsetValue.AutoSize = true;
                lblMicHandsetValue.Location = new Point(lblMicHandset.Left, lblMicHandset.Bottom);
                lblMicHandsetValue.Text = "0 dB";

                tbMicHandset = new TrackBar();
                tbMicHandset.Parent = panelMicrophone;
                tbMicHandset.AutoSize = false;
                tbMicHandset.MinimumSize = new Size(0, 0);
                tbMicHandset.Size = new System.Drawing.Size(waveMicHandset.Right - waveMicHandset.Left - 50, 30);
                tbMicHandset.Location = new Point(waveMicHandset.Left + 50, waveMicHandset.Bottom);
                tbMicHandset.Minimum = -30;
                tbMicHandset.Maximum = 30;
                tbMicHandset.Value = 0;
                tbMicHandset.ValueChanged += new System.EventHandler(tbMicHandset_ValueChanged);

                // This is the final microphone height; the 40 px extension further down may add to
                // it.
                panelMicrophone.Size = new Size(panelBG.Width, tbMicHandset.Bottom + 4);
            }

            #endregion

            #region LineIn

            bottomThreshold = panelMicrophone.Bottom;

            panelLineIn = new Panel();
            panelLineIn.Parent = panelBG;
            panelLineIn.BackColor = rgb[sectionIndex++ % 2];
            panelLineIn.Location = new Point(0, bottomThreshold + 5);

            lblLineIn = new Label();
            lblLineIn.Parent = panelLineIn;
            lblLineIn.Location = new Point(20, 10);
            lblLineIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
            lblLineIn.AutoSize = true;

            cboLineIn = new ComboBox();
            cboLineIn.Parent = panelLineIn;
            cboLineIn.Location = new Point(lblLineIn.Left, lblLineIn.Top + lblLineIn.Height + 3);
            cboLineIn.Size = new Size(400, 30);
            cboLineIn.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLineIn.Text = "";
            cboLineIn.SelectedValueChanged +=
                new EventHandler(cboMixers_SelectedValueChanged);
            cboLineIn.Tag = StudyAudioDevice.LineIn;
            cboLineIn.TabStop = false;
            cboLineIn.Enabled = !m_bDevicesDisabled;

            if (m_bDevicesDisabled)
            {
                cboLineIn.Visible = false;
                cboLineIn.Top = cboLineIn.Top - cboLineIn.Height;
            }

            tbLineIn = new TrackBar();
            tbLineIn.Parent = panelLineIn;
            tbLineIn.Location = new Point(cboLineIn.Left, cboLineIn.Top + cboLineIn.Height + 3);
            tbLineIn.Size = tbPlayback.Size;
            tbLineIn.Minimum = 0;
            tbLineIn.Maximum = 100;
            tbLineIn.TickFrequency = 10;
            tbLineIn.Scroll +=
                new EventHandler(trackbar_Scroll);
            tbLineIn.Tag = StudyAudioDevice.LineIn;
            tbLineIn.Enabled = false;
            tbLineIn.TabStop = false;

            // The 10 px margin below the line-in track bar is part of the panel, so the loopback
            // section keeps that gap plus the usual 5 px.
            panelLineIn.Size = new Size(panelBG.Width, tbLineIn.Bottom + 10);

            #endregion

            #region Loopback

            bottomThreshold = panelLineIn.Bottom;

            panelLoopback = new Panel();
            panelLoopback.Parent = panelBG;
            panelLoopback.BackColor = rgb[sectionIndex++ % 2];
            panelLoopback.Location = new Point(0, bottomThreshold + 5);

            lblLoopback = new Label();
            lblLoopback.Parent = panelLoopback;
            lblLoopback.Location = new Point(20, 10);
            lblLoopback.Font = lblPlayback.Font;
            lblLoopback.AutoSize = lblPlayback.AutoSize;
            // The loopback label and combo box are only enabled on version 5 or lower. On later
            // systems the combo box is filled from the playback list and follows the playback
            // choice (see cboMixers_SelectedValueChanged).
            lblLoopback.Enabled = m_isXP;

            cboLoopback = new ComboBox();
            cboLoopback.Parent = panelLoopback;
            cboLoopback.Location = new Point(lblLoopback.Left, lblLoopback.Bottom + 3);
            cboLoopback.Size = cboPlayback.Size;
            cboLoopback.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLoopback.SelectedValueChanged +=
                new EventHandler(cboMixers_SelectedValueChanged);
            cboLoopback.Tag = StudyAudioDevice.Loopback;
            cboLoopback.Enabled = m_isXP;
            cboLoopback.TabStop = false;

            if (m_bDevicesDisabled)
            {
                cboLoopback.Visible = false;
                cboLoopback.Top = cboLoopback.Top - cboLoopback.Height;
            }

            // The loopback track bar is enabled by AssociateAudioDevice only on version 5 or
            // lower; elsewhere it shows the volume but cannot be dragged.
            tbLoopback = new TrackBar();
            tbLoopback.Parent = panelLoopback;
            tbLoopback.Location = new Point(cboLoopback.Left, cboLoopback.Bottom + 3);
            tbLoopback.Size = tbPlayback.Size;
            tbLoopback.Minimum = 0;
            tbLoopback.Maximum = 100;
            tbLoopback.TickFrequency = 10;
            tbLoopback.Scroll +=
                new EventHandler(trackbar_Scroll);
            tbLoopback.Tag = StudyAudioDevice.Loopback;
            tbLoopback.Enabled = false;
            tbLoopback.TabStop = false;

            if (m_bDevicesDisabled)
            {
                cboLoopback.Visible = false;
                cboLoopback.Top = cboLoopback.Top - cboLoopback.Height;
            }

            panelLoopback.Size = new Size(panelBG.Width, tbLoopback.Bottom);

            // Line-in and loopback are still built and filled in phone-system mode but hidden, so
            // the handlers that touch their controls work the same in every mode.
            if (phoneSystemMode == SystemConfiguration.PhoneSystemMode.UsePhoneSystem)
            {
                panelLoopback.Visible = false;
                panelLineIn.Visible = false;
            }

            #endregion

            //Hidden scroll fix...
            panelBG.AutoScroll = false;
            // The horizontal scroll bar is turned off while AutoScroll is off, and AutoScroll is
            // then turned back on, leaving only vertical scrolling available.
            panelBG.HorizontalScroll.Enabled = false;
            panelBG.AutoScroll = true;

            // Adds 40 px below the microphone section, the last one shown in the phone-system
            // layout, when it already runs past the visible area, leaving extra room at the end of
            // the scroll range.
            if (phoneSystemMode == SystemConfiguration.PhoneSystemMode.UsePhoneSystem && panelMicrophone.Bottom > panelBG.Height)
            {
                panelMicrophone.Height += 40;
            }

            #region Initialize lists

            // Reused for each device type: one is the returned list, the other the placeholder
            // entry that heads a combo box.
            List<AudioDevice> l;
            AudioDevice d;

            try
            {
                // A newly made AudioDevice heads each list as the 'no device' entry.
                // AssociateAudioDevice treats an entry whose FullName is null as a request to
                // clear the association.
                d = new AudioDevice();
                d.Type = DeviceType.NONE;

                cboPlayback.Items.Add(d);
                // On later systems the playback devices double as loopback choices, so cboLoopback
                // receives the same objects. It gets no placeholder entry in any mode.
                l = mixer.GetAudioDevices(StudyAudioDevice.Playback);
                if ( l != null) {
                    foreach (AudioDevice device in l) {
                        cboPlayback.Items.Add(device);
                        if (!m_isXP) {
                            cboLoopback.Items.Add(device);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Each device type is loaded in its own try block, so a failure is logged and
                // leaves the other lists filled and the page usable.
                LoggerClient.Log.LogError(
                  "SoundDeviceManager",
                  "SoundDeviceManager: Exception when getting Playback audiodevices from mixer. Exception: " + e.ToString());
            }

            try
            {
                d = new AudioDevice();
                d.Type = DeviceType.INPUT;
                cboMicrophone.Items.Add(d);
                l = mixer.GetAudioDevices(StudyAudioDevice.Microphone);
                if ( l != null )
                {
                    foreach (AudioDevice device in l)
                    {
                        cboMicrophone.Items.Add(device);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerClient.Log.LogError(
                   "SoundDeviceManager",
                   "SoundDeviceManager: Exception when getting Microphone audiodevices from mixer. Exception: " + e.ToString());
            }

            try
            {
                d = new AudioDevice();
                d.Type = DeviceType.INPUT;
                cboLineIn.Items.Add(d);
                l = mixer.GetAudioDevices(StudyAudioDevice.LineIn);
                if (l != null)
                {
                    foreach (AudioDevice device in l)
                    {
                        cboLineIn.Items.Add(device);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerClient.Log.LogError(
                   "SoundDeviceManager",
                   "SoundDeviceManager: Exception when getting LineIn audiodevices from mixer. Exception: " + e.ToString());
            }

            // Only on version 5 or lower are loopback devices requested from the mixer as a type
            // of their own.
            if (m_isXP)
            {
                try
                {
                    l = mixer.GetAudioDevices(StudyAudioDevice.Loopback);
                    if (l != null)
                    {
                        foreach (AudioDevice device in l)
                        {
                            cboLoopback.Items.Add(device);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerClient.Log.LogError(
                          "SoundDeviceManager",
                          "SoundDeviceManager: Exception when getting Loopback audiodevices from mixer. Exception: " + e.ToString());

                }
            }

            #endregion

            #region Initialize associations and volume

            try
            {
                // The handlers may be raised on other threads; each one reposts itself to the UI
                // thread before touching controls.
                mixer.StorageValueChanged += new Mixer.ValueChangedHandler(mixer_StorageValueChanged);

                m_Mixer.VolumeChanged += new Mixer.VolumeChangedHandler(m_Mixer_VolumeChanged);
                m_Mixer.SidetoneChanged += new Mixer.SidetoneChangedHandler(m_Mixer_SidetoneChanged);
            }
            catch (Exception e)
            {
                LoggerClient.Log.LogError(
                     "SoundDeviceManager",
                     "SoundDeviceManager: Exception when Loading configuration from mixer. Exception: " + e.ToString());
            }

            #endregion

            // Runs after every control exists, so labels, the sidetone checkbox and the test
            // buttons get localized text. It also sets the Test/Stop strings that the button
            // updates use.
            CultureChanged();

            // This is just a super simple dummy solution to waiting until the mixer finishes loading... But the most simple one!
            deviceRefreshThread = new Thread(() => { UpdateDevicesAndUI(); });
            // As a background thread, the loader does not keep the process alive if the
            // application exits during loading.
            deviceRefreshThread.IsBackground = true;
            deviceRefreshThread.Start();
        }

        /// <summary>
        /// Guards deviceRefreshThread between the loader's last step and Dispose.
        /// </summary>
        private object deviceRefreshSync = "deviceRefreshSync";

        /// <summary>
        /// Runs on the loader thread. The synchronous Invoke makes the panel visible before the
        /// slow configuration load. SelectAssociatedDevices and ApplySidetoneToUI each queue
        /// themselves with BeginInvoke and return at once. The enabling BeginInvoke is queued after
        /// them, so on the UI thread the selections and sidetone state are applied before the page
        /// accepts input.
        /// </summary>
        private void UpdateDevicesAndUI()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.Invoke(new MethodInvoker(() => { panelBG.Visible = true; }));
            }
            else
            {
                panelBG.Visible = true;
            }

            // mixer.Tag must hold the configuration name as a string, or null; any other type
            // fails the cast. The load blocks this thread, not the UI thread.
            mixer.LoadConfiguration((string)mixer.Tag);
            SelectAssociatedDevices();
            ApplySidetoneToUI();

            if (panelBG.InvokeRequired)
            {
                /* NOTE: Workaround for calling thread?? Invoke waits for completion to return. When wizard is disposed
                 * WizardDialog context has no longer any GUI objects (dispose on WizardDialog). Must use BeginInvoke instead since
                 * it doesn't wait for execution to return, avoiding deadlock. This lets us use the thread to let the controller know
                 * that the GUI parts have been set up ok. */
                panelBG.BeginInvoke(new MethodInvoker(() => { panelBG.Enabled = true; }));
            }
            else
            {
                panelBG.Enabled = true;
            }

            /* This is a big hack but the synchronization is needed to avoid crashes when user interrupts loading by
             * going back on the wizard before the thread finished. End result: Don't use threads like this. But if we
             * for some reason have to, use something like a synchronization object (example used with wait events in 
             * worker threads in remote client GUI). */
            lock (deviceRefreshSync)
            {
                deviceRefreshThread = null;
            }
        }

        /// <summary>
        /// Reposts itself to the UI thread, then copies the four phone-system gain values from
        /// storage into their sliders. Names it doesn't recognise are ignored. TrackBar rejects
        /// values outside -30..30 with an exception. Each assignment fires the matching
        /// ValueChanged handler, which refreshes the dB label and tester gain and writes the value
        /// back to storage.
        /// </summary>
        private void mixer_StorageValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { mixer_StorageValueChanged(sender, args); }));
                return;
            }
            
            if (phoneSystemMode != SystemConfiguration.PhoneSystemMode.UseSidetone)
            {
                if (args.Name.Equals(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_HANDSET_INPUT_GAIN))
                {
                    tbMicHandset.Value = (int)args.Value;
                }
                if (args.Name.Equals(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_BASE_INPUT_GAIN))
                {
                    tbMicBase.Value = (int)args.Value;
                }
                if (args.Name.Equals(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_HANDSET_OUTPUT_GAIN))
                {
                    tbPlayHandset.Value = (int)args.Value;
                }
                if (args.Name.Equals(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_BASE_OUTPUT_GAIN))
                {
                    tbPlayBase.Value = (int)args.Value;
                }
            }
        }

        /// <summary>
        /// The combined button shows Stop while either channel is playing, and Test only when both
        /// are idle; its Tag mirrors that state.
        /// </summary>
        private void UpdatePlayBothTestButton()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdatePlayBothTestButton(); }));
                return;
            }

            if ((bool)btnPlayBaseTest.Tag || (bool)btnPlayHandsetTest.Tag)
            {
                btnPlayBothTest.Tag = true;
                btnPlayBothTest.Text = strStopTestSample;
            }
            else
            {
                btnPlayBothTest.Tag = false;
                btnPlayBothTest.Text = strPlayTestSample;
            }
        }

        /// <summary>
        /// Sets both the Tag and the caption, so the Tag stays the single source for the click
        /// handlers and CultureChanged.
        /// </summary>
        private void UpdatePlayBaseTestButton(bool playing)
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdatePlayBaseTestButton(playing); }));
                return;
            }

            if (playing)
            {
                btnPlayBaseTest.Tag = true;
                btnPlayBaseTest.Text = strStopTestSample;
            }
            else
            {
                btnPlayBaseTest.Tag = false;
                btnPlayBaseTest.Text = strPlayTestSample;
            }
        }

        /// <summary>
        /// The argument is the current playing flag: false opens the test file and plays it, and
        /// true pauses. With no playback device chosen yet, the channel is null and nothing
        /// happens, though the caller still flips the button.
        /// </summary>
        private void UpdatePlayBaseTestState(bool playing)
        {
            if (controlPlayBase != null)
            {
                if (!playing )
                {
                    controlPlayBase.Open(Constants.AUDIO_FILE_TEST);
                    controlPlayBase.Play();
                }
                else
                {
                    controlPlayBase.Pause();
                }
            }
        }

        /// <summary>
        /// Same as UpdatePlayBaseTestButton for the handset channel; safe to call from any thread.
        /// </summary>
        private void UpdatePlayHandsetTestButton(bool playing)
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdatePlayHandsetTestButton(playing); }));
                return;
            }

            if (playing)
            {
                btnPlayHandsetTest.Tag = true;
                btnPlayHandsetTest.Text = strStopTestSample;
            }
            else
            {
                btnPlayHandsetTest.Tag = false;
                btnPlayHandsetTest.Text = strPlayTestSample;
            }
        }

        /// <summary>
        /// Same as UpdatePlayBaseTestState for the handset channel; opens and plays when idle,
        /// pauses when playing.
        /// </summary>
        private void UpdatePlayHandsetTestState(bool playing)
        {
            if (controlPlayHandset != null)
            {
                if ( !playing )
                {
                    controlPlayHandset.Open(Constants.AUDIO_FILE_TEST);
                    controlPlayHandset.Play();
                }
                else
                {
                    controlPlayHandset.Pause();
                }
            }
        }

        /// <summary>
        /// If either channel is playing, both are paused and both buttons return to Test; otherwise
        /// both start. Example: base playing and handset idle gives play = true, so Pause is called
        /// on both and every button shows Test.
        /// </summary>
        private void btnPlayBothTest_Click(object sender, EventArgs e)
        {
            bool play = (bool)btnPlayBaseTest.Tag || (bool)btnPlayHandsetTest.Tag;

            UpdatePlayBaseTestState(play);
            UpdatePlayBaseTestButton(!play);

            UpdatePlayHandsetTestState(play);
            UpdatePlayHandsetTestButton(!play);

            UpdatePlayBothTestButton();
        }

        /// <summary>
        /// Reads the current state from the Tag, applies the opposite to the channel and button,
        /// then recomputes the combined button.
        /// </summary>
        private void btnPlayBaseTest_Click(object sender, System.EventArgs e)
        {
            bool play = (bool)btnPlayBaseTest.Tag;
            UpdatePlayBaseTestState(play);
            UpdatePlayBaseTestButton(!play);
            UpdatePlayBothTestButton();
        }

        private void btnPlayHandsetTest_Click(object sender, System.EventArgs e)
        {
            bool play = (bool)btnPlayHandsetTest.Tag;
            UpdatePlayHandsetTestState(play);
            UpdatePlayHandsetTestButton(!play);
            UpdatePlayBothTestButton();
        }

        /// <summary>
        /// The slider value is used directly as a dB gain: it is shown in the label, applied to the
        /// live output channel if one is open, and saved under the base output key.
        /// </summary>
        private void tbPlayBase_ValueChanged(object sender, EventArgs e)
        {
            lblPlayBaseValue.Text = tbPlayBase.Value.ToString() + " dB";

            if (controlPlayBase != null)
            {
                controlPlayBase.setGain((float)tbPlayBase.Value);
            }

            if (mixer != null)
            {
                mixer.SetStorageValue(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_BASE_OUTPUT_GAIN, (float)tbPlayBase.Value);
            }
        }

        /// <summary>
        /// Handset counterpart of tbPlayBase_ValueChanged, saved under the handset output key.
        /// </summary>
        private void tbPlayHandset_ValueChanged(object sender, EventArgs e)
        {
            lblPlayHandsetValue.Text = tbPlayHandset.Value.ToString() + " dB";
            
            if (controlPlayHandset != null)
            {
                controlPlayHandset.setGain((float)tbPlayHandset.Value);
            }

            if (mixer != null)
            {
                mixer.SetStorageValue(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_HANDSET_OUTPUT_GAIN, (float)tbPlayHandset.Value);
            }
        }

        /// <summary>
        /// Input side: applies the base gain to the open input channel and saves it under the base
        /// input key.
        /// </summary>
        private void tbMicBase_ValueChanged(object sender, EventArgs e)
        {
            lblMicBaseValue.Text = tbMicBase.Value.ToString() + " dB";

            if (controlMicBase != null)
            {
                controlMicBase.setGain((float)tbMicBase.Value);
            }

            if (mixer != null)
            {
                mixer.SetStorageValue(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_BASE_INPUT_GAIN, (float)tbMicBase.Value);
            }
        }

        /// <summary>
        /// Handset input counterpart, saved under the handset input key.
        /// </summary>
        private void tbMicHandset_ValueChanged(object sender, EventArgs e)
        {
            lblMicHandsetValue.Text = tbMicHandset.Value.ToString() + " dB";

            if (controlMicHandset != null)
            {
                controlMicHandset.setGain((float)tbMicHandset.Value);
            }

            if (mixer != null)
            {
                mixer.SetStorageValue(CMCCommonDefs.CMC_AUDIO_PHONE_SYSTEM_HANDSET_INPUT_GAIN, (float)tbMicHandset.Value);
            }
        }

        /// <summary>
        /// Runs on the UI thread. IndexOf finds each associated device by item equality and returns
        /// -1 if it is absent, which clears the selection. A changed SelectedIndex fires
        /// cboMixers_SelectedValueChanged, which associates the device again, reads its volume and
        /// opens the tester channels.
        /// </summary>
        private void SelectAssociatedDevices()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate(){ SelectAssociatedDevices(); }));
                return;
            }

            AudioDevice assocPlayback = mixer.GetAssociatedDevice(StudyAudioDevice.Playback);
            AudioDevice assocMicrophone = mixer.GetAssociatedDevice(StudyAudioDevice.Microphone);
            AudioDevice assocLineIn = mixer.GetAssociatedDevice(StudyAudioDevice.LineIn);
            AudioDevice assocLoopback = mixer.GetAssociatedDevice(StudyAudioDevice.Loopback);

            if (assocPlayback != null)
            {
                cboPlayback.SelectedIndex = cboPlayback.Items.IndexOf(assocPlayback);
            }

            if (assocMicrophone != null)
            {
                cboMicrophone.SelectedIndex = cboMicrophone.Items.IndexOf(assocMicrophone);
            }

            if (assocLineIn != null)
            {
                cboLineIn.SelectedIndex = cboLineIn.Items.IndexOf(assocLineIn);
            }

            if (assocLoopback != null)
            {
                cboLoopback.SelectedIndex = cboLoopback.Items.IndexOf(assocLoopback);
            }
        }

        /// <summary>
        /// In sidetone mode the checkbox shows the unmuted state; changing Checked fires
        /// chkSidetone_CheckedChanged, which shows the slider and writes the same mute state back.
        /// If reading the mute state throws InvalidOperationException, the box is left unchecked.
        /// In every other mode sidetone is forced to muted.
        /// </summary>
        private void ApplySidetoneToUI()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { ApplySidetoneToUI(); }));
                return;
            }

            if (useSidetone)
            {
                try
                {
                    bool muted = false;
                    mixer.GetSidetoneMute(ref muted);
                    chkSidetone.Checked = !muted;
                }
                catch (InvalidOperationException)
                {
                    chkSidetone.Checked = false;
                }
            }
            else
            {
                try
                {
                    mixer.SetSidetoneMute(true);
                }
                catch ( Exception )
                {
                    // Not possible probably. Don't use it.
                }
            }
        }

        /// <summary>
        /// Enabling and value changes go to the track bar that belongs to the device slot. A null
        /// FullName disables the bar, zeroes it and clears the slot's association. Otherwise the
        /// volume is read back and truncated to 0–100, so 0.429 shows as 42. Failures are logged
        /// and rethrown to the caller.
        /// </summary>
        private void AssociateAudioDevice(AudioDevice audioDevice, StudyAudioDevice studyAudioDevice)
        {
            try
            {
                bool enableTrackbar = true;
                TrackBar tb = null;

                switch (studyAudioDevice)
                {
                    case StudyAudioDevice.Playback:
                        tb = tbPlayback;
                        break;
                    case StudyAudioDevice.Microphone:
                        tb = tbMicrophone;
                        break;
                    case StudyAudioDevice.LineIn:
                        tb = tbLineIn;
                        break;
                    case StudyAudioDevice.Loopback:
                        tb = tbLoopback;
                        // The loopback bar still shows the volume on later systems but stays
                        // disabled, because there its device follows the playback choice.
                        enableTrackbar = m_isXP;
                        break;
                }

                if (audioDevice.FullName == null)
                {
                    tb.Enabled = false;
                    tb.Value = 0;
                    mixer.AssociateDevice(studyAudioDevice, null);
                }
                else
                {
                    tb.Enabled = enableTrackbar;
                    mixer.AssociateDevice(studyAudioDevice, audioDevice);
                    float v = mixer.GetVolume(studyAudioDevice);
                    tb.Value = (int)(v * 100f);
                    ttip.SetToolTip(tb, tb.Value.ToString());
                }
            }
            catch (Exception e)
            {
                LoggerClient.Log.LogError(
                      "SoundDeviceManager",
                      "AssociateAudioDevice exception: " + e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Read by CultureChanged, which Create calls, so it must be set first.
        /// </summary>
        public StudentLocalization.Localization LOCAL
        {
            get { return m_LOCAL; }
            set { m_LOCAL = value; }
        }

        /// <summary>
        /// Public so it can be called again after a language change. Null checks let it run before
        /// Create has built the controls. Button captions follow each button's Tag, so a button
        /// that is playing keeps showing Stop in the new language.
        /// </summary>
        public void CultureChanged()
        {
            stringSidetoneEnabled = LOCAL.GetString("CHK_SIDETONE_ENABLED", "Use sidetone");
            stringSidetoneDisabled = LOCAL.GetString("CHK_SIDETONE_DISABLED", "Use sidetone (Not available)");
            if (chkSidetone != null)
            {
                // Enabled is false only after m_Mixer_SidetoneChanged reported that sidetone is
                // unsupported, so the unavailable text follows that state.
                chkSidetone.Text = chkSidetone.Enabled ? stringSidetoneEnabled : stringSidetoneDisabled;
            }

            if (lblPlayback != null)
            {
                lblPlayback.Text = LOCAL.GetString("DEVICE_PLAYBACK", "Playback device");
            }
            if (lblMicrophone != null)
            {
                lblMicrophone.Text = LOCAL.GetString("DEVICE_MIC", "Microphone device");
            }
            if (lblLineIn != null)
            {
                lblLineIn.Text = LOCAL.GetString("DEVICE_LINEIN", "LineIn device");
            }
            if (lblLoopback != null)
            {
                lblLoopback.Text = LOCAL.GetString("DEVICE_LOOPBACK", "Loopback device");
            }

            if (lblMicBase != null) 
            { 
                // The base and handset labels reuse the same two keys in both the microphone and
                // playback sections.
                lblMicBase.Text = LOCAL.GetString("DEVICE_PHONEBASE", "Phone");
            }
            if (lblMicHandset != null) 
            {
                lblMicHandset.Text = LOCAL.GetString("DEVICE_PHONEHANDSET", "Handset");
            }
            if (lblPlayBase != null) 
            { 
                lblPlayBase.Text = LOCAL.GetString("DEVICE_PHONEBASE", "Phone");
            }
            if (lblPlayHandset != null) 
            {
                lblPlayHandset.Text = LOCAL.GetString("DEVICE_PHONEHANDSET", "Handset");
            }

            strPlayTestSample = LOCAL.GetString("BTN_PLAY_TEST_SAMPLE", "Test");
            strStopTestSample = LOCAL.GetString("BTN_STOP_TEST_SAMPLE", "Stop");

            if (btnPlayBothTest != null)
            {
                if ((bool)btnPlayBothTest.Tag == false)
                {
                    btnPlayBothTest.Text = strPlayTestSample;
                }
                else
                {
                    btnPlayBothTest.Text = strStopTestSample;
                }
            }

            if (btnPlayBaseTest != null)
            {
                if ((bool)btnPlayBaseTest.Tag == false)
                {
                    btnPlayBaseTest.Text = strPlayTestSample;
                }
                else
                {
                    btnPlayBaseTest.Text = strStopTestSample;
                }
            }

            if (btnPlayHandsetTest != null)
            {
                if ((bool)btnPlayHandsetTest.Tag == false)
                {
                    btnPlayHandsetTest.Text = strPlayTestSample;
                }
                else
                {
                    btnPlayHandsetTest.Text = strStopTestSample;
                }
            }
        }

        /// <summary>
        /// Assign before Create, which reads device lists from it and subscribes to its events.
        /// </summary>
        public MixerControl.Mixer mixer
        {
            get { return m_Mixer; }
            set { m_Mixer = value; }
        }

        /// <summary>
        /// Write-only; Create reads the field once, so set it before Create.
        /// </summary>
        public bool DevicesDisabled
        {
            set { m_bDevicesDisabled = value; }
        }

        /// <summary>
        /// Shows the sidetone slider while checked and unmutes to match. Mixer failures are
        /// swallowed, so the checkbox keeps the user's choice even when the mixer refused.
        /// </summary>
        private void chkSidetone_CheckedChanged(object sender, EventArgs e)
        {
            tbSidetone.Visible = chkSidetone.Checked;
            try
            {
                mixer.SetSidetoneMute(!chkSidetone.Checked);
            }
            catch (InvalidOperationException)
            {
                
            } 
            catch ( SetVolumeFailedException )
            {
                
            }
        }

        /// <summary>
        /// Returns while panelBG doesn't exist yet or has no parent. Otherwise it reposts itself
        /// through the parent and moves the device's bar to the new volume. Setting Value does not
        /// raise Scroll, so this never writes back to the mixer. A playback change also reapplies
        /// the phone playback gains outside sidetone mode.
        /// </summary>
        private void m_Mixer_VolumeChanged(object sender, VolumeChangedEventArgs arg)
        {
            if (panelBG == null || panelBG.Parent == null)
            {
                return;
            }

            if (panelBG.Parent.InvokeRequired)
            {
                panelBG.Parent.BeginInvoke(new Mixer.VolumeChangedHandler(m_Mixer_VolumeChanged), new object[] { sender, arg });
                return;
            }

            // Scaled to the bar range and truncated: 0.755 becomes 75.
            int vol = (int)(arg.Volume * 100f);

            TrackBar tb = null;
            switch (arg.Device)
            {
                case StudyAudioDevice.Playback:
                    tb = tbPlayback;
                    break;
                case StudyAudioDevice.Microphone:
                    tb = tbMicrophone;
                    break;
                case StudyAudioDevice.LineIn:
                    tb = tbLineIn;
                    break;
                case StudyAudioDevice.Loopback:
                    tb = tbLoopback;
                    break;
            }

            tb.Value = vol;
            ttip.SetToolTip(tb, vol.ToString());

            if ( phoneSystemMode != SystemConfiguration.PhoneSystemMode.UseSidetone )
            {
                if ( arg.Device == StudyAudioDevice.Playback )
                {
                    UpdateAudioTesterPlaybackGains();
                }
            }
        }

        /// <summary>
        /// Ignored outside sidetone mode. Unsupported sidetone unchecks and disables the box.
        /// Otherwise the slider takes the new volume and Checked takes the unmuted state; a change
        /// in Checked fires chkSidetone_CheckedChanged, which sends the same mute state to the
        /// mixer.
        /// </summary>
        private void m_Mixer_SidetoneChanged(object sender, SidetoneChangedEventArgs arg)
        {
            if (panelBG == null || panelBG.Parent == null || !useSidetone)
            {
                return;
            }

            if (panelBG.Parent.InvokeRequired)
            {
                panelBG.Parent.BeginInvoke(new Mixer.SidetoneChangedHandler(m_Mixer_SidetoneChanged), new object[] { sender, arg });
                return;
            }

            if (arg.IsSidetoneSupported == false)
            {
                chkSidetone.Checked = false;
                chkSidetone.Enabled = false;
                chkSidetone.Text = stringSidetoneDisabled;
                return;
            }

            chkSidetone.Text = stringSidetoneEnabled;
            chkSidetone.Enabled = true;
            tbSidetone.Value = (int)(arg.Volume * 100f);
            chkSidetone.Checked = !arg.IsMuted;
        }

        /// <summary>
        /// Scroll fires only for user drags and key presses. Without an associated device nothing
        /// is sent; such bars are disabled anyway. A failed SetVolume is logged, and the tooltip
        /// still shows the bar's value.
        /// </summary>
        public void trackbar_Scroll(object sender, System.EventArgs e)
        {
            TrackBar tb = (TrackBar)sender;
            StudyAudioDevice device = (StudyAudioDevice)tb.Tag;
            AudioDevice assocDevice = mixer.GetAssociatedDevice(device);
            if (assocDevice != null)
            {
                // Bar 0–100 to mixer 0.0–1.0: a value of 37 sends 0.37.
                float volume = tb.Value / 100f;
                try
                {
                    mixer.SetVolume(device, volume);
                }
                catch (Exception ex)
                {
                    LoggerClient.Log.LogError(
                        "SoundDeviceManager", 
                        "trackbar_Scroll: " + ex.ToString());
                }
                ttip.SetToolTip(tb, tb.Value.ToString());
            }
        }

        /// <summary>
        /// Sends the slider value scaled to 0.0–1.0; if the mixer refuses with
        /// InvalidOperationException, the tooltip is not updated.
        /// </summary>
        private void tbSidetone_Scroll(object sender, System.EventArgs e)
        {
            try
            {
                mixer.SetSidetoneVolume(tbSidetone.Value / 100f );
                ttip.SetToolTip(tbSidetone, tbSidetone.Value.ToString());
            }
            catch (InvalidOperationException)
            {
                
            }
        }

        /// <summary>
        /// A null SelectedItem means the selection was cleared (index -1), so nothing is
        /// associated. Outside sidetone mode, choosing a microphone or playback device closes the
        /// old base and handset channels, then opens new ones on the device with the draw objects
        /// so the waveform views show them. The slider gains are then applied again.
        /// </summary>
        private void cboMixers_SelectedValueChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            StudyAudioDevice device = (StudyAudioDevice)cb.Tag;
            AudioDevice audioDevice = (AudioDevice)cb.SelectedItem;

            if (audioDevice == null)
            {
                return;
            }

            try
            {
                AssociateAudioDevice(audioDevice, device);
                if ( phoneSystemMode != SystemConfiguration.PhoneSystemMode.UseSidetone )
                {
                    if (device == StudyAudioDevice.Microphone)
                    {
                        if (controlMicBase != null)
                        {
                            audiotester.CloseInput(controlMicBase);
                        }

                        if( controlMicHandset != null )
                        {
                            audiotester.CloseInput(controlMicHandset);
                        }

                        controlMicBase = audiotester.OpenPhoneInput(audioDevice.FullName, CTesterInterface.PhoneSystemChannel.BASE, drawMicBase);
                        controlMicHandset = audiotester.OpenPhoneInput(audioDevice.FullName, CTesterInterface.PhoneSystemChannel.HANDSET, drawMicHandset);

                        UpdateAudioTesterMicrophoneGains();
                    }
                    
                    if (device == StudyAudioDevice.Playback)
                    {
                        if (controlPlayBase != null)
                        {
                            audiotester.CloseOutput(controlPlayBase);
                        }

                        if (controlPlayHandset != null)
                        {
                            audiotester.CloseOutput(controlPlayHandset);
                        }

                        controlPlayBase = audiotester.OpenPhoneOutput(audioDevice.FullName, CTesterInterface.PhoneSystemChannel.BASE, drawPlayBase);
                        controlPlayHandset = audiotester.OpenPhoneOutput(audioDevice.FullName, CTesterInterface.PhoneSystemChannel.HANDSET, drawPlayHandset);

                        // The new output channels are subscribed so the test buttons return to
                        // Test when a sample ends.
                        controlPlayBase.OnPlaybackStopped += new ExternalOutputControl.OnPlaybackStoppedHandler(controlPlayBase_OnPlaybackStopped);
                        controlPlayHandset.OnPlaybackStopped += new ExternalOutputControl.OnPlaybackStoppedHandler(controlPlayHandset_OnPlaybackStopped);

                        UpdateAudioTesterPlaybackGains();
                    }
                }

                // On later systems loopback follows playback: setting cboLoopback's index runs
                // this handler again for Loopback, which associates the same device with its bar
                // disabled. When the placeholder is chosen, loopback is cleared to -1 and that run
                // returns early.
                if (!m_isXP)
                {
                    if (device == StudyAudioDevice.Playback)
                    {
                        AudioDevice assocDevice = mixer.GetAssociatedDevice(StudyAudioDevice.Playback);
                        device = (StudyAudioDevice)cboLoopback.Tag;
                        // The empty entry leaves no association; Mono's IndexOf throws on null.
                        cboLoopback.SelectedIndex = (assocDevice == null) ? -1 : cboLoopback.Items.IndexOf(assocDevice);
                    }
                }
            }
            catch (InvalidOperationException excep)
            {
                LoggerClient.Log.LogError(
                     "SoundDeviceManager",
                     "MixerView.cboMixers_SelectedValueChanged: " + excep.ToString());
            }
        }

        /// <summary>
        /// Applies the base and handset playback slider dB values to the open output channels.
        /// Called after a device change and after the playback volume changes; it runs on the UI
        /// thread.
        /// </summary>
        private void UpdateAudioTesterPlaybackGains()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdateAudioTesterPlaybackGains(); }));
                return;
            }

            if (phoneSystemMode != SystemConfiguration.PhoneSystemMode.UseSidetone)
            {
                if (controlPlayBase != null)
                {
                    controlPlayBase.setGain(tbPlayBase.Value);
                }

                if (controlPlayHandset != null)
                {
                    controlPlayHandset.setGain(tbPlayHandset.Value);
                }
            }
        }

        /// <summary>
        /// Input counterpart: applies both microphone sliders to the open input channels after a
        /// microphone change.
        /// </summary>
        private void UpdateAudioTesterMicrophoneGains()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdateAudioTesterMicrophoneGains(); }));
                return;
            }

            if (phoneSystemMode != SystemConfiguration.PhoneSystemMode.UseSidetone)
            {
                if (controlMicBase != null)
                {
                    controlMicBase.setGain(tbMicBase.Value);
                }

                if (controlMicHandset != null)
                {
                    controlMicHandset.setGain(tbMicHandset.Value);
                }
            }
        }

        /// <summary>
        /// Applies both directions in one UI-thread pass.
        /// </summary>
        private void UpdateAudioTesterGains()
        {
            if (panelBG.InvokeRequired)
            {
                panelBG.BeginInvoke(new MethodInvoker(delegate() { UpdateAudioTesterGains(); }));
                return;
            }
            UpdateAudioTesterPlaybackGains();
            UpdateAudioTesterMicrophoneGains();
        }

        /// <summary>
        /// The update methods marshal themselves, so these handlers are safe whichever thread the
        /// channel uses to report the end of playback.
        /// </summary>
        private void controlPlayHandset_OnPlaybackStopped()
        {
            UpdatePlayHandsetTestButton(false);
            UpdatePlayBothTestButton();
        }

        private void controlPlayBase_OnPlaybackStopped()
        {
            UpdatePlayBaseTestButton(false);
            UpdatePlayBothTestButton();
        }

        /// <summary>
        /// Hides the page first, then waits up to 10 s for the loading thread and aborts it if it
        /// is still running. Next it closes any open tester channels and disposes the views and
        /// controls, and finally disposes the mixer. The lock pairs with the one at the end of
        /// UpdateDevicesAndUI, so the thread field is never cleared by both at once; the join
        /// waits outside it, since the thread takes it to finish.
        /// </summary>
        public void Dispose()
        {
            panelBG.Visible = false;

            Thread loader;
            lock (deviceRefreshSync)
            {
                loader = deviceRefreshThread;
                deviceRefreshThread = null;
            }
            if (loader != null)
            {
                if (loader.IsAlive && !loader.Join(10000))
                {
                    loader.Abort();
                }
            }

            // Tester channels are closed before the waveform views they were opened with are
            // disposed.
            if (controlMicBase != null)
            {
                audiotester.CloseInput(controlMicBase);
            }

            if (controlMicHandset != null)
            {
                audiotester.CloseInput(controlMicHandset);
            }

            if (controlPlayBase != null)
            {
                audiotester.CloseOutput(controlPlayBase);
            }

            if (controlPlayHandset != null)
            {
                audiotester.CloseOutput(controlPlayHandset);
            }

            if (waveMicBase != null)
            {
                waveMicBase.Dispose();
            }

            if (waveMicHandset != null)
            {
                waveMicHandset.Dispose();
            }

            if (wavePlayBase != null)
            {
                wavePlayBase.Dispose();
            }

            if (wavePlayHandset != null)
            {
                wavePlayHandset.Dispose();
            }

            // Disposing panelBG afterwards also disposes its child controls, including the
            // sliders, buttons and panels not listed here.
            cboPlayback.Dispose();
            cboLoopback.Dispose();
            cboLineIn.Dispose();
            cboMicrophone.Dispose();
            lblPlayback.Dispose();
            lblLoopback.Dispose();
            lblLineIn.Dispose();
            lblMicrophone.Dispose();
            tbPlayback.Dispose();
            tbLoopback.Dispose();
            tbLineIn.Dispose();
            tbMicrophone.Dispose();

            ttip.Dispose();

            panelBG.Dispose();

            m_LOCAL = null;

            // The mixer is disposed after all controls; from here on the mixer property returns
            // null.
            m_Mixer.Dispose();
            m_Mixer = null;
        }

        /// <summary>
        /// Root panel docked in the parent; every section is its child, and its Parent is used for
        /// marshalling in the mixer volume and sidetone handlers.
        /// </summary>
        private System.Windows.Forms.Panel panelBG;
        private System.Windows.Forms.Panel panelPlayback;
        private System.Windows.Forms.Panel panelLineIn;
        private System.Windows.Forms.Panel panelMicrophone;
        private System.Windows.Forms.Panel panelLoopback;
        /// <summary>
        /// Each combo box's first item is the placeholder (loopback's excepted), and its Tag holds
        /// the StudyAudioDevice.
        /// </summary>
        public ComboBox cboPlayback;
        public ComboBox cboLoopback;
        public ComboBox cboLineIn;
        public ComboBox cboMicrophone;
        public System.Windows.Forms.Label lblPlayback;
        public System.Windows.Forms.Label lblLoopback;
        public System.Windows.Forms.Label lblLineIn;
        public System.Windows.Forms.Label lblMicrophone;
       
        /// <summary>
        /// Volume bars in the 0–100 range, each tagged with its device; tbSidetone is only shown in
        /// sidetone mode while the box is checked.
        /// </summary>
        public TrackBar tbPlayback;
        public TrackBar tbLoopback;
        public TrackBar tbLineIn;
        public TrackBar tbMicrophone;
        public TrackBar tbSidetone;

        /// <summary>
        /// Only created in phone-system mode; null otherwise.
        /// </summary>
        public WaveformView waveMicBase;
        public WaveformView waveMicHandset;

        public WaveformView wavePlayBase;
        public WaveformView wavePlayHandset;

        /// <summary>
        /// Passed to the audio tester when channels open so the waveform views display their
        /// signal.
        /// </summary>
        private WaveformViewDraw drawMicBase;
        private WaveformViewDraw drawMicHandset;
        private WaveformViewDraw drawPlayBase;
        private WaveformViewDraw drawPlayHandset;

        /// <summary>
        /// Null until a microphone or playback device is chosen outside sidetone mode; each new
        /// choice replaces them.
        /// </summary>
        private ExternalInputControl controlMicBase;
        private ExternalInputControl controlMicHandset;
        private ExternalOutputControl controlPlayBase;
        private ExternalOutputControl controlPlayHandset;

        private AudioTester.CTesterInterface audiotester;

        private Label lblMicBase;
        private Label lblMicHandset;
        private Label lblPlayBase;
        private Label lblPlayHandset;
        /// <summary>
        /// Tags hold the bool playing state described in Create.
        /// </summary>
        private Button btnPlayBothTest;
        private Button btnPlayBaseTest;
        private Button btnPlayHandsetTest;
        /// <summary>
        /// Localized Test and Stop captions set by CultureChanged; null until it first runs.
        /// </summary>
        private string strPlayTestSample;
        private string strStopTestSample;
        private Label lblMicBaseValue;
        private Label lblMicHandsetValue;
        private Label lblPlayBaseValue;
        private Label lblPlayHandsetValue;
        /// <summary>
        /// Phone gain sliders in dB, -30 to 30, mirrored to storage under the four gain keys.
        /// </summary>
        private TrackBar tbMicBase;
        private TrackBar tbMicHandset;
        private TrackBar tbPlayBase;
        private TrackBar tbPlayHandset;
        public ToolTip ttip;
        private CheckBox chkSidetone;
        private StudentLocalization.Localization m_LOCAL;
        private string stringSidetoneEnabled;
        private string stringSidetoneDisabled;
        /// <summary>
        /// Set only in sidetone mode; gates ApplySidetoneToUI and m_Mixer_SidetoneChanged.
        /// </summary>
        private bool useSidetone;
        /// <summary>
        /// Compared with SystemConfiguration.PhoneSystemMode values throughout.
        /// </summary>
        private int phoneSystemMode;
    }
}

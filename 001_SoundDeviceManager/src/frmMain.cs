using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AudioTester;
using Microsoft.Win32;
using MixerControl;
using SoundDeviceWizard;

namespace SoundDeviceManager
{
    /// <summary>
    /// Main window: hosts the device settings page and opens the device test wizard. The layout
    /// follows the DWORD values PhoneSystemMode and DevicesDisabled under
    /// HKLM\REGISTRY_SHARED_COMPONENTS\SoundDeviceWizard; missing values mean sidetone and devices
    /// enabled.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        public const string REGISTRY_SHARED_COMPONENTS = "Software\\Pridelio\\Shared Components";

        private StudentLocalization.Localization m_LOCAL;
        private MixerView mixerView;
        private CTesterInterface tester;
        private int phoneSystemMode = SystemConfiguration.PhoneSystemMode.UseSidetone;
        private Panel pnlView;
        private Button btnTest;

        public frmMain()
        {
            m_LOCAL = new StudentLocalization.Localization(Path.Combine(Application.StartupPath, "SoundDeviceManager.lang"));

            bool devicesDisabled = false;
            RegistryKey wizardKey = Registry.LocalMachine.OpenSubKey(REGISTRY_SHARED_COMPONENTS + "\\SoundDeviceWizard", false);
            if (wizardKey != null)
            {
                phoneSystemMode = (int)wizardKey.GetValue("PhoneSystemMode", phoneSystemMode);
                devicesDisabled = (int)wizardKey.GetValue("DevicesDisabled", 0) != 0;
                wizardKey.Close();
            }

            Text = m_LOCAL.GetString("APP_TITLE", "Brightline Sound Device Manager");
            ClientSize = new Size(480, 600);
            BackColor = Constants.COLOR_FORM_BG;

            pnlView = new Panel();
            pnlView.Parent = this;
            pnlView.Dock = DockStyle.Fill;

            btnTest = new Button();
            btnTest.Parent = this;
            btnTest.Dock = DockStyle.Bottom;
            btnTest.Text = m_LOCAL.GetString("BTN_TEST", "Test devices");
            btnTest.Click += new EventHandler(btnTest_Click);

            Mixer mixer = new Mixer();
            mixer.Tag = "SoundDeviceManager";
            tester = new CTesterInterface();
            mixerView = new MixerView();
            mixerView.mixer = mixer;
            mixerView.LOCAL = m_LOCAL;
            mixerView.DevicesDisabled = devicesDisabled;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The page loads its configuration on a thread that invokes onto the page, so it is
            // created once the handle exists.
            mixerView.Create(pnlView, tester, phoneSystemMode);
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            using (frmTestWizard wizard = new frmTestWizard())
            {
                wizard.MixerView = mixerView;
                wizard.LOCAL = m_LOCAL;
                // The wizard refuses by throwing from its Load, which reaches the thread exception
                // handler: the refusal is shown as a message and the wizard closed.
                ThreadExceptionEventHandler refused = delegate(object s, ThreadExceptionEventArgs a)
                {
                    wizard.Close();
                    MessageBox.Show(this, a.Exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                Application.ThreadException += refused;
                try
                {
                    wizard.ShowDialog(this);
                }
                finally
                {
                    Application.ThreadException -= refused;
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            mixerView.Dispose();
            base.OnFormClosed(e);
        }
    }
}

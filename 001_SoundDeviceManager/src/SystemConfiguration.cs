namespace SoundDeviceWizard
{
    /// <summary>
    /// The layouts of the device settings page, chosen by the PhoneSystemMode registry value.
    /// </summary>
    public class SystemConfiguration
    {
        public static class PhoneSystemMode
        {
            public const int UseSidetone = 0;
            public const int UsePhoneSystem = 1;
        }
    }
}

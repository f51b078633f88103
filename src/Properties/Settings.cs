using System.Configuration;

namespace RingFactory.Properties
{
    /// <summary>
    /// The user's settings, kept between runs
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings m_Default = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Gets the settings
        /// </summary>
        public static Settings Default
        {
            get { return m_Default; }
        }

        /// <summary>
        /// Gets or sets the index of the carrier in the carrier list
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Carrier
        {
            get { return (int)this["Carrier"]; }
            set { this["Carrier"] = value; }
        }

        /// <summary>
        /// Gets or sets the phone number to send to
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PhoneNumber
        {
            get { return (string)this["PhoneNumber"]; }
            set { this["PhoneNumber"] = value; }
        }

        /// <summary>
        /// Gets or sets whether the file is attached to the message
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AttachFile
        {
            get { return (bool)this["AttachFile"]; }
            set { this["AttachFile"] = value; }
        }
    }
}

namespace CommonDialogs.Properties
{
    /// <summary>
    /// User settings of the common dialogs, kept in user.config: the folder last chosen in a
    /// folder dialog.
    /// </summary>
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Folder_Path
        {
            get { return (string)this["Folder_Path"]; }
            set { this["Folder_Path"] = value; }
        }
    }
}

using Microsoft.Win32;
using System;
using System.Data;
using System.IO;
using static LicenseManager.LicenseSelector;

namespace LicenseManager.Utils
{
    /// <summary>
    /// Helper class for accessing the registry.
    /// </summary>
    public class RegistryManager
    {
        #region Construction

        /// <summary>
        /// Creates a new RegistryManager.
        /// </summary>
        public RegistryManager() { }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets the current Product name.
        /// </summary>
        public string Product
        {
            // Product and MainVersion form the lower levels of KeyPath, so changing either moves
            // every setting to a new key and earlier values are no longer found.
            get { return "LicenseManager"; }
        }

        /// <summary>
        /// Gets the current Version.
        /// </summary>
        public string MainVersion
        {
            get { return "2022"; }
        }

        /// <summary>
        /// Gets the root path where the products keys should be stored.
        /// </summary>
        public string RootPath
        {
            get { return @"HKEY_CURRENT_USER\Software\DRAVOLIA AG\Vision"; }
        }

        /// <summary>
        /// Gets the path containing the main product key
        /// </summary>
        public string KeyPath
        {
            // Path.Combine joins with a backslash, which matches the registry path separator,
            // giving RootPath\LicenseManager\2022.
            get { return Path.Combine(RootPath, Product, MainVersion); }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Returns a string value stored in the registry or the default value.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="defaultValue">The default value.</param>
        public string GetStringValue(string name, string defaultValue = null)
        {
            // Registry.GetValue returns null when the key itself is missing and the default when
            // only the value is missing; the cast throws if the stored value is not a string.
            return (string)Registry.GetValue(KeyPath, name, defaultValue);
        }

        /// <summary>
        /// Returns an integer value stored in the registry or the default value.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="defaultValue">The default value.</param>
        public long GetLongValue(string name, long defaultValue = 0)
        {
            // The ?? covers a missing key, where GetValue returns null. A stored string is parsed
            // by Convert.ToInt64 and throws if it is not numeric.
            return Convert.ToInt64(Registry.GetValue(KeyPath, name, defaultValue) ?? defaultValue);
        }

        /// <summary>
        /// Returns a boolean value stored in the registry or the default value.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="defaultValue">The default value.</param>
        public bool GetBoolValue(string name, bool defaultValue = false)
        {
            // SetValue(bool) stores the text "True" or "False", which Convert.ToBoolean parses
            // back; any other stored string throws a FormatException.
            return Convert.ToBoolean(Registry.GetValue(KeyPath, name, defaultValue) ?? defaultValue);
        }

        /// <summary>
        /// Sets a string value in the registry.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="value">The value to set.</param>
        public void SetValue(string name, string value)
        {
            // Registry.SetValue creates the key path when it does not exist yet.
            Registry.SetValue(KeyPath, name, value);
        }

        /// <summary>
        /// Sets an integer value in the registry.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="value">The value to set.</param>
        public void SetValue(string name, long value)
        {
            // A long is written with the registry type inferred from the value; GetLongValue reads
            // it back through Convert.ToInt64 whatever the stored type.
            Registry.SetValue(KeyPath, name, value);
        }

        /// <summary>
        /// Sets a boolean value in the registry.
        /// </summary>
        /// <param name="name">The name of the value, i.e. the destination.</param>
        /// <param name="value">The value to set.</param>
        public void SetValue(string name, bool value)
        {
            Registry.SetValue(KeyPath, name, value);
        }

        #endregion Public methods
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Net.NetworkInformation;
using LicenseManager.GUIHelper;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Class containing information regarding the ServerListGrid
    /// </summary>
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    internal class ServerSearchListInfo : INotifyPropertyChanged
    {
        #region Variables

        [Browsable(false)]
        public const string BROADCAST_ADRESS = "255.255.255.255"; // Broadcast is always this (per RFC 919)
        [Browsable(false)]
        public const string LOCALHOST = "LOCALHOST"; // Convenient shortcut

        private string _name;

        private bool _realserverexists;

        private bool _registryEntry;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Enums

        /// <summary>
        /// Status of a given Server (Name) during a search (e.g. Added, Exists)
        /// </summary>
        public enum Status
        {
            Ok = 0,
            Exists,
            InvalidName,
            Unknown
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="ServerSearchListInfo"/> class from being created.
        /// </summary>
        private ServerSearchListInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSearchListInfo"/> class.
        /// </summary>
        /// <param name="scaleDPI">The functor to scale images and other sizes.</param>
        /// <param name="name">The name of the server.</param>
        /// <param name="realServerExists">if set to <c>true</c>, the server exists.</param>
        /// <param name="registryEntry">if set to <c>true</c>, the server is a registry entry.</param>
        public ServerSearchListInfo(ScaleDPI scaleDPI, string name, bool realServerExists, bool registryEntry)
        {
            // Values go through the setters, so change events are raised, but no handler can be
            // attached yet during construction.
            ScaleDPI = scaleDPI;
            Name = name;
            RealServerExists = realServerExists;
            RegistryEntry = registryEntry;
        }

        #endregion

        #region ColumnNumber1 - StatusIcon

        /// <summary>
        /// Gets or sets the ScaleDPI functor.
        /// </summary>
        /// <value>
        /// The ScaleDPI functor.
        /// </value>
        [Browsable(false)]
        public ScaleDPI ScaleDPI { get; set; }

        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <value>
        /// The status icon.
        /// </value>
        public Image StatusIcon
        {
            get
            {
                // 20x20 is the base icon size before ScaleDPI adapts it to the display, so
                // ScaleDPI must be set before the grid reads this column.
                var size = ScaleDPI.Scale(new Size(20, 20));
                // Localhost always shows the tick, whether or not the server was found.
                // IsLocalhost upper-cases Name, so a null Name throws here.
                if (IsLocalhost)
                    return SharedDuplicates.ImageUtils.InterpolateImage(SharedDuplicates.ResourceUtils.FindImages<SharedResources.Properties.Resources>("tick_20"), size);
                // A found server shows the tick when configured by hand and the broadcast icon
                // when found automatically.
                if (RealServerExists)
                    return RegistryEntry ? SharedDuplicates.ImageUtils.InterpolateImage(SharedDuplicates.ResourceUtils.FindImages<SharedResources.Properties.Resources>("tick_20"), size) : SharedDuplicates.ImageUtils.InterpolateImage(SharedDuplicates.ResourceUtils.FindImages<SharedResources.Properties.Resources>("broadcast_20"), size);
                // Every other row, including a broadcast entry that was not found, shows the
                // cross.
                return SharedDuplicates.ImageUtils.InterpolateImage(SharedDuplicates.ResourceUtils.FindImages<SharedResources.Properties.Resources>("cross_20"), size);
            }
        }

        #endregion

        #region ColumnNumber3 - Name

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    // Raised only when the value really changes, so assigning the same name does
                    // not refresh the row; the string must equal the property name for binding to
                    // react.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        #endregion

        #region ?

        /// <summary>
        /// Gets a value indicating whether this instance is broadcast entry.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is broadcast entry; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool IsBroadcastEntry { get { return this.Name == BROADCAST_ADRESS; } }

        #endregion

        #region ?

        /// <summary>
        /// Gets a value indicating whether this instance is localhost.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is localhost; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool IsLocalhost { get { return this.Name.ToUpperInvariant() == LOCALHOST; } }

        #endregion

        #region ?

        /// <summary>
        /// Gets or sets a value indicating whether this instance [is real server exists].
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance [is real server exists]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool RealServerExists
        {
            get
            {
                return _realserverexists;
            }
            set
            {
                if (_realserverexists != value)
                {
                    _realserverexists = value;
                    // StatusIcon and ToolTipForRow both depend on this value.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RealServerExists"));
                }
            }
        }

        #endregion

        #region ?

        /// <summary>
        /// Gets or sets a value indicating whether this instance is real server [registry].
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is real server [registry]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool RegistryEntry
        {
            get
            {
                return _registryEntry;
            }
            set
            {
                if (_registryEntry != value)
                {
                    _registryEntry = value;
                    // Decides between the tick and the broadcast icon, and between the
                    // hand-configured and automatic tooltips, for a found server.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RegistryEntry"));
                }
            }
        }

        #endregion

        #region Miscellaneous/Internal properties

        /// <summary>
        /// Gets the tool tip for row.
        /// </summary>
        /// <value>
        /// The tool tip for row.
        /// </value>
        [Browsable(false)]
        public string ToolTipForRow
        {
            get
            {
                // Order matters: localhost matches case-insensitively and wins over every other
                // state, and the broadcast address gets its own tooltip whether or not it was
                // found; only then does found or not found decide.
                if (IsLocalhost)
                    return Resources.CodeMeterEnv_ToolTip_Localhost;
                // IsBroadcastEntry compares Name exactly, so the address with surrounding spaces
                // falls through to the server tooltips.
                if (IsBroadcastEntry)
                    return Resources.CodeMeterEnv_ToolTip_Broadcast;
                if (RealServerExists)
                    return RegistryEntry ? Resources.CodeMeterEnv_ToolTip_ServerFound : Resources.CodeMeterEnv_ToolTip_ServerFoundAutomatic;
                return Resources.CodeMeterEnv_ToolTip_ServerNotFound;
            }
        }
        #endregion
    }
}

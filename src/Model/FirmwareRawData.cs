using System;
using System.Xml.Serialization;

using NORSAVEX.Utility;

namespace NORSAVEX.Model
{
    /// <summary>
    /// The firmware list: whether force install is allowed, the hub combination it is made for,
    /// and its firmware components.
    /// </summary>
    [XmlRoot("FirmwareList")]
    public class FirmwareListRawData
    {
        public bool ForceAllowed { get; set; }

        /// <summary>
        /// Hexadecimal (0x...) or decimal text, see AssemblyExtension.ParseNumber.
        /// </summary>
        public string CombinationID { get; set; }

        [XmlElement("Firmware")]
        public FirmwareRawData[] Firmwares { get; set; }
    }

    /// <summary>
    /// One firmware component of the firmware list. Delays are in seconds, timeouts in minutes.
    /// </summary>
    public class FirmwareRawData
    {
        public string DisplayName { get; set; }

        public string Path64 { get; set; }

        public string Path86 { get; set; }

        /// <summary>
        /// The version the package should carry. XmlSerializer cannot fill a Version, so the XML
        /// holds it as text.
        /// </summary>
        [XmlIgnore]
        public Version Version { get; set; }

        [XmlElement(nameof(Version))]
        public string VersionText
        {
            get { return Version?.ToString(); }
            set { Version = Version.TryParse(value, out var version) ? version : null; }
        }

        public bool ForceUpdate { get; set; }

        public int TurnOnDelay { get; set; }

        public int PostDelay { get; set; }

        public int InitialTimeout { get; set; }

        public int PackageVersionTimeout { get; set; }

        public int InstallVersionTimeout { get; set; }

        public int InstallTimeout { get; set; }

        /// <summary>
        /// Valid with a plug-in path for this process and a version.
        /// </summary>
        public bool CheckValid(out string reason)
        {
            if (string.IsNullOrEmpty(this.ToPlatform().ToPath()))
                reason = "No plug-in path for this platform.";
            else if (Version == null)
                reason = "No valid version.";
            else
                reason = null;
            return reason == null;
        }
    }

    /// <summary>
    /// The library that turns the firmware components on.
    /// </summary>
    public class TurnOnControlRawData
    {
        public string Path64 { get; set; }

        public string Path86 { get; set; }
    }

    /// <summary>
    /// The hub settings: its libraries, its USB ids as hexadecimal text, the turn-on library, the
    /// firmware list and the package version written to the hub.
    /// </summary>
    [XmlRoot("HubSetting")]
    public class HubRawData
    {
        public string HubPath64 { get; set; }

        public string HubPath86 { get; set; }

        public string USBPath64 { get; set; }

        public string USBPath86 { get; set; }

        public string VendorID { get; set; }

        public string ProductID { get; set; }

        public TurnOnControlRawData TurnOnControl { get; set; }

        public string FWConfigPath { get; set; }

        [XmlIgnore]
        public Version PackageVersion { get; set; }

        [XmlElement(nameof(PackageVersion))]
        public string PackageVersionText
        {
            get { return PackageVersion?.ToString(); }
            set { PackageVersion = Version.TryParse(value, out var version) ? version : null; }
        }

        public bool SkipMatchModelName { get; set; }
    }
}

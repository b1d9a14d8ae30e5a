namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IFirmwareUpdateInformation
    {
        bool Found { get; }

        /// <summary>Gets whether the user asked for the search.</summary>
        bool Force { get; }

        FirmwareUpdatePriority Priority { get; }

        string CurrentVersion { get; }

        /// <summary>Gets the version of the update, or empty.</summary>
        string Version { get; }

        /// <summary>Gets the oldest version of this program that the update works with.</summary>
        string MinimumSupportedOS { get; }

        /// <summary>Gets the release notes as RTF.</summary>
        byte[] DescriptionAsBytes { get; }
    }
}

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Where a file is kept.</summary>
    public enum StorageLocation
    {
        /// <summary>The file system of the computer that runs this program.</summary>
        HostMachine,

        LocalFileSystem = HostMachine,

        /// <summary>The storage of the device.</summary>
        ClientComputer
    }
}

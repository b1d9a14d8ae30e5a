// Stand-in for the file storage of a connected NI VirtualBench: configuration files in a folder of this computer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Stand-in for the file storage of an NI VirtualBench: a folder of this computer holds the device's files.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        /// <summary>Gets or sets the folder that holds the device's files.</summary>
        public string StorageFolder { get; set; }

        /// <summary>Gets how many files the device can hold.</summary>
        public uint StorageCapacity { get; set; } = 10;

        public string StoragePath(string name) => Path.Combine(StorageFolder, Path.GetFileName(name));

        public List<string> StoredFiles() =>
            Directory.Exists(StorageFolder)
                ? Directory.GetFiles(StorageFolder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();

        public void DeleteStoredFile(string name) => File.Delete(StoragePath(name));

        public void RenameStoredFile(string name, string newName)
        {
            string temporary = StoragePath(Guid.NewGuid().ToString("N"));
            File.Move(StoragePath(name), temporary);
            File.Move(temporary, StoragePath(newName));
        }
    }
}

/*
 * Tracks the most recent local directory and builds a Uri from a path and a storage location.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IFileImportExportHelper
    {
        string MostRecentLocalDirectory { get; }

        Uri UriFromPathAndLocation(string path, Model.StorageLocation storageLocation);
        void UpdateMostRecentLocalDirectory(string fullFilePath);
    }
}

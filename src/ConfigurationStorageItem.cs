/*
 * Represents one stored configuration as a list entry. The name is kept without the data-format
 * extension for display and editing, and an extension-bearing form is produced for storage calls.
 * The previous name is remembered so a rename can address both the old and new files, and
 * assigning Name raises PropertyChanged.
 */
using NationalInstruments.SoftFrontPanel.Model;
using System;
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ConfigurationStorageItem : NotifyPropertyChangedBase
    {
        #region Constructors

        /// <summary>
        /// OldName starts equal to the trimmed name, so no rename is pending.
        /// MaximumNumberOfConfigurations is stored as the given capacity plus one, so 5 becomes 6.
        /// </summary>
        public ConfigurationStorageItem(string nameWithExtension, uint maximumNumberOfConfigurations)
        {
            name = TrimExtension(nameWithExtension);
            MaximumNumberOfConfigurations = maximumNumberOfConfigurations + 1;
            OldName = name;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged(() => Name);
            }
        }

        public string OldName { get; set; }
        /// <summary>
        /// AppendExtension adds the extension only when it is absent, so a name that already ends
        /// with it is not doubled.
        /// </summary>
        public string NameWithExtension { get { return AppendExtension(name); } }
        public string OldNameWithExtension { get { return AppendExtension(OldName); } }
        public uint MaximumNumberOfConfigurations { get; set; }

        #endregion

        #region Methods

        private static bool NameHasExtension(string candidate)
        {
            if (candidate == null)
            {
                return false;
            }

            return candidate.EndsWith(Extension);
        }

        private static string TrimExtension(string clientName)
        {
            if (NameHasExtension(clientName))
            {
                // Removes exactly one trailing extension, so a name ending with the extension
                // twice keeps one copy.
                return clientName.Substring(0, clientName.Length - Extension.Length);
            }
            else
            {
                return clientName;
            }
        }

        private static string AppendExtension(string clientName)
        {
            if (NameHasExtension(clientName))
            {
                return clientName;
            }
            else
            {
                return clientName + Extension;
            }
        }

        #endregion

        #region Fields

        private string name;
        private static readonly string Extension = FileUtility.ExtensionForDataFormat[DataFormat.TextualOrganization];

        #endregion
    }
}

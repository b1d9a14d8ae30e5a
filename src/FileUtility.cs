using System;
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>File name extensions of the program's files and the names it proposes for them.</summary>
    internal static class FileUtility
    {
        /// <summary>
        /// Extensions include the leading dot. Indexing a format that is not listed throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly IDictionary<DataFormat, string> ExtensionForDataFormat = new Dictionary<DataFormat, string>
        {
            { DataFormat.Configuration, ".vbconfig" },
            { DataFormat.Picture, ".png" },
            { DataFormat.MeasurementData, ".csv" },
            { DataFormat.Reference, ".vbref" },
            { DataFormat.CDecimalText, ".txt" },
            { DataFormat.CSignedInt16, ".bin" },
        };

        /// <summary>Proposes <paramref name="name"/> followed by the date and time.</summary>
        public static string FileNameWithTimestamp(string name, DateTime timestamp)
        {
            // A fixed-width, invariant-culture stamp with 24-hour hours, so names sort in time
            // order and do not change with locale.
            return name + "_" + timestamp.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>Proposes <paramref name="name"/> unchanged.</summary>
        public static string SameName(string name)
        {
            return name;
        }
    }
}

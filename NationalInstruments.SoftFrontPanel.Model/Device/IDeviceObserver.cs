using System;
using System.IO;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDeviceObserver
    {
        void OnStart(IDevice device);

        void OnStop(IDevice device);

        void OnClose(IDevice device);

        void OnLoadConfiguration(IDevice device, bool includesApplicationConfiguration);

        void OnSaveConfiguration(IDevice device, bool includesApplicationConfiguration);

        void OnExportData(IDevice device);

        /// <summary>Asks for a PNG image of the window, written into <paramref name="emptyMemoryStream"/>.</summary>
        void OnGenerateScreenshot(IDevice device, MemoryStream emptyMemoryStream);

        /// <summary>Asks for the data of the visible instruments, written to <paramref name="uri"/>.</summary>
        void OnGenerateData(IDevice device, Uri uri);

        void OnExportScreenshot(IDevice device);

        void OnSummonConnectToDeviceDialog(IDevice device);

        /// <summary>The device is lost or failed.</summary>
        void OnError(IDevice device);
    }
}

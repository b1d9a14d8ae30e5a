// Stand-in for an NI VirtualBench device and its driver: a simulated device that keeps the settings it is sent
// and returns data computed from them. This part: the identity of a device and the search for devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        /// <summary>The products of the VirtualBench family.</summary>
        public static readonly IReadOnlyList<string> ProductTypes = new[] { "VB-8012", "VB-8034", "VB-8054" };

        private static readonly Dictionary<string, VirtualBenchDevice> Found = new Dictionary<string, VirtualBenchDevice>();

        public VirtualBenchDevice(string name, string serialNumber, string productType, bool isSimulated, bool isUsb = false)
        {
            Name = name;
            SerialNumber = serialNumber;
            ProductType = productType;
            IsSimulated = isSimulated;
            IsUsb = isUsb;
            FirmwareVersion = "1.0.0";
        }

        public string Name { get; set; }

        public string SerialNumber { get; }

        /// <summary>Gets the product, one of <see cref="ProductTypes"/>.</summary>
        public string ProductType { get; }

        public bool IsSimulated { get; }

        public bool IsUsb { get; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Finds the demo devices, one of each product, and the connected devices that
        /// <paramref name="connectedDevicesFile"/> lists, one a line: name, product type, serial number, for a
        /// device on USB "usb", and for a device that asks for a log-in its "user:password" (a '#' starts a comment).
        /// A device found again is the same object.
        /// </summary>
        public static IReadOnlyList<VirtualBenchDevice> Find(string connectedDevicesFile)
        {
            var devices = ProductTypes.Select(product =>
                Get("DEMO" + product.Substring(3), () => new VirtualBenchDevice(product.Replace("-", "") + "-Demo", "DEMO" + product.Substring(3), product, true))).ToList();
            var lines = File.Exists(connectedDevicesFile) ? File.ReadAllLines(connectedDevicesFile) : Array.Empty<string>();
            foreach (string[] fields in lines.Select(line => line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            {
                if (fields.Length >= 3 && ProductTypes.Contains(fields[1]))
                {
                    bool usb = fields.Length > 3 && fields[3].Equals("usb", StringComparison.OrdinalIgnoreCase);
                    string[] credentials = fields.Skip(3).FirstOrDefault(field => field.Contains(':'))?.Split(':', 2);
                    devices.Add(Get(fields[2], () =>
                    {
                        var device = new VirtualBenchDevice(fields[0], fields[2], fields[1], false, usb);
                        if (credentials != null)
                        {
                            device.SetCredentials(credentials[0], credentials[1]);
                        }
                        return device;
                    }));
                }
            }
            return devices;
        }

        private static VirtualBenchDevice Get(string serialNumber, Func<VirtualBenchDevice> create)
        {
            lock (Found)
            {
                if (!Found.TryGetValue(serialNumber, out var device))
                {
                    Found[serialNumber] = device = create();
                }
                return device;
            }
        }
    }
}

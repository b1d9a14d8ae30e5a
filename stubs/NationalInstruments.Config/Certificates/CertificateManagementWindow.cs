// Stand-in for NI System Configuration's certificate management window and certificate descriptions.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace NationalInstruments.Config.Certificates
{
    /// <summary>Kind of a certificate stored on a device.</summary>
    public enum CertificateType
    {
        /// <summary>A client certificate with its private key (usable for EAP-TLS).</summary>
        ClientCertificateWithPrivateKey
    }

    /// <summary>Subject of a certificate.</summary>
    public class CertificateSubject
    {
        /// <summary>Common name (CN).</summary>
        public string CommonName { get; set; }
    }

    /// <summary>A certificate stored on a device.</summary>
    public class CertificateInfo
    {
        /// <summary>Identifier on the device.</summary>
        public string ID { get; set; }

        /// <summary>Kind of certificate.</summary>
        public CertificateType Type { get; set; }

        /// <summary>Subject.</summary>
        public CertificateSubject Subject { get; set; }
    }

    /// <summary>A certificate with its localized description.</summary>
    public class LocalizedCertificate
    {
        /// <summary>The certificate.</summary>
        public CertificateInfo CertificateInfo { get; set; }
    }

    /// <summary>Window that lists and manages the certificates of a device.</summary>
    public class CertificateManagementWindow : Window
    {
        private readonly Collection<LocalizedCertificate> certificates = new Collection<LocalizedCertificate>();

        /// <summary>Creates the window for the device at <paramref name="deviceUri"/>.</summary>
        public CertificateManagementWindow(Uri deviceUri)
        {
            DeviceUri = deviceUri;
        }

        /// <summary>Address of the device.</summary>
        public Uri DeviceUri { get; private set; }

        /// <summary>Certificates of the device.</summary>
        public Collection<LocalizedCertificate> Certificates
        {
            get { return certificates; }
        }
    }
}

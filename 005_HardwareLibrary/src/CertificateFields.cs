/*
 * Registers the Local Server's TLS certificate for the current user. Register takes the host and
 * port from the hub's CommunicationFields, and FetchCertificate connects and performs a TLS
 * handshake only to capture the certificate and any policy errors. AskUser then shows the
 * certificate dialog on its own STA thread and waits for the answer. Only when the user accepts is
 * the certificate added to the store, and only if it is not already there. The outcome goes both
 * to the caller's message and to the hub's ResultsFields.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Messaging;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The Local Server processor's certificate. Registering connects to the server over TLS,
    /// shows its certificate (ICertificateAcceptance) and, when the user accepts it, adds it to
    /// the user's Trusted People store, where connections to the Local Server find it trusted.
    /// </summary>
    public class CertificateFields : ICertificateFields
    {
        /// <summary>
        /// 15000 ms, so Register waits 15 seconds for the TCP connection before failing with a
        /// TimeoutException.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 15000;
        private readonly IEasyIntegrator _easyIntegrator;

        public CertificateFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>
        /// message comes back as "Registered", as a connection or handshake error's text, or as
        /// "Certificate not trusted" or "Certificate not accepted".
        /// </summary>
        public bool Register(ref string message)
        {
            var host = _easyIntegrator.CommunicationFields.MachineNameIP;
            var port = _easyIntegrator.CommunicationFields.Port;
            X509Certificate2 certificate;
            SslPolicyErrors errors;
            try
            {
                // A failed connect, a timeout, a failed handshake or a missing certificate all
                // land in the catch and are recorded as the result's exception.
                certificate = FetchCertificate(host, port, out errors);
            }
            catch (Exception e)
            {
                message = e.Message;
                _easyIntegrator.ResultsFields.setException(message);
                _easyIntegrator.Log.log("Exception in CertificateFields.Register : " + e.Message, Verbosity.Exceptions);
                return false;
            }

            // Handshake errors alone do not make the certificate untrusted. For example,
            // RemoteCertificateChainErrors on a certificate whose thumbprint is already in the
            // store gives notTrusted false and the plain "presents this certificate" header.
            var notTrusted = errors != SslPolicyErrors.None && !IsTrusted(certificate);
            var header = notTrusted
                ? "The certificate of " + host + " cannot be trusted (" + errors + ")."
                : "The server " + host + " presents this certificate.";
            if (!AskUser(certificate, header, notTrusted, host, port))
            {
                message = notTrusted ? "Certificate not trusted" : "Certificate not accepted";
                _easyIntegrator.ResultsFields.setException(message);
                return false;
            }

            // Checked again so that accepting a certificate already in the store does not add it a
            // second time.
            if (!IsTrusted(certificate))
            {
                using (var store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificate);
                }
            }
            message = "Registered";
            _easyIntegrator.ResultsFields.ResultStatus = true;
            _easyIntegrator.ResultsFields.ResultMessage = message;
            return true;
        }

        /// <summary>True when the certificate is in the user's Trusted People store.</summary>
        public static bool IsTrusted(X509Certificate2 certificate)
        {
            using (var store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // validOnly false, so the thumbprint matches even when the stored certificate
                // would fail validation.
                return store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0;
            }
        }

        private static X509Certificate2 FetchCertificate(string host, int port, out SslPolicyErrors errors)
        {
            X509Certificate2 certificate = null;
            var policyErrors = SslPolicyErrors.None;
            using (var client = new TcpClient())
            {
                // Wait returns false when the timeout passes; an error during the connect is
                // thrown from Wait instead.
                if (!client.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS))
                    throw new TimeoutException("No answer from " + host + ":" + port);
                using (var ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, sslErrors) =>
                {
                    // The callback is where the handshake hands over the certificate and its
                    // errors. It returns true so the handshake finishes whatever the errors,
                    // leaving Register to judge them.
                    certificate = new X509Certificate2(cert);
                    policyErrors = sslErrors;
                    return true;
                }))
                {
                    ssl.AuthenticateAsClient(host);
                }
            }
            errors = policyErrors;
            // The certificate stays null when the validation callback never ran.
            if (certificate == null) throw new InvalidOperationException("The server at " + host + ":" + port + " sent no certificate");
            return certificate;
        }

        private static bool AskUser(X509Certificate2 certificate, string header, bool notTrusted, string host, int port)
        {
            var accepted = false;
            // The dialog gets its own STA thread and scope because WPF windows need STA. Join
            // blocks Register until the dialog closes, and a null dialog result counts as
            // declined.
            var thread = new Thread(() =>
            {
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                using (var window = IOC.Kernel.Container.GetInstance<ICertificateAcceptance>())
                {
                    window.SetComponents(false, certificate.Issuer, header, notTrusted, host, port, certificate.NotAfter);
                    accepted = window.ShowDialog() == true;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return accepted;
        }
    }
}

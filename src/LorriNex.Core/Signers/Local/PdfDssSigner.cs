/*
 * Signs PDFs through a remote signing service. The constructor loads a client certificate and its
 * key from PEM files, and IsReady reports whether that load worked and the API key and secret are
 * set. SignFile opens an HTTP client that presents that certificate and signs in with the key and
 * secret to get a bearer token. It then asks for a certificate chain for the common name and unit.
 * Finally it hands PdfSignatureWriter.Sign the parsed chain and a callback that sends each digest
 * to the service. A refused sign-in or certificate request returns false.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using Org.BouncyCastle.X509;

namespace LorriNex.Core.Signing.Signers.Local
{
    /// <summary>
    /// Signs through the remote signing service (DSS): the service issues a certificate for the
    /// common name and unit and signs the PDF signature's digest with its key.
    /// </summary>
    public class PdfDssSigner : IFileSigner
    {
        private readonly string _serviceAddress;
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly string _commonName;
        private readonly string _organisationUnit;
        private readonly bool _certifyDocuments;
        private readonly X509Certificate2 _clientCertificate;

        /// <param name="serviceAddress">Null for LorriNexConfig.SigningServiceAddress.</param>
        /// <param name="publicKeyFile">The account's client certificate (PEM).</param>
        /// <param name="privateKeyFile">Its private key (PEM), opened with privateKeyPassword.</param>
        public PdfDssSigner(string serviceAddress, string apiKey, string apiSecret, string publicKeyFile,
            string privateKeyFile, string privateKeyPassword, string commonName, string organisationUnit,
            bool certifyDocuments)
        {
            // A null address is resolved from the saved LorriNexConfig once, here, so later
            // changes to that config don't reach this signer.
            _serviceAddress = serviceAddress ?? ConfigManager.GetConfigData(new LorriNexConfig()).SigningServiceAddress;
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _commonName = commonName;
            _organisationUnit = organisationUnit;
            _certifyDocuments = certifyDocuments;
            try
            {
                // Without a password the key file is read as a plain PEM, with one as an encrypted
                // PEM.
                _clientCertificate = string.IsNullOrEmpty(privateKeyPassword)
                    ? X509Certificate2.CreateFromPemFile(publicKeyFile, privateKeyFile)
                    : X509Certificate2.CreateFromEncryptedPemFile(publicKeyFile, privateKeyPassword, privateKeyFile);
            }
            catch (Exception)
            {
                // Any load failure, such as a missing file or a wrong password, ends here, and
                // IsReady then reports false.
                _clientCertificate = null;
            }
        }

        /// <summary>
        /// True when the client certificate and its key loaded and the API key and secret are there.
        /// </summary>
        public bool IsReady => _clientCertificate != null && !string.IsNullOrEmpty(_apiKey) && !string.IsNullOrEmpty(_apiSecret);

        /// <summary>
        /// False when the service refuses or can't be reached, or inFile is no readable PDF.
        /// </summary>
        public async Task<bool> SignFile(string inFile, string outFile)
        {
            using var handler = new HttpClientHandler();
            // The handler presents this certificate when the server asks for a client certificate
            // during the TLS handshake.
            handler.ClientCertificates.Add(_clientCertificate);
            using var client = new HttpClient(handler) { BaseAddress = new Uri(_serviceAddress) };
            try
            {
                using var login = await client.PostAsJsonAsync("dss/login", new { apiKey = _apiKey, apiSecret = _apiSecret });
                if (!login.IsSuccessStatusCode) return false;
                // The login reply is read as a JSON object, and its "token" string becomes the
                // bearer header for every later call on this client.
                var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using var issued = await client.PostAsJsonAsync("dss/certificate", new { commonName = _commonName, organisationUnit = _organisationUnit });
                if (!issued.IsSuccessStatusCode) return false;
                // The chain is base64 DER certificates. Its first entry is the issued certificate,
                // and the sign call sends it back to choose the key that signs.
                var chain = await issued.Content.ReadFromJsonAsync<string[]>();
                var parser = new X509CertificateParser();

                return await PdfSignatureWriter.Sign(inFile, outFile,
                    chain.Select(certificate => parser.ReadCertificate(Convert.FromBase64String(certificate))).ToArray(),
                    async digest =>
                    {
                        // The digest goes out base64-encoded. A refused request gives null in
                        // place of signature bytes.
                        using var signed = await client.PostAsJsonAsync("dss/sign", new { certificate = chain[0], digest = Convert.ToBase64String(digest) });
                        return signed.IsSuccessStatusCode
                            ? Convert.FromBase64String((await signed.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("signature").GetString())
                            : null;
                    }, _certifyDocuments);
            }
            catch (HttpRequestException)
            {
                // Only HTTP transport failures are turned into false here.
                return false;
            }
        }
    }
}

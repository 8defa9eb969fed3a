/*
 * Signs PDFs with PdfDssSigner against the local web app that StartStandIn runs with a given API
 * key and secret, then checks the result with ReadSignature. MakeClientKeyFiles writes a
 * self-signed client certificate and its password-encrypted PKCS#8 key as PEM files for the signer
 * to load.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using LorriNex.Core.Signing.Signers.Local;
using Xunit;

namespace LorriNex.Tests
{
    public class PdfDssSignerTests
    {
        /// <summary>
        /// The account's client certificate and its password-protected key, as PEM files.
        /// </summary>
        private static (string PublicKeyFile, string PrivateKeyFile) MakeClientKeyFiles(string folder)
        {
            // The certificate is valid from one day back for a year, so it is already valid when
            // the test signs.
            using var key = RSA.Create(2048);
            using var certificate = new CertificateRequest("CN=Account Client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            var files = (Path.Combine(folder, "public.pem"), Path.Combine(folder, "private.pem"));
            File.WriteAllText(files.Item1, certificate.ExportCertificatePem());
            // The key is encrypted with AES-256-CBC, using SHA-256 and 1000 iterations, under the
            // same password the tests pass to the signer.
            File.WriteAllText(files.Item2, key.ExportEncryptedPkcs8PrivateKeyPem("key password",
                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000)));
            return files;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SignsOrCertifiesWithTheCertificateTheServiceIssues(bool certify)
        {
            await using var standIn = await TestSupport.StartStandIn("--DssApiKey", "api key", "--DssApiSecret", "api secret");
            var folder = TestSupport.NewFolder();
            var (publicKeyFile, privateKeyFile) = MakeClientKeyFiles(folder);
            var signer = new PdfDssSigner(default, "api key", "api secret", publicKeyFile, privateKeyFile, "key password", "Jane Signer", "Accounts", certify);
            // Ready once both PEM files have loaded with that password.
            Assert.True(signer.IsReady);

            Assert.True(await signer.SignFile(TestSupport.MakePdf(folder), Path.Combine(folder, "signed.pdf")));
            var (subject, certified) = TestSupport.ReadSignature(Path.Combine(folder, "signed.pdf"));
            // The service's certificate carries the signer name and unit given to the constructor,
            // as CN and OU.
            Assert.Contains("CN=Jane Signer", subject);
            Assert.Contains("OU=Accounts", subject);
            Assert.Equal(certify, certified);
        }

        [Fact]
        public async Task WrongSecretOrMissingKeyFileSignsNothing()
        {
            await using var standIn = await TestSupport.StartStandIn("--DssApiKey", "api key", "--DssApiSecret", "api secret");
            var folder = TestSupport.NewFolder();
            var (publicKeyFile, privateKeyFile) = MakeClientKeyFiles(folder);
            // The secret does not match the one the local app was started with.
            var signer = new PdfDssSigner(default, "api key", "wrong", publicKeyFile, privateKeyFile, "key password", "Jane Signer", "Accounts", false);
            Assert.False(await signer.SignFile(TestSupport.MakePdf(folder), Path.Combine(folder, "signed.pdf")));
            // A failed signing leaves no output file.
            Assert.False(File.Exists(Path.Combine(folder, "signed.pdf")));

            // A private key file that does not exist leaves the signer not ready.
            Assert.False(new PdfDssSigner(default, "api key", "api secret", publicKeyFile, Path.Combine(folder, "missing.pem"), "key password", "Jane Signer", "Accounts", false).IsReady);
        }
    }
}

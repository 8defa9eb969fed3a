using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Org.BouncyCastle.Security;

namespace LorriNex.Core.Signing.Signers.Local
{
    /// <summary>
    /// Signs with a certificate, found by its serial number, from the current user's store.
    /// </summary>
    public class PdfSigner : IFileSigner
    {
        private readonly string _certificateSerial;
        private readonly bool _certifyDocuments;

        public PdfSigner(string certificateSerial, bool certifyDocuments)
        {
            _certificateSerial = certificateSerial;
            _certifyDocuments = certifyDocuments;
        }

        /// <summary>
        /// False, with nothing written, when the store holds no such certificate with its private
        /// key or inFile is no readable PDF.
        /// </summary>
        public async Task<bool> SignFile(string inFile, string outFile)
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(X509FindType.FindBySerialNumber, _certificateSerial ?? "", false);
            if (found.Count == 0) return false;
            using var key = found[0].GetRSAPrivateKey();
            if (key == null) return false;

            return await PdfSignatureWriter.Sign(inFile, outFile, new[] { DotNetUtilities.FromX509Certificate(found[0]) },
                digest => Task.FromResult(key.SignHash(digest, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)),
                _certifyDocuments);
        }
    }
}

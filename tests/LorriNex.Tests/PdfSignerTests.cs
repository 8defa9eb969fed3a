/*
 * Signs PDFs with PdfSigner, which is given only a certificate serial and a certify flag. The test
 * adds a certificate to the current user's store and removes it in finally. The checks are that
 * the output verifies with that certificate's subject and is certified only when asked. A missing
 * input file, or a serial no test certificate has, writes no file.
 */
using System.IO;
using System.Threading.Tasks;
using LorriNex.Core.Signing.Signers;
using LorriNex.Core.Signing.Signers.Local;
using Xunit;

namespace LorriNex.Tests
{
    public class PdfSignerTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SignsOrCertifiesWithTheStoresCertificate(bool certify)
        {
            var folder = TestSupport.NewFolder();
            using var certificate = TestSupport.AddCertificateToStore("Store Signer");
            IFileSigner signer = new PdfSigner(certificate.SerialNumber, certify);
            try
            {
                Assert.True(await signer.SignFile(TestSupport.MakePdf(folder), Path.Combine(folder, "signed.pdf")));
                Assert.Equal(("CN=Store Signer", certify), TestSupport.ReadSignature(Path.Combine(folder, "signed.pdf")));
                // A missing input file returns false and creates no output.
                Assert.False(await signer.SignFile(Path.Combine(folder, "missing.pdf"), Path.Combine(folder, "none.pdf")));
                Assert.False(File.Exists(Path.Combine(folder, "none.pdf")));
            }
            finally
            {
                TestSupport.RemoveFromStore(certificate);
            }
        }

        [Fact]
        public async Task WritesNothingWithoutACertificateOfThatSerial()
        {
            var folder = TestSupport.NewFolder();
            // A fixed serial that belongs to none of the certificates these tests add.
            var signer = new PdfSigner("0123456789ABCDEF", false);
            Assert.False(await signer.SignFile(TestSupport.MakePdf(folder), Path.Combine(folder, "signed.pdf")));
            Assert.False(File.Exists(Path.Combine(folder, "signed.pdf")));
        }
    }
}

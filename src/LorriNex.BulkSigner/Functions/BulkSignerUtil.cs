/*
 * Reports whether bulk signing handles a signing type: only the two individual-PDF types return
 * true, and every other value returns false.
 */
namespace LorriNex.BulkSigner.Functions
{
    using LorriNex.Core.Enums;

    public class BulkSignerUtil
    {
        public static bool IsSigningTypeSupported(SigningType signingType)
        {
            switch (signingType)
            {
                case SigningType.IndividualPdf:
                case SigningType.IndividualPdfWithDss:
                    return true;
                default:
                    return false;
            }
        }
    }
}

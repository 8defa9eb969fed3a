using System.Text.Json.Serialization;

namespace LorriNex.Core.Enums
{
    /// <summary>
    /// How an account signs documents, as the account service reports it.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SigningType
    {
        None,
        Uncategorized,
        Api,
        IndividualPdf,
        IndividualPdfWithDss
    }
}

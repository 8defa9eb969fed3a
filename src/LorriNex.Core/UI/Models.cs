namespace LorriNex.Core.UI.Models
{
    public enum MessageBoxButtons
    {
        OK,
        YesNo
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Yes,
        No
    }
}

/*
 * Common ReactiveObject base that lets view models raise property-change notifications.
 */
namespace LorriNex.BulkSigner.ViewModels
{
    using ReactiveUI;

    public class ViewModelBase : ReactiveObject
    {
    }
}

/*
 * Turns any ViewModelBase into its view by replacing "ViewModel" with "View" in the type's full
 * name and creating that type by reflection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using System;
using LorriNex.BulkSigner.ViewModels;

namespace LorriNex.BulkSigner
{
    public class ViewLocator : IDataTemplate
    {
        public bool SupportsRecycling => false;

        public Control Build(object data)
        {
            // Every occurrence is replaced, e.g. App.ViewModels.MainWindowViewModel becomes
            // App.Views.MainWindowView.
            var name = data.GetType().FullName.Replace("ViewModel", "View");
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type);
            }

            return new TextBlock {Text = "Not Found: " + name};
        }

        public bool Match(object data)
        {
            return data is ViewModelBase;
        }
    }
}

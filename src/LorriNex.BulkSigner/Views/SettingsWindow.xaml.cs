using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LorriNex.BulkSigner.ViewModels;
using LorriNex.Core.UI;
using LorriNex.Core.UI.Models;
using LorriNex.Translations;
using System;

namespace LorriNex.BulkSigner.Views
{
    public class SettingsWindow : Window
    {
        private readonly SettingsViewModel _viewModel;

        private ListBox DirectoryListBox
        {
            get;
        }

        private ComboBox CertSelectionBox
        {
            get;
        }

        public SettingsWindow()
        {
            InitializeComponent();

            _viewModel = new SettingsViewModel();
            DataContext = _viewModel;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The window has no system decorations, so dragging the top bar or logo is the only
            // way to move it.
            this.FindControl<Border>("TopBar").PointerPressed += (o, e) => BeginMoveDrag(e);
            this.FindControl<Image>("LogoImage").PointerPressed += (o, e) => BeginMoveDrag(e);

            DirectoryListBox = this.FindControl<ListBox>("DirsList");

            // Selecting an item removes it at once, so a click is the remove action; there is no
            // separate remove button. The removal is posted, since Avalonia refuses a change of the
            // source inside its own selection change; it then fires SelectionChanged again with no
            // selection, which the type check skips.
            DirectoryListBox.SelectionChanged += (sender, args) =>
            {
                if (DirectoryListBox.SelectedItem is WatchedDirContainer item)
                {
                    Dispatcher.UIThread.Post(() => _viewModel.WatchedDirectories.Remove(item));
                }
            };
        }

        /// <summary>
        /// async void so the XAML Command binding can call it; exceptions here are not observed by
        /// a caller. Closing with invalid settings is refused until at least one directory is
        /// chosen.
        /// </summary>
        public async void Cancel()
        {
            if (_viewModel.SettingsValid)
            {
                Close();
            }
            else
            {
                await MessageBox.Show(
                        this,
                        LanguageUtils.Translated("Msg_BulkSettingsInvalid", "Your settings are invalid. Please ensure that you have selected at least one directory."),
                        LanguageUtils.Translated("Msg_GenericError", "Error"),
                        MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The window stays open when the view model reports the save failed.
        /// </summary>
        public async void SaveSettings()
        {
            if (await _viewModel.SaveSettings(this))
            {
                Close();
            }
        }

        public async void AddDir()
        {
            await _viewModel.AddDir(this);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}

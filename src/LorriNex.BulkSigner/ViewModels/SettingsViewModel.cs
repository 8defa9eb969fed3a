/*
 * Backs the settings window. It loads the configured input-to-output folder pairs and the certify
 * flag into bindable properties, and lets the user add pairs through two folder dialogs. On save
 * it writes everything back through ConfigManager. The constructor copies config.Locations into
 * WatchedDirectories, AddDir appends to that list, and SaveSettings replaces the config's
 * locations with the list's contents.
 */
namespace LorriNex.BulkSigner.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Avalonia.Controls;
    using ReactiveUI;
    using LorriNex.BulkSigner.Views;
    using LorriNex.Core.APIModels;
    using LorriNex.Core.Functions;
    using LorriNex.Core.Models.Configs;
    using LorriNex.Core.UI;
    using LorriNex.Core.UI.Models;
    using LorriNex.Translations;

    public class SettingsViewModel : ViewModelBase
    {
        #region Translatables

        public string CancelButton => LanguageUtils.Translated("CancelButton", "Cancel");
        public string SaveButton => LanguageUtils.Translated("saveBtn", "Save");
        public string WatchedLabel => LanguageUtils.Translated("Lbl_WatchedDirs", "Watched Directories");
        public string AddFolder => LanguageUtils.Translated("Btn_AddFolder", "Add Folder");
        public string Certify => LanguageUtils.Translated("Lbl_CertifyDocs", "Certify Documents");

        /// <summary>
        /// Shows the entry assembly's version after a "v"; with no entry assembly the result is
        /// just "v".
        /// </summary>
        public string CurrentVersion => $"v{Assembly.GetEntryAssembly()?.GetName().Version}";

        public string ClickToRemove => LanguageUtils.Translated("Msg_ClickToRemove", "Click to remove");

        #endregion

        #region Validation

        /// <summary>
        /// True once at least one folder pair is listed, which is the same condition SaveSettings
        /// enforces.
        /// </summary>
        public bool SettingsValid => WatchedDirectories.Count > 0;

        #endregion

        #region Standards

        private ObservableCollection<WatchedDirContainer> _watchedDirectories;
        private bool _certifyDocuments;

        /// <summary>
        /// The setter swaps in a whole new collection, and a collection assigned here does not get
        /// the CollectionChanged handler that the constructor attaches.
        /// </summary>
        public ObservableCollection<WatchedDirContainer> WatchedDirectories
        {
            get => _watchedDirectories;
            set
            {
                _watchedDirectories = value;
                this.RaisePropertyChanged(nameof(WatchedDirectories));
            }
        }

        public bool CertifyDocuments
        {
            get => _certifyDocuments;
            set
            {
                _certifyDocuments = value;
                this.RaisePropertyChanged(nameof(CertifyDocuments));
                // CertifyDocumentsInverted has no setter of its own, so its change is raised here
                // whenever the flag changes.
                this.RaisePropertyChanged(nameof(CertifyDocumentsInverted));
            }
        }

        public bool CertifyDocumentsInverted => !_certifyDocuments;
        public string CertifyTooltip => LanguageUtils.Translated("Msg_CertifyExplanationTooltip", "If checked, documents will be certified instead of signed.");

        /// <summary>
        /// Toggles through the property so both change notifications fire.
        /// </summary>
        public void InvertCertifyDocuments()
        {
            CertifyDocuments = !CertifyDocuments;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Returns false and leaves config untouched when the list is empty. Otherwise it replaces
        /// every location; an input folder listed twice keeps its last pair. Both paths are normalised
        /// so the main window's directory lookup matches.
        /// </summary>
        public async Task<bool> SaveSettings(Window window)
        {
            switch (WatchedDirectories.Count)
            {
                case 0:
                    await MessageBox.Show(window,
                        LanguageUtils.Translated("Msg_BulkNoDirsSelected",
                            "There are no directories selected to sign from. Please select at least one directory."),
                        LanguageUtils.Translated("Msg_GenericError", "Error"), MessageBoxButtons.OK);
                    return false;
                default:
                    // The existing locations are cleared first, so a pair removed from the list
                    // stops being watched once the main window rebuilds its watchers.
                    var config = Bootstrapper.Resolve<BulkSignerConfig>();
                    config.Locations.Clear();
                    foreach (var container in WatchedDirectories)
                        config.Locations[container.InputDir.NormaliseDirectoryInfo()] =
                            container.OutputDir.NormaliseDirectoryInfo();
                    config.CertifyDocuments = CertifyDocuments;
                    await ConfigManager.UpdateConfig(config);
                    return true;
            }
        }


        /// <summary>
        /// Asks for the watched folder, then for the output folder. Cancelling either dialog, or
        /// choosing a path that does not exist, adds nothing. Paths are stored as returned and
        /// normalised only on save, and the same input folder may be added more than once.
        /// </summary>
        public async Task AddDir(SettingsWindow window)
        {
            var inputDirDialog =
                new OpenFolderDialog
                {
                    Title = LanguageUtils.Translated("Msg_SelectWatchedDir",
                        "Please select the Directory to watch for files to sign")
                };
            // ShowAsync gives null on cancel and Directory.Exists(null) is false, so the check
            // below covers both cancel and a missing folder.
            var inputDir = await inputDirDialog.ShowAsync(window);
            if (!Directory.Exists(inputDir)) return;


            var outputDirDialog = new OpenFolderDialog
            {
                Title = LanguageUtils.Translated("Msg_SelectSignedDir",
                    "Please select the Directory to place signed files")
            };
            var outputDir = await outputDirDialog.ShowAsync(window);
            if (!Directory.Exists(outputDir)) return;

            WatchedDirectories.Add(new WatchedDirContainer(inputDir, outputDir));
        }


        #endregion

        public SettingsViewModel()
        {
            var config = Bootstrapper.Resolve<BulkSignerConfig>();
            _watchedDirectories = new ObservableCollection<WatchedDirContainer>();
            // The handler is attached before the list is filled, so each loaded pair raises
            // WatchedDirectories.
            _watchedDirectories.CollectionChanged += (sender, args) =>
            {
                this.RaisePropertyChanged(nameof(WatchedDirectories));
            };
            config.Locations.ToList().ForEach(dirs => { WatchedDirectories.Add(new WatchedDirContainer(dirs)); });
            // Set through the property so the inverted flag is raised too.
            CertifyDocuments = config.CertifyDocuments;
        }
    }

    /// <summary>
    /// Holds one input-folder-to-output-folder pair as shown in the settings list.
    /// </summary>
    public class WatchedDirContainer
    {
        public string InputDir { get; set; }
        public string OutputDir { get; set; }

        public WatchedDirContainer(string inputDir, string outputDir)
        {
            InputDir = inputDir;
            OutputDir = outputDir;
        }

        /// <summary>
        /// Builds a pair from a Locations entry, using the key as the input folder and the value as
        /// the output folder.
        /// </summary>
        public WatchedDirContainer(KeyValuePair<string, string> dirs)
        {
            InputDir = dirs.Key;
            OutputDir = dirs.Value;
        }
    }
}

/*
 * Watches each configured input folder for PDF files, queues their paths, and tries every 30
 * seconds to sign the queued files into the matching output folder. FileSystemWatcher events feed
 * _queue, and a timer started in SetupWatchers drains it through TriggerFileSign. Each source file
 * that signs successfully moves to _filesToDelete, which a second 30-second timer empties. Opening
 * settings tears down the watchers and the signing timer, waits for the settings window to close,
 * then rebuilds both from the config. The signing log shown to the user keeps only the latest
 * seven entries.
 */
namespace LorriNex.BulkSigner.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.ApplicationLifetimes;
    using Avalonia.Threading;
    using ReactiveUI;
    using LorriNex.BulkSigner.Views;
    using LorriNex.Core.APIModels;
    using LorriNex.Core.Enums;
    using LorriNex.Core.Functions;
    using LorriNex.Core.Models.Configs;
    using LorriNex.Core.Signing.Signers;
    using LorriNex.Core.Signing.Signers.Local;
    using LorriNex.Core.UI;
    using LorriNex.Core.UI.Models;
    using LorriNex.Translations;
    using Timer = System.Timers.Timer;

    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Full paths of detected PDFs that are waiting to be signed. Watcher events arrive on
        /// background threads and the signing timer reads the queue too, so every add, remove and
        /// snapshot locks on the collection itself. A path stays here until it signs successfully
        /// or its file is deleted from disk.
        /// </summary>
        private readonly ObservableCollection<string> _queue = new ObservableCollection<string>();
        /// <summary>
        /// Source files that have already been signed and are waiting for the deletion timer. An
        /// entry is dropped only once its file is gone or deleted, so a file that cannot be deleted
        /// is tried again on every tick.
        /// </summary>
        private readonly List<string> _filesToDelete = new List<string>();
        /// <summary>
        /// Holds one watcher per input directory, keyed by the directory path as it appears in
        /// config.Locations.
        /// </summary>
        private Dictionary<string, FileSystemWatcher> _watchers;

        private ObservableCollection<string> _signingLog;
        /// <summary>
        /// The signing timer. SetupWatchers replaces it each time it runs, and ClearWatchers stops
        /// it.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// The deletion timer. Unlike _timer, it keeps running while settings are open.
        /// </summary>
        private Timer _deletionTimer;
        /// <summary>
        /// Set while a signing pass runs, so a timer tick that arrives mid-pass returns at once
        /// instead of signing the same files twice.
        /// </summary>
        private bool _signingBusy;

        public ObservableCollection<string> SigningLog
        {
            get => _signingLog;
            set => this.RaiseAndSetIfChanged(ref _signingLog, value);
        }

        public bool SigningBusy
        {
            get => _signingBusy;
            set => this.RaiseAndSetIfChanged(ref _signingBusy, value);
        }

        /// <summary>
        /// Change notifications for this value come from the _queue CollectionChanged handler set
        /// up in the constructor.
        /// </summary>
        public int QueueLength => _queue.Count;
        public string QueueLengthTranslated => LanguageUtils.Translated("Lbl_QueueLength", "Files Queued: ");

        public MainWindowViewModel()
        {
            // This call must come first: it creates _watchers, which the count check below reads.
            SetupWatchers();

            SigningLog ??= new ObservableCollection<string>();
            SigningLog.CollectionChanged += (sender, args) =>
            {
                // Keeps the log at seven lines. Adding an eighth posts removal of the oldest line
                // to the UI thread, and that removal fires this handler again with the count back
                // at seven.
                if (SigningLog.Count > 7) Dispatcher.UIThread.Post(() => SigningLog.RemoveAt(0));
                this.RaisePropertyChanged(nameof(SigningLog));
            };
            _queue.CollectionChanged += (sender, args) => this.RaisePropertyChanged(nameof(QueueLength));
            // No folder is being watched, either because none is configured or because all are
            // missing, so settings open after a one-second delay on the UI thread. Only the
            // constructor makes this check; closing settings with still no usable folder does not
            // reopen them.
            if (_watchers.Count < 1)
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    Dispatcher.UIThread.Post(async () => { await OpenSettings(); });
                });
            _deletionTimer = new Timer
            {
                Interval = 30000,
                Enabled = true,
                AutoReset = true
            };
            _deletionTimer.Elapsed += (sender, args) =>
            {
                string[] files;
                // Works on a copy so the list can change, inside this loop and from a signing
                // pass, while deletions run.
                lock (_filesToDelete) files = _filesToDelete.ToArray();
                foreach (var file in files)
                    try
                    {
                        if (File.Exists(file)) File.Delete(file);
                        // This line is also reached when the file had already vanished. When
                        // File.Delete throws, the entry stays and is tried again 30 seconds later.
                        lock (_filesToDelete) _filesToDelete.Remove(file);
                    }
                    catch
                    {
                        //Access Denied, Supposedly can't fix or do anything about this
                    }
            };
            _deletionTimer.Start();
        }

        /// <summary>
        /// Asks for confirmation first, because signing stops for as long as settings are open.
        /// </summary>
        public async void LaunchSettings()
        {
            if (await MessageBox.Show(null, LanguageUtils.Translated("Msg_BulkSettingsServiceWarning",
                "Opening Settings will temporarily stop BulkSigner from signing. Signing will resume when Settings has been closed.\n\nOpen the Settings Window now?")
            , LanguageUtils.Translated("Msg_GenericWarning", "Warning"), MessageBoxButtons.YesNo) == MessageBoxResult.Yes)
                await OpenSettings();
        }

        private async Task OpenSettings()
        {
            // Only the classic desktop lifetime has a main window to hide; under any other
            // lifetime nothing happens.
            if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow.Hide();
                // Stops the signing timer and every watcher, so nothing new is queued or signed
                // while settings may change the folders. Files already in _queue stay there.
                ClearWatchers();
                var window = new SettingsWindow();
                // Completes when the window closes, which lets this method wait on a non-modal
                // window.
                var closed = new TaskCompletionSource<bool>();
                window.Closed += (sender, args) => closed.TrySetResult(true);
                window.Show();
                await closed.Task;
                desktop.MainWindow.Show();
                // Reads the config again, so folder changes made in settings take effect.
                SetupWatchers();
            }
        }

        /// <summary>
        /// Needs _watchers to be non-null, which SetupWatchers ensures before its first call here.
        /// </summary>
        private void ClearWatchers()
        {
            _timer?.Stop();
            _timer?.Dispose();
            foreach (var (_, watcher) in _watchers)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }

            _watchers.Clear();
        }

        private void SetupWatchers()
        {
            // Created here because the constructor calls this method before any other code touches
            // _watchers.
            _watchers ??= new Dictionary<string, FileSystemWatcher>();
            ClearWatchers();


            var config = Bootstrapper.Resolve<BulkSignerConfig>();
            foreach (var (inputDir, _) in config.Locations)
            {
                if (_watchers.ContainsKey(inputDir))
                {
                    //Watching a preexisting directory already, can't have duplicates, Stop the other and Override
                    _watchers[inputDir].EnableRaisingEvents = false;
                    _watchers[inputDir].Dispose();
                    _watchers.Remove(inputDir);
                }

                // A missing folder is logged and reported, but the message box is not awaited and
                // the loop goes on, so the remaining folders are still watched.
                if (!Directory.Exists(inputDir))
                {
                    Logger.LogMessage("Source Directory does not exist: " + inputDir, Assembly.GetExecutingAssembly());
                    MessageBox.Show(null, LanguageUtils.Translated("Msg_BSDirectoryNotFound",
                            "The Directory [A] was not found. Please check your settings.").Replace("[A]", inputDir),
                        LanguageUtils.Translated("Msg_SomethingWrong", "Something Went Wrong"),
                        MessageBoxButtons.OK);
                    continue;
                }

                // Only events raised after this point feed the queue, so PDFs already in the
                // folder when watching starts are never queued.
                var watcher = new FileSystemWatcher(inputDir, "*.pdf");
                watcher.Created += (sender, args) => { lock (_queue) _queue.Add(args.FullPath); };
                // A rename swaps the old path for the new one, so a file renamed after it was
                // queued is signed under its new name.
                watcher.Renamed += (sender, args) =>
                {
                    try
                    {
                        lock (_queue) _queue.Remove(args.OldFullPath);
                    }
                    catch
                    {
                        //No-op
                    }

                    lock (_queue) _queue.Add(args.FullPath);
                };
                watcher.Deleted += (sender, args) =>
                {
                    try
                    {
                        lock (_queue) _queue.Remove(args.FullPath);
                    }
                    catch
                    {
                        //No-op
                    }
                };
                watcher.EnableRaisingEvents = true;
                _watchers.Add(inputDir, watcher);
            }


            // A signing pass is attempted every 30 seconds, and the first one comes 30 seconds
            // after setup, not immediately.
            _timer = new Timer
            {
                Interval = 30000,
                Enabled = true,
                AutoReset = true
            };
            _timer.Elapsed += (sender, args) => { TriggerFileSign(); };
            _timer.Start();
        }

        /// <summary>
        /// Declared async void so the timer's Elapsed handler can call it. Every exception is
        /// swallowed, and the finally block always resets SigningBusy.
        /// </summary>
        private async void TriggerFileSign()
        {
            if (SigningBusy || _queue.Count < 1) return;
            try
            {
                SigningBusy = true;
                string[] files;
                // The snapshot is taken under the lock, so paths added during signing wait for the
                // next pass.
                lock (_queue) files = _queue.ToArray();

                var config = Bootstrapper.Resolve<BulkSignerConfig>();
                if (config.SigningType == SigningType.None) return; //BulkSigner cannot function with no signing method.

                foreach (var file in files)
                {
                    var fileDir = new FileInfo(file).DirectoryName ?? "";
                    //Assess Directory first
                    var dir = fileDir.NormaliseDirectoryInfo();
                    // Files whose folder is no longer configured are skipped but stay in the
                    // queue.
                    if (!config.Locations.ContainsKey(dir)) continue;
                    var outputDir = config.Locations[dir];
                    var filename = file.RemoveDirectoryInfo();
                    // For a file a.pdf from a folder mapped to output folder D, this gives D +
                    // "/a.pdf". GetAvailableFileName's result from that is the path handed to the
                    // signer.
                    var outFilename = outputDir + "/" + filename;
                    var actualFile = outFilename.GetAvailableFileName();
                    // A new signer is built for each file, and only the two individual-PDF types
                    // produce one.
                    IFileSigner signer = config.SigningType switch
                    {
                        SigningType.IndividualPdf => BuildPdfSigner(config),
                        SigningType.IndividualPdfWithDss => BuildPdfDssSigner(config),
                        SigningType.Uncategorized => default,
                        SigningType.Api => default,
                        SigningType.None => default,
                        _ => default
                    }; //Assess Signer type else stop.
                    // With no signer, because the type is unsupported or the DSS signer is not
                    // ready, the whole pass ends here and every remaining file stays queued for
                    // the next tick.
                    if (signer is null) return;
                    var success = false;
                    try
                    {
                        // A sign that throws or takes longer than 30 seconds counts as a failure.
                        success = await signer.SignFile(file, actualFile).TimeoutAfter(TimeSpan.FromSeconds(30));
                    }
                    catch (Exception)
                    {
                        //No-op, Not responding or failed; shown below as an error
                    }

                    // On success the source leaves the queue and goes to the deletion timer. On
                    // failure it stays queued and is retried every 30 seconds, logging another
                    // error each time, until it signs.
                    if (success)
                    {
                        Dispatcher.UIThread.Post(() =>
                            SigningLog.Add(LanguageUtils.Translated("Msg_SignedFile", "Signed File: [A]")
                                .Replace("[A]", filename)));
                        lock (_queue) _queue.Remove(file);
                        lock (_filesToDelete) _filesToDelete.Add(file);
                    }
                    else
                    {
                        Dispatcher.UIThread.Post(() => SigningLog.Add(
                            LanguageUtils.Translated("Msg_ErrorSigningFile", "Error Signing File: [A]")
                                .Replace("[A]", filename)));
                    }
                }
            }
            catch
            {
                //No-op
            }
            finally
            {
                SigningBusy = false;
            }
        }

        /// <summary>
        /// If no setting has the key CertificateSerial, Find returns null and the signer is built
        /// with a null serial.
        /// </summary>
        private static PdfSigner BuildPdfSigner(BulkSignerConfig config)
        {
            var certificateSerial =
                config.SettingsList.Find(setting => setting.KeyField == "CertificateSerial")?.ValueField;
            return new PdfSigner(certificateSerial, config.CertifyDocuments);
        }

        /// <summary>
        /// Reads seven settings by key, each null when absent. Returns null unless the signer
        /// reports IsReady, and a null here makes TriggerFileSign end its pass.
        /// </summary>
        private static PdfDssSigner BuildPdfDssSigner(BulkSignerConfig config)
        {
            var privateKeyFile =
                config.SettingsList.Find(setting => setting.KeyField == "PrivateFile")?.ValueField;
            var publicKeyFile = config.SettingsList.Find(setting => setting.KeyField == "PublicFile")?.ValueField;
            var privateKeyPassword =
                config.SettingsList.Find(setting => setting.KeyField == "PrivateKeyPassword")?.ValueField;
            var userApiKey = config.SettingsList.Find(setting => setting.KeyField == "UserAPIKey")?.ValueField;
            var userApiSecret =
                config.SettingsList.Find(setting => setting.KeyField == "UserAPISecret")?.ValueField;
            var orgUnit = config.SettingsList.Find(setting => setting.KeyField == "OrganisationUnit")
                ?.ValueField;
            var commonName = config.SettingsList.Find(setting => setting.KeyField == "CommonName")?.ValueField;
            var signer = new PdfDssSigner(default, userApiKey, userApiSecret, publicKeyFile, privateKeyFile,
                privateKeyPassword, commonName, orgUnit, config.CertifyDocuments);
            return signer.IsReady ? signer : null;
        }
    }
}

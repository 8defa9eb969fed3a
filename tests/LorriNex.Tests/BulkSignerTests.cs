/*
 * Drives the bulk signer through its headless Avalonia windows and real config files. Each test
 * saves a BulkSignerConfig through ConfigManager and opens MainWindow with its view model. It then
 * drops or removes PDFs in watched folders and polls with WaitFor until the queue length, the
 * signing log or the open dialogs reach the expected state. Signing passes normally come from a
 * timer, so SignQueueNow calls the private TriggerFileSign by reflection to force one pass and
 * wait for it. Config files and the headless desktop's MainWindow carry over between tests, and
 * the assembly turns off test parallelism.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using LorriNex.BulkSigner;
using LorriNex.BulkSigner.ViewModels;
using LorriNex.BulkSigner.Views;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Core.UI;
using Xunit;

namespace LorriNex.Tests
{
    public class BulkSignerTests
    {
        /// <summary>
        /// Creates a new input and output folder pair, adds it to the watched Locations with the
        /// given signing type and a CertificateSerial setting, and saves it. It then re-registers
        /// the configs so later resolves read the saved file. The pair is returned so tests can
        /// drop PDFs into Input and read results from Output.
        /// </summary>
        private static async Task<(string Input, string Output)> SaveConfig(SigningType signingType, string certificateSerial = null)
        {
            var folders = (TestSupport.NewFolder(), TestSupport.NewFolder());
            var config = new BulkSignerConfig { SigningType = signingType };
            config.Locations.Add(folders.Item1, folders.Item2);
            // The setting is added even when certificateSerial is null, which is how the
            // SigningType.None tests call it.
            config.SettingsList.Add(new SettingsListItem { KeyField = "CertificateSerial", ValueField = certificateSerial });
            await ConfigManager.UpdateConfig(config);
            TestSupport.RegisterConfigs();
            return folders;
        }

        /// <summary>
        /// Sets the new window as the headless desktop's MainWindow before showing it, so each test
        /// replaces the previous test's main window.
        /// </summary>
        private static (MainWindow Window, MainWindowViewModel ViewModel) ShowMainWindow()
        {
            var viewModel = new MainWindowViewModel();
            var window = new MainWindow { DataContext = viewModel };
            TestSupport.Desktop.MainWindow = window;
            window.Show();
            return (window, viewModel);
        }

        /// <summary>
        /// One signing pass, as the 30-second timer starts it.
        /// </summary>
        private static async Task SignQueueNow(MainWindowViewModel viewModel)
        {
            // GetMethod returns null if no private instance method has this name, and the Invoke
            // call then throws NullReferenceException, so the string must match the view model's
            // method.
            typeof(MainWindowViewModel).GetMethod("TriggerFileSign", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, null);
            // The pass finishes asynchronously, so wait for SigningBusy to clear, within WaitFor's
            // default 10 seconds. The result is ignored, so a pass still running after that does
            // not fail the test here.
            await TestSupport.WaitFor(() => !viewModel.SigningBusy);
            // Gives updates that follow the busy flag 200 ms to land before the caller asserts on
            // the log or queue.
            await Task.Delay(200);
        }

        [AvaloniaFact]
        public async Task StartRegistersAppliesTheLanguageAndTheLicenceRefusesAfterSignIn()
        {
            // Starts the local web app and saves its loopback address into LorriNexConfig; await
            // using shuts it down when the test ends.
            await using var standIn = await TestSupport.StartStandIn();
            // Reads the config StartStandIn just saved, so changing the language keeps the service
            // addresses.
            var config = ConfigManager.GetConfigData(new LorriNexConfig());
            config.SettingsInformation.Language = "fr-FR";
            await ConfigManager.UpdateConfig(config);
            // Both cultures are saved because the start changes them; the finally block restores
            // them so later tests don't run in French.
            var culture = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            var desktop = new ClassicDesktopStyleApplicationLifetime();
            try
            {
                // Runs the start on a new App, because TestApp's own
                // OnFrameworkInitializationCompleted does nothing.
                new App { ApplicationLifetime = desktop }.OnFrameworkInitializationCompleted();
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = culture;
            }

            Assert.Contains(ConfigManager.GetConfigData(new AppList()).Apps, app => app.Name == "Bulk;Signer");
            // With nobody signed in, the start makes a LoginWindow the main window.
            var login = Assert.IsType<LoginWindow>(desktop.MainWindow);
            login.Show();
            TestSupport.SignIn(login, "user@example.test", "secret");
            // Signing in shows an Incompatible Account dialog and leaves the login window as the
            // main window.
            Assert.True(await TestSupport.WaitFor(() => TestSupport.OpenWindow("Incompatible Account") != null));
            Assert.IsType<LoginWindow>(desktop.MainWindow);
            // Closes both windows, because OpenWindow searches every window opened in the run that
            // is still visible.
            TestSupport.Click(TestSupport.OpenWindow("Incompatible Account"), "OK");
            login.Close();
        }

        [AvaloniaFact]
        public async Task MainWindowCountsTheQueueKeepsSevenLogLinesAndMinimisesAndCloses()
        {
            // SigningType.None, so the queued file is never signed and the count stays put.
            var (input, _) = await SaveConfig(SigningType.None);
            var (window, viewModel) = ShowMainWindow();
            // A deferred query: each WaitFor poll walks the window's current logical tree again.
            var texts = window.GetLogicalDescendants().OfType<TextBlock>();

            TestSupport.MakePdf(input);
            Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 1));
            Assert.True(await TestSupport.WaitFor(() => texts.Any(text => text.Text == "1")));
            // Nine entries are added directly, so the log's trimming can be checked without
            // signing anything.
            for (var line = 1; line <= 9; line++) viewModel.SigningLog.Add($"Signed File: {line}.pdf");
            await Task.Delay(200);
            // Six or seven entries may remain. Either way, entries 1 and 2 are gone and entry 9 is
            // last.
            Assert.InRange(viewModel.SigningLog.Count, 6, 7);
            Assert.Equal("Signed File: 9.pdf", viewModel.SigningLog.Last());
            Assert.DoesNotContain("Signed File: 2.pdf", viewModel.SigningLog);

            // The Loader image's visibility follows SigningBusy, as the next assertions check.
            var loader = window.GetLogicalDescendants().OfType<Image>().Single(image => image.Name == "Loader");
            Assert.False(loader.IsVisible);
            viewModel.SigningBusy = true;
            Assert.True(loader.IsVisible);
            viewModel.SigningBusy = false;

            // ReactiveUI commands run only when the observable from Execute is subscribed.
            window.MinimizeWindow.Execute().Subscribe();
            Assert.Equal(WindowState.Minimized, window.WindowState);
            window.CloseWindow.Execute().Subscribe();
            // Closing leaves the window not visible.
            Assert.False(window.IsVisible);
        }

        [AvaloniaFact]
        public async Task QueuedPdfIsSignedLoggedAndItsOriginalDeleted()
        {
            // The certificate goes into the current user's store so PdfSigner can find it by
            // serial; finally removes it even when an assertion fails.
            using var certificate = TestSupport.AddCertificateToStore("Bulk Signer");
            try
            {
                var (input, output) = await SaveConfig(SigningType.IndividualPdf, certificate.SerialNumber);
                // missing is a folder that does not exist under input; stuck exists, but its
                // output folder "gone" is never created.
                var (missing, stuck) = (Path.Combine(input, "missing"), TestSupport.NewFolder());
                var config = ConfigManager.GetConfigData(new BulkSignerConfig());
                config.Locations.Add(missing, output);
                config.Locations.Add(stuck, Path.Combine(stuck, "gone"));
                await ConfigManager.UpdateConfig(config);
                var (_, viewModel) = ShowMainWindow();
                // A source folder that does not exist shows a Something Went Wrong dialog and
                // writes a line to log.txt in the config folder.
                Assert.NotNull(TestSupport.OpenWindow("Something Went Wrong"));
                Assert.Contains("Source Directory does not exist: " + missing, File.ReadAllText(Path.Combine(ConfigManager.ConfigFolder, "log.txt")));

                // Queued first, its missing output folder fails it without stopping the pass.
                TestSupport.MakePdf(stuck, "stuck.pdf");
                Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 1));
                // Deleting a queued file before a pass takes it out of the queue again.
                var removed = TestSupport.MakePdf(input, "removed.pdf");
                Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 2));
                File.Delete(removed);
                Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 1));
                // A PDF made in another folder and moved in is queued just like one created in
                // place.
                File.Move(TestSupport.MakePdf(TestSupport.NewFolder()), Path.Combine(input, "document.pdf"));
                Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 2));

                // Up to 40 seconds allows for one 30-second timer pass.
                Assert.True(await TestSupport.WaitFor(() => viewModel.SigningLog.Contains("Signed File: document.pdf"), 40));
                // The signed copy keeps the input's file name in the output folder, and its
                // signature verifies with the store certificate's subject.
                Assert.Equal("CN=Bulk Signer", TestSupport.ReadSignature(Path.Combine(output, "document.pdf")).Subject);
                // stuck.pdf fails and is logged, but it stays queued, which is the 1 counted
                // below, while document.pdf is still signed.
                Assert.Contains("Error Signing File: stuck.pdf", viewModel.SigningLog);
                Assert.Equal(1, viewModel.QueueLength);
                // Once signed, the original is deleted from the input folder.
                Assert.True(await TestSupport.WaitFor(() => !File.Exists(Path.Combine(input, "document.pdf")), 40));
            }
            finally
            {
                TestSupport.RemoveFromStore(certificate);
            }
        }

        [AvaloniaFact]
        public async Task FilesStayQueuedWhenTheirFolderIsNotListedTheSignerFailsOrNothingSigns()
        {
            var (input, output) = await SaveConfig(SigningType.None);
            var (_, viewModel) = ShowMainWindow();
            TestSupport.MakePdf(input);
            Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 1));

            // With SigningType.None a pass neither signs nor logs anything.
            await SignQueueNow(viewModel);
            Assert.Empty(viewModel.SigningLog);

            var config = ConfigManager.GetConfigData(new BulkSignerConfig());
            config.SigningType = SigningType.IndividualPdf;
            // Replaces the whole dictionary, so the file's own folder is no longer a source.
            config.Locations = new() { [TestSupport.NewFolder()] = output };
            await ConfigManager.UpdateConfig(config);
            await SignQueueNow(viewModel);
            // A queued file whose folder is not listed is skipped without a log entry.
            Assert.Empty(viewModel.SigningLog);

            // The folder is listed again, but CertificateSerial is still the null that SaveConfig
            // stored.
            config.Locations = new() { [input] = output };
            await ConfigManager.UpdateConfig(config);
            await SignQueueNow(viewModel);
            // The pass logs exactly one error, keeps the file queued and writes nothing to output.
            Assert.Equal(new[] { "Error Signing File: document.pdf" }, viewModel.SigningLog);
            Assert.Equal(1, viewModel.QueueLength);
            Assert.Empty(Directory.GetFiles(output));
        }

        [AvaloniaFact]
        public async Task SettingsOpensByItselfWithNoFolderAndSavesTheEditedPairs()
        {
            // A config saved with no watched folders makes the main window open Settings by itself
            // and hide.
            await ConfigManager.UpdateConfig(new BulkSignerConfig());
            TestSupport.RegisterConfigs();
            var (window, viewModel) = ShowMainWindow();
            Assert.True(await TestSupport.WaitFor(() => TestSupport.OpenWindow("Settings") != null));
            var settings = (SettingsWindow)TestSupport.OpenWindow("Settings");
            Assert.False(window.IsVisible);

            // Saving with no directory pairs shows an Error dialog and keeps Settings open.
            TestSupport.Click(settings, "Save");
            Assert.True(await TestSupport.WaitFor(() => TestSupport.OpenWindow("Error") != null));
            TestSupport.Click(TestSupport.OpenWindow("Error"), "OK");
            // Cancel with no pairs also shows an Error dialog rather than closing.
            TestSupport.Click(settings, "Cancel");
            Assert.True(await TestSupport.WaitFor(() => TestSupport.OpenWindow("Error") != null));
            TestSupport.Click(TestSupport.OpenWindow("Error"), "OK");

            var list = settings.GetLogicalDescendants().OfType<ListBox>().Single();
            var pairs = (SettingsViewModel)settings.DataContext;
            var (input, output) = (TestSupport.NewFolder(), TestSupport.NewFolder());
            pairs.WatchedDirectories.Add(new WatchedDirContainer(TestSupport.NewFolder(), output));
            // The second pair has trailing slashes, as a folder dialog can return; the list shows
            // the input exactly as entered.
            pairs.WatchedDirectories.Add(new WatchedDirContainer(input + "/", output + "/"));
            await Task.Delay(100);
            Assert.Contains(list.GetLogicalDescendants().OfType<TextBlock>(), text => text.Text == input + "/");
            // Selecting the first entry removes it, so the count drops from 2 to 1.
            list.SelectedIndex = 0;
            Assert.True(await TestSupport.WaitFor(() => pairs.WatchedDirectories.Count == 1));
            pairs.WatchedDirectories.Add(new WatchedDirContainer(input, output));
            // CertifyDocuments starts false in the saved default config, so one flip makes it
            // true.
            pairs.InvertCertifyDocuments();
            TestSupport.Click(settings, "Save");

            Assert.True(await TestSupport.WaitFor(() => window.IsVisible));
            var config = ConfigManager.GetConfigData(new BulkSignerConfig());
            // Only passes if exactly one saved key equals input with no trailing slash and its
            // value is output with no slash.
            Assert.Equal(output, Assert.Single(config.Locations, pair => pair.Key == input).Value);
            Assert.True(config.CertifyDocuments);
            // The saved folder is watched as soon as Settings closes.
            TestSupport.MakePdf(input);
            Assert.True(await TestSupport.WaitFor(() => viewModel.QueueLength == 1));
        }

        [AvaloniaFact]
        public async Task CogOpensSettingsOnlyAfterYes()
        {
            await SaveConfig(SigningType.None);
            var (window, viewModel) = ShowMainWindow();
            // The cog first asks with a Yes/No Warning dialog.
            viewModel.LaunchSettings();
            TestSupport.Click(TestSupport.OpenWindow("Warning"), "No");
            // Waits long enough for a Settings window to have opened if No still opened one.
            await Task.Delay(200);
            Assert.Null(TestSupport.OpenWindow("Settings"));

            viewModel.LaunchSettings();
            TestSupport.Click(TestSupport.OpenWindow("Warning"), "Yes");
            Assert.True(await TestSupport.WaitFor(() => TestSupport.OpenWindow("Settings") != null));
            // Settings is loaded with the one pair SaveConfig saved.
            Assert.Single(((SettingsViewModel)TestSupport.OpenWindow("Settings").DataContext).WatchedDirectories);
            ((SettingsWindow)TestSupport.OpenWindow("Settings")).Cancel();
            // Cancelling Settings shows the main window again.
            Assert.True(await TestSupport.WaitFor(() => window.IsVisible));
        }
    }
}

/*
 * Tests the Core helpers without windows. It covers ConfigManager save and load through
 * Bootstrapper, and Logger and AppListUtils writing into the config folder. It also covers the
 * path and file-name string extensions, TimeoutAfter, and LanguageUtils reading JSON files from a
 * Translations folder beside the test binaries. log.txt and the app list persist through the run,
 * so these tests assert only on entries they write themselves, and the config test deletes its
 * file first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Translations;
using Splat;
using Xunit;

namespace LorriNex.Tests
{
    public class CoreTests
    {
        [Fact]
        public async Task ConfigIsDefaultUntilSavedThenComesBackEqualThroughBootstrapper()
        {
            var saveFile = Path.Combine(ConfigManager.ConfigFolder, "BulkSignerConfig.json");
            // The saved file is deleted first so GetConfigData has nothing to read.
            if (File.Exists(saveFile)) File.Delete(saveFile);
            var defaultConfig = new BulkSignerConfig();
            // With no saved file, GetConfigData returns the very object passed as the default.
            Assert.Same(defaultConfig, ConfigManager.GetConfigData(defaultConfig));

            // The factory calls GetConfigData on every Resolve, so each resolve reads the file
            // again.
            Bootstrapper.Init(resolver => resolver.Register(() => ConfigManager.GetConfigData(new BulkSignerConfig())));
            var config = Bootstrapper.Resolve<BulkSignerConfig>();
            config.Locations.Add("/in", "/out");
            config.SigningType = SigningType.IndividualPdfWithDss;
            config.SettingsList.Add(new SettingsListItem { KeyField = "CommonName", ValueField = "Signer" });
            config.CertifyDocuments = true;
            await ConfigManager.UpdateConfig(config);

            var saved = Bootstrapper.Resolve<BulkSignerConfig>();
            // A different object, read back from the saved file, whose values must match what was
            // set.
            Assert.NotSame(config, saved);
            Assert.Equal("/out", saved.Locations["/in"]);
            Assert.Equal(SigningType.IndividualPdfWithDss, saved.SigningType);
            Assert.Equal("Signer", saved.SettingsList.Find(item => item.KeyField == "CommonName")?.ValueField);
            Assert.True(saved.CertifyDocuments);
        }

        [Fact]
        public async Task LoggerAppendsDatedLinesAndAppListKeepsOneEntryPerName()
        {
            var assembly = typeof(CoreTests).Assembly;
            await Logger.LogMessage("Source Directory does not exist: /nowhere", assembly);
            await Logger.LogMessage(new InvalidOperationException("broken"), assembly, "-NOCODE-");
            var lines = File.ReadAllLines(Path.Combine(ConfigManager.ConfigFolder, "log.txt"));
            Assert.Contains(lines, line => line.EndsWith("Source Directory does not exist: /nowhere") && line.Contains("LorriNex.Tests"));
            // The exception line holds the assembly version, the code passed in and the
            // exception's type and message, and its first 19 characters must parse as a date and
            // time.
            Assert.Contains(lines, line => line.Contains($"{assembly.GetName().Version} -NOCODE- InvalidOperationException: broken")
                && DateTime.TryParse(line.Substring(0, 19), out _));

            AppListUtils.RegisterInstall(assembly, "Bulk;Signer", false);
            // Registering the same name twice leaves one entry, which takes the second call's
            // active flag and the assembly's location.
            AppListUtils.RegisterInstall(assembly, "Bulk;Signer", true);
            var entry = Assert.Single(ConfigManager.GetConfigData(new AppList()).Apps, app => app.Name == "Bulk;Signer");
            Assert.Equal(assembly.Location, entry.Path);
            Assert.True(entry.IsActive);
        }

        [Fact]
        public void DirectoryNamesFromFilesAndDialogsMatch()
        {
            var folder = TestSupport.NewFolder();
            var fromFile = new FileInfo(Path.Combine(folder, "a.pdf")).DirectoryName.NormaliseDirectoryInfo();
            // A FileInfo directory and dialog-style paths ending in "/" or "/./" normalise to the
            // same string, and the root "/" stays as it is.
            Assert.Equal(fromFile, (folder + "/").NormaliseDirectoryInfo());
            Assert.Equal(fromFile, (folder + "/./").NormaliseDirectoryInfo());
            Assert.Equal("/", "/".NormaliseDirectoryInfo());
            Assert.Equal("a.pdf", Path.Combine(folder, "a.pdf").RemoveDirectoryInfo());
        }

        [Fact]
        public void AvailableFileNameNumbersATakenName()
        {
            var folder = TestSupport.NewFolder();
            var file = Path.Combine(folder, "a.pdf");
            // A free name comes back unchanged.
            Assert.Equal(file, file.GetAvailableFileName());
            File.WriteAllText(file, "");
            File.WriteAllText(Path.Combine(folder, "a (1).pdf"), "");
            // With a.pdf and a (1).pdf both taken, the next free number is 2.
            Assert.Equal(Path.Combine(folder, "a (2).pdf"), file.GetAvailableFileName());
        }

        [Fact]
        public async Task TimeoutAfterGivesTheResultOrThrows()
        {
            Assert.True(await Task.FromResult(true).TimeoutAfter(TimeSpan.FromSeconds(1)));
            // This task never completes, so only the 50 ms timeout can end the wait.
            var never = new TaskCompletionSource<bool>().Task;
            await Assert.ThrowsAsync<TimeoutException>(() => never.TimeoutAfter(TimeSpan.FromMilliseconds(50)));
        }

        [Fact]
        public void TranslatedReadsTheUiLanguagesFileElseTheFallback()
        {
            // The folder is created beside the test binaries, with a de.json that holds one key.
            var folder = Path.Combine(AppContext.BaseDirectory, "Translations");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "de.json"), "{\"saveBtn\": \"Speichern\"}");
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // The de-DE UI culture reads de.json.
                Assert.Equal("Speichern", LanguageUtils.Translated("saveBtn", "Save"));
                // A key missing from the file gives back the fallback text.
                Assert.Equal("Cancel", LanguageUtils.Translated("CancelButton", "Cancel"));
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                // Under fr-FR, de.json is not used, so the fallback comes back.
                Assert.Equal("Save", LanguageUtils.Translated("saveBtn", "Save"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}

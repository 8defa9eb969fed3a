/*
 * Starts the desktop app by registering two configuration objects with the resolver and applying
 * the configured language as the thread culture. It then validates the license synchronously and
 * picks the first window from the result string. "LoginRequired" shows a login window whose
 * callback validates again and, on success, opens the main window and closes the login window.
 * "AllowUsage" goes straight to the main window when the signing settings are supported. Any other
 * result, or any exception, shows a translated error message instead.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Nito.AsyncEx.Synchronous;
using LorriNex.BulkSigner.Functions;
using LorriNex.BulkSigner.ViewModels;
using LorriNex.BulkSigner.Views;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Core.Signing.Functions;
using LorriNex.Core.UI;
using LorriNex.Core.UI.Models;
using LorriNex.Translations;
using Avalonia.Threading;
using Splat;

namespace LorriNex.BulkSigner
{
    /// <summary>
    /// Avalonia application class whose XAML is loaded in Initialize before the framework calls
    /// OnFrameworkInitializationCompleted.
    /// </summary>
    public class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Windows are only set up for a classic desktop lifetime; under any other lifetime the
            // method just calls the base implementation.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Both configuration types must be registered here, before the culture step and
                // the signing-settings checks below resolve them.
                Bootstrapper.Init(resolver =>
                {
                    resolver.Register(() => ConfigManager.GetConfigData<BulkSignerConfig>(new BulkSignerConfig()));
                    resolver.Register(() => ConfigManager.GetConfigData<LorriNexConfig>(new LorriNexConfig()));
                });
                // With this mode the process ends when the last open window closes, which is why
                // the login window is closed only after the main window is shown.
                desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;

                try
                {
                    // Registration and culture setup share one try whose catch ignores every
                    // exception, so startup continues. If registration throws, the culture lines
                    // never run and the thread keeps its default culture.
                    AppListUtils.RegisterInstall(System.Reflection.Assembly.GetEntryAssembly(), "Bulk;Signer", true);
                    var lorriNexConfig = Bootstrapper.Resolve<LorriNexConfig>();

                    // Culture and UI culture are both set from the same language string, so
                    // formatting and resource lookups on this thread follow the configured
                    // language.
                    Thread.CurrentThread.CurrentCulture= new System.Globalization.CultureInfo(lorriNexConfig.SettingsInformation.Language);
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lorriNexConfig.SettingsInformation.Language);
                    
                }
                catch (Exception)
                {
                }

                try
                {
                    // Blocks the UI thread until validation finishes. Running the call through
                    // Task.Run keeps its continuations off the blocked UI context.
                    // WaitAndUnwrapException rethrows the original exception rather than an
                    // AggregateException, so failures reach the catch below.
                    string licenseValidateResult = Task.Run(async () => await LicenseUtils.ValidateLicense(new[] {"3", "4"})).WaitAndUnwrapException();
                    
                    switch (licenseValidateResult)
                    {
                        case "LoginRequired":
                            // The callback validates again with the same arguments and branches on
                            // the new result string the same way the startup switch does.
                            var newLoginWindow = new LoginWindow(async response =>
                            {
                                var newLicenseValidateResult = await LicenseUtils.ValidateLicense(new[] {"3", "4"});
                                    
                                switch (newLicenseValidateResult)
                                {
                                    case "AllowUsage":
                                        bool isSigningTypeSupported = BulkSignerUtil.IsSigningTypeSupported(await SigningFunctions.GetSignatureSettings(Bootstrapper.Resolve<LorriNexConfig>(),Bootstrapper.Resolve<BulkSignerConfig>()));
                                                
                                        if (isSigningTypeSupported)
                                        {
                                            var newMainWindow = new MainWindow
                                            {
                                                DataContext = new MainWindowViewModel()
                                            };
                                            newMainWindow.Show();
                                                
                                            desktop.MainWindow = newMainWindow;
                                                
                                            // The Count check guards First, which would throw if
                                            // no LoginWindow were still open.
                                            if (desktop.Windows.Count(window => window is LoginWindow) > 0)
                                            {
                                                // The close is posted to the UI thread and delayed
                                                // one second. By then the main window is shown and
                                                // assigned as MainWindow, so closing the login
                                                // window does not end the app under
                                                // OnLastWindowClose.
                                                Dispatcher.UIThread.Post(async () =>
                                                {
                                                    await Task.Delay(1000);
                                                    desktop.Windows.First(window => window is LoginWindow).Close();
                                                });
                                            }
                                        }
                                        else
                                        {
                                            await MessageBox.Show(null, LanguageUtils.Translated("Msg_SigningSettingsIncompatible", "Your LorriNex Signing Settings are incompatible with this application. Please contact LorriNex Support (support@vendor.example) for assistance"), LanguageUtils.Translated("Msg_GenericError", "Error"));
                                        }
                                        break;
                                    case "AccountIncompatible":
                                        await MessageBox.Show(null, LanguageUtils.Translated("Msg_P7AccountIncompatibleMessage","This application requires an SyriVio or TorsaFen account. Please upgrade your account, or contact support (support@vendor.example) for assistance"), LanguageUtils.Translated("Msg_AccountIncompatible", "Incompatible Account"));
                                        break;
                                    default:
                                        await MessageBox.Show(null, LanguageUtils.Translated("Msg_SomethingWrong", "Something went wrong."), LanguageUtils.Translated("Msg_GenericError", "Error"));
                                        break;
                                }
                            });
                            // Only assigns MainWindow; the desktop lifetime shows this window once
                            // startup completes.
                            desktop.MainWindow = newLoginWindow;
                            break;
                        case "AllowUsage":
                            // Uses the same Task.Run and WaitAndUnwrapException pattern as the
                            // license check, so the signing settings are fetched before any window
                            // is chosen.
                            bool isSigningTypeSupported = BulkSignerUtil.IsSigningTypeSupported(Task.Run(async () => await SigningFunctions.GetSignatureSettings(Bootstrapper.Resolve<LorriNexConfig>(),Bootstrapper.Resolve<BulkSignerConfig>())).WaitAndUnwrapException());
                    
                            if (isSigningTypeSupported)
                            {
                                // Not shown explicitly, because the desktop lifetime shows
                                // MainWindow when startup finishes.
                                desktop.MainWindow = new MainWindow
                                {
                                    DataContext = new MainWindowViewModel()
                                };
                            }
                            else
                            {
                                MessageBox.Show(null, LanguageUtils.Translated("Msg_SigningSettingsIncompatible", "Your LorriNex Signing Settings are incompatible with this application. Please contact LorriNex Support (support@vendor.example) for assistance"), LanguageUtils.Translated("Msg_GenericError", "Error"));
                            }
                            break;
                        case "AccountIncompatible":
                            MessageBox.Show(null, LanguageUtils.Translated("Msg_P7AccountIncompatibleMessage","This application requires an SyriVio or TorsaFen account. Please upgrade your account, or contact support (support@vendor.example) for assistance"), LanguageUtils.Translated("Msg_AccountIncompatible", "Incompatible Account"));
                            break;
                        default:
                            MessageBox.Show(null, LanguageUtils.Translated("Msg_SomethingWrong", "Something went wrong."), LanguageUtils.Translated("Msg_GenericError", "Error"));
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged on a thread-pool task together with the executing
                    // assembly and a fixed code string, and the generic error message is shown
                    // right after.
                    Task.Run(async () => await Logger.LogMessage(e, System.Reflection.Assembly.GetExecutingAssembly(), "-NOCODE-"));
                    MessageBox.Show(null, LanguageUtils.Translated("Msg_SomethingWrong", "Something went wrong."), LanguageUtils.Translated("Msg_GenericError", "Error"));
                }
            }

            // Runs for every lifetime, after the first window has been chosen.
            base.OnFrameworkInitializationCompleted();
        }
    }
}

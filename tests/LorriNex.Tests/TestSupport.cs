using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using LorriNex.BulkSigner;
using Splat;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Headless;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Threading.Tasks;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Core.UI;
using LorriNex.Tests;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestSupport))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorriNex.Tests
{
    /// <summary>
    /// Gives the test run its own config folder, the headless app, and the PDFs and certificates
    /// that tests sign with.
    /// </summary>
    public static class TestSupport
    {
        [ModuleInitializer]
        internal static void UseOwnConfigFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        }

        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<TestApp>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());

        /// <summary>
        /// The program's App with a desktop lifetime, as the program runs; its start is left to
        /// the test of the start, which runs it on an App of its own.
        /// </summary>
        public class TestApp : App
        {
            public override void RegisterServices()
            {
                ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
                base.RegisterServices();
            }

            public override void OnFrameworkInitializationCompleted()
            {
            }
        }

        public static ClassicDesktopStyleApplicationLifetime Desktop =>
            (ClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime;

        /// <summary>
        /// The config registrations that App makes at its start.
        /// </summary>
        public static void RegisterConfigs()
        {
            Bootstrapper.Init(resolver =>
            {
                resolver.Register(() => ConfigManager.GetConfigData<BulkSignerConfig>(new BulkSignerConfig()));
                resolver.Register(() => ConfigManager.GetConfigData<LorriNexConfig>(new LorriNexConfig()));
            });
        }

        /// <summary>
        /// Runs the dispatcher until the condition holds or the seconds run out.
        /// </summary>
        public static async Task<bool> WaitFor(Func<bool> condition, int seconds = 10)
        {
            for (var waited = 0; waited < seconds * 20 && !condition(); waited++)
                await Task.Delay(50);
            return condition();
        }

        private static readonly List<Window> Opened = new List<Window>();

        static TestSupport()
        {
            Window.WindowOpenedEvent.AddClassHandler<Window>((window, args) => Opened.Add(window));
        }

        /// <summary>
        /// The newest window with that title that is still open.
        /// </summary>
        public static Window OpenWindow(string title) =>
            Opened.LastOrDefault(window => window.Title == title && window.IsVisible);

        /// <summary>
        /// Types the email and password into the login window and presses Sign In.
        /// </summary>
        public static void SignIn(LoginWindow window, string email, string password)
        {
            var boxes = window.GetLogicalDescendants().OfType<TextBox>().ToArray();
            boxes[0].Text = email;
            boxes[1].Text = password;
            Click(window, "Sign In");
        }

        /// <summary>
        /// Presses the button with that caption: runs its command, else raises its Click.
        /// </summary>
        public static void Click(ILogical root, string caption)
        {
            var button = root.GetLogicalDescendants().OfType<Button>().First(candidate => Equals(candidate.Content, caption));
            if (button.Command != null)
                button.Command.Execute(button.CommandParameter);
            else
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Starts the services' stand-in on a free loopback port and points LorriNexConfig at it,
        /// with nobody signed in.
        /// </summary>
        public static async Task<WebApplication> StartStandIn(params string[] args)
        {
            var app = StandIn.Build(args.Concat(new[] { "--urls", "http://127.0.0.1:0" }).ToArray());
            await app.StartAsync();
            await ConfigManager.UpdateConfig(new LorriNexConfig { AccountServiceAddress = app.Urls.First(), SigningServiceAddress = app.Urls.First() });
            return app;
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lorrinex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string MakePdf(string folder, string name = "document.pdf")
        {
            var file = Path.Combine(folder, name);
            using var stream = File.Create(file);
            var document = new Document();
            PdfWriter.GetInstance(document, stream);
            document.Open();
            document.Add(new Paragraph("A document to sign."));
            document.Close();
            return file;
        }

        /// <summary>
        /// A self-signed certificate with its key, added to the current user's store.
        /// </summary>
        public static X509Certificate2 AddCertificateToStore(string commonName)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={commonName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null,
                X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            return certificate;
        }

        public static void RemoveFromStore(X509Certificate2 certificate)
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
        }

        /// <summary>
        /// The signature's certificate subject when it verifies, and whether the file is certified.
        /// </summary>
        public static (string Subject, bool Certified) ReadSignature(string file)
        {
            using var reader = new PdfReader(file);
            var signature = reader.AcroFields.VerifySignature(reader.AcroFields.GetSignatureNames().Single());
            Assert.True(signature.Verify());
            return (signature.SigningCertificate.SubjectDN.ToString(),
                reader.Catalog.GetAsDict(PdfName.Perms)?.Get(PdfName.Docmdp) != null);
        }
    }
}

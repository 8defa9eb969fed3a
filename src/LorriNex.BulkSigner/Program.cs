using Avalonia;
using Avalonia.Logging;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Sentry;

namespace LorriNex.BulkSigner
{
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        public static void Main(string[] args)
        {
            // Disposing the SDK handle at the end of Main flushes queued crash reports before the
            // process exits.
            using (SentrySdk.Init("https://SENTRY_PUBLIC_KEY@o0.ingest.sentry.io/0"))
            {
                // Blocks until the desktop lifetime ends, so the Sentry scope covers the whole run
                // of the app.
                BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            }
        }
        
        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace(LogEventLevel.Warning)
                .UseReactiveUI();
    }
}

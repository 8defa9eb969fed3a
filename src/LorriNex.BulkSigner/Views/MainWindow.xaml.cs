using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using ReactiveUI;
namespace LorriNex.BulkSigner.Views
{
    public class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            CloseWindow = ReactiveCommand.Create(Close);
            MinimizeWindow = ReactiveCommand.Create(() => { WindowState = WindowState.Minimized; });
            // The XAML sets SystemDecorations to None, so these drag handlers are the only way
            // to move the window; they must run after InitializeComponent so FindControl finds the
            // named elements.
            this.FindControl<Border>("TopBar").PointerPressed += (o, e) => BeginMoveDrag(e);
            this.FindControl<Image>("LogoImage").PointerPressed += (o, e) => BeginMoveDrag(e);
        }
        
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// The XAML buttons bind to these commands on the window itself, not the DataContext.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseWindow { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MinimizeWindow { get; set; }
    }
}

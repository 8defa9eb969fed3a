using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using LorriNex.Core.UI.Models;

namespace LorriNex.Core.UI
{
    public static class MessageBox
    {
        /// <summary>
        /// Shows the text with the buttons asked for and gives the one pressed (None when the
        /// window is closed otherwise). Modal over owner, or a window of its own when owner is null.
        /// </summary>
        public static Task<MessageBoxResult> Show(Window owner, string text, string title,
            MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            var result = MessageBoxResult.None;
            var window = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 480,
                CanResize = false,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };

            void AddButton(string caption, MessageBoxResult value)
            {
                var button = new Button { Content = caption, MinWidth = 72 };
                button.Click += (sender, args) =>
                {
                    result = value;
                    window.Close();
                };
                buttonPanel.Children.Add(button);
            }

            if (buttons == MessageBoxButtons.YesNo)
            {
                AddButton("Yes", MessageBoxResult.Yes);
                AddButton("No", MessageBoxResult.No);
            }
            else
            {
                AddButton("OK", MessageBoxResult.OK);
            }

            window.Content = new StackPanel
            {
                Margin = new Thickness(16),
                Spacing = 16,
                Children = { new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, buttonPanel }
            };
            var closed = new TaskCompletionSource<MessageBoxResult>();
            window.Closed += (sender, args) => closed.TrySetResult(result);
            if (owner == null)
                window.Show();
            else
                window.ShowDialog(owner);
            return closed.Task;
        }
    }
}

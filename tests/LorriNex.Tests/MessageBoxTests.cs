/*
 * Shows MessageBox dialogs in the headless app and answers them with TestSupport.Click. The task
 * that Show returns completes with the button pressed. A null owner leaves the box unowned, and a
 * given owner becomes the box's Owner. The box is hidden once it is answered.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using LorriNex.Core.UI;
using LorriNex.Core.UI.Models;
using Xunit;

namespace LorriNex.Tests
{
    public class MessageBoxTests
    {
        [AvaloniaFact]
        public async Task GivesTheButtonPressedWithOrWithoutAnOwner()
        {
            var question = MessageBox.Show(null, "Open the Settings Window now?", "Warning", MessageBoxButtons.YesNo);
            var box = TestSupport.OpenWindow("Warning");
            Assert.Null(box.Owner);
            TestSupport.Click(box, "No");
            Assert.Equal(MessageBoxResult.No, await question);

            var owner = new Window { Title = "Owner" };
            owner.Show();
            // With no buttons argument, the box offers a single OK button.
            var error = MessageBox.Show(owner, "There are no directories selected.", "Error");
            box = TestSupport.OpenWindow("Error");
            Assert.Same(owner, box.Owner);
            TestSupport.Click(box, "OK");
            Assert.Equal(MessageBoxResult.OK, await error);
            Assert.False(box.IsVisible);
        }
    }
}

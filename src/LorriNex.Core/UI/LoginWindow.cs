using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using LorriNex.Core.APIModels;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Translations;

namespace LorriNex.Core.UI
{
    /// <summary>
    /// Signs in to the LorriNex account; an accepted sign-in is saved into LorriNexConfig and
    /// handed to the callback, a refused one is reported and the window stays open.
    /// </summary>
    public class LoginWindow : Window
    {
        private readonly Func<LoginResponse, Task> _onSignedIn;
        private readonly TextBox _email = new TextBox { Watermark = LanguageUtils.Translated("Lbl_Email", "Email") };
        private readonly TextBox _password = new TextBox { Watermark = LanguageUtils.Translated("Lbl_Password", "Password"), PasswordChar = '*' };

        public LoginWindow(Func<LoginResponse, Task> onSignedIn)
        {
            _onSignedIn = onSignedIn;
            Title = LanguageUtils.Translated("Lbl_SignIn", "Sign In to LorriNex");
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var signIn = new Button { Content = LanguageUtils.Translated("Btn_SignIn", "Sign In"), IsDefault = true };
            signIn.Click += async (sender, args) => await SignIn();
            Content = new StackPanel { Margin = new Thickness(24), Spacing = 12, Children = { _email, _password, signIn } };
        }

        private async Task SignIn()
        {
            var config = ConfigManager.GetConfigData(new LorriNexConfig());
            var response = await AccountClient.SignIn(config, _email.Text, _password.Text);
            if (response == null)
            {
                await MessageBox.Show(this, LanguageUtils.Translated("Msg_LoginFailed", "Sign-in failed. Please check your email and password."),
                    LanguageUtils.Translated("Msg_GenericError", "Error"));
                return;
            }

            config.Email = response.Email;
            config.Token = response.Token;
            await ConfigManager.UpdateConfig(config);
            await _onSignedIn(response);
        }
    }
}

using AlmeVio;
using System;
using System.Windows;
using ZaldaRio.Properties;

namespace ZaldaRio
{
    /// <summary>
    /// Asks for the host's personal key ("1"), its Windows login ("0") or both ("2"); OK stores
    /// them for the host when Remember Me is ticked; leaving it without OK (Cancel or the close box) ends the launcher.
    /// </summary>
    public partial class HostKeyPopUp : Window
    {
        public string NewHostKey = string.Empty;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        public bool isKeySet = false;

        private readonly string hostDesc;
        private readonly string popupOption;
        private readonly string hostOS;

        public HostKeyPopUp(string hostDesc, string errorMsg, string popupOption, string hostOS)
        {
            InitializeComponent();
            this.hostDesc = hostDesc;
            this.popupOption = popupOption;
            this.hostOS = hostOS;
            Title = hostDesc;
            PersonalKeyLabel.Content = strings.String_EnterPersonalKey;
            WinUserLabel.Content = strings.String_DomainUsername;
            WinPassLabel.Content = strings.String_Password;
            RememberMe.Content = strings.CheckBox_RememberMe;
            HostAuthenticationButtonOK.Content = strings.String_OK;
            HostAuthenticationButtonCancel.Content = strings.String_Cancel;
            Error.Text = errorMsg;
            KeyPanel.Visibility = popupOption == "0" ? Visibility.Collapsed : Visibility.Visible;
            WinPanel.Visibility = popupOption == "1" ? Visibility.Collapsed : Visibility.Visible;
        }

        private void HostAuthenticationButtonOK_Click(object sender, RoutedEventArgs e)
        {
            string key = popupOption == "0" ? string.Empty : PersonalKey.Password;
            string user = popupOption == "1" ? string.Empty : WinUser.Text.Trim();
            string pass = popupOption == "1" ? string.Empty : WinPass.Password;
            if (popupOption != "0" && (key.Length < 4 || key.Length > 15))
            {
                Error.Text = strings.String_PKBetween4To15Chars;
                return;
            }
            if (popupOption != "1" && (user.Length == 0 || pass.Length == 0))
            {
                Error.Text = hostOS == "2" ? strings.String_EnterValidMacCred : strings.String_EnterValidWinCred;
                return;
            }

            NewHostKey = key;
            NewWinUser = user;
            NewWinPass = pass;
            isKeySet = key.Length > 0;

            string remember = RememberMe.IsChecked == true ? "1" : "0";
            if (remember == "1")
                ReadWriteHostDetails.AddToHostDescriptionXML(hostDesc, key, user, pass);
            ReadWriteHostDetails.AddToHostDescriptionRMXML(hostDesc, remember);
            new IniFile("RPCSettings.ini").Write("RMValue", remember, hostDesc);

            DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (DialogResult != true)
            {
                Log.WriteErrorLog("HostKeyPopUp closed without OK, exit");
                Environment.Exit(0);
            }
        }
    }
}

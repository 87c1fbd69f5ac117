using System.Threading.Tasks;
using System.Windows;
using ZaldaRio.Properties;

namespace AlmeVio
{
    /// <summary>
    /// Shown while the host's logged-in-state reply from the codec websocket is acted on, as
    /// ParseWebsocketForHostLoggedInState acts on the classic one; closes when that is done.
    /// </summary>
    public partial class PreLoginStateDialog : Window
    {
        private readonly MainWindow objWindow;
        private readonly string hostStateJson;

        public PreLoginStateDialog(MainWindow mainWindow, string json)
        {
            InitializeComponent();
            objWindow = mainWindow;
            hostStateJson = json;
            Title = App.HostDescription;
            TextContent.Text = strings.String_ConnDesktopViewerTakeWhile;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => objWindow.ParseWebsocketForHostLoggedInState(hostStateJson));
            Close();
        }
    }
}

/*
 * Declares the scheduler and resource IDs, both starting empty;
 * GetPerformanceConnectionCommandLineArgs enables scheduled access only when both are non-empty.
 */
using System.IO.Pipes;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web.Script.Serialization;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Xml.XPath;
using WebSocketSharp;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private string SchedulerUid = string.Empty;
        private string ResourceUid = string.Empty;
    } //class 
} //namespace

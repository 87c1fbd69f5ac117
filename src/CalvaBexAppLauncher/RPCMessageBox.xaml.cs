/*
 * A WPF dialog owned by a MainWindow that hides the main window's animation window when shown and,
 * when dismissed with OK or close, either closes itself or ends the whole process. The constructor
 * records whether dismissal may exit and which MessageBoxOperationType the dialog stands for.
 * CallEnviornmentExit reads both: two operation types exit at once, and otherwise an exit-allowed
 * dialog hides itself, cancels the pending classic viewer or performance-host connection, kills
 * related child processes and exits. A dialog built with canExit false only closes. The mouse
 * handlers switch the cursor between hand and arrow unless a wait cursor is showing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AlmeVio;

namespace CalvaBexAppLauncher
{
    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        MainWindow objmainWindow;
        #region "All Variable"
        /// <summary>
        /// True means dismissing the dialog ends the process; false means it only closes this
        /// window.
        /// </summary>
        bool isCanExit = true;
        #endregion

        MessageBoxOperationType MsgOperationType;

        #region "Constructor"
        public RPCMessageBox(MainWindow obj, bool canExit = true, MessageBoxOperationType operationType = MessageBoxOperationType.None)
        {
            InitializeComponent();
            objmainWindow = obj;
            isCanExit = canExit;
            // The animation window may not exist yet, so it is hidden only when present.
            if(objmainWindow.objAnimationWindow != null)
            {
                objmainWindow.objAnimationWindow.Hide();
            }
            MsgOperationType = operationType;

            // Only SchedulerOldHost changes the height, to 180; other types keep their default
            // height.
            if(MsgOperationType == MessageBoxOperationType.SchedulerOldHost)
            {
                Height = 180;
            }
        }
        #endregion

        #region "Events"

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, while the check reads this
            // window's own Cursor, so a wait cursor set on the window is not replaced.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            CallEnviornmentExit();
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CallEnviornmentExit();
        }
        
        /// <summary>
        /// Invoke is synchronous and runs the empty delegate at ApplicationIdle priority, so it
        /// returns only after the dispatcher has done higher-priority work such as rendering; the
        /// Hide in CallEnviornmentExit takes effect on screen before teardown begins.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NOArgDelegate(delegate { }));
        }

        delegate void NOArgDelegate();

        void CallEnviornmentExit()
        {
            // These two types exit immediately, whatever isCanExit says.
            if (MsgOperationType == MessageBoxOperationType.SchedulerOldHost || MsgOperationType == MessageBoxOperationType.UnableToConnect)
            {
                Log.WriteErrorLog("Environment Exit called for Sch Old Host MsgBox");
                Environment.Exit(0);
                Application.Current.Shutdown();
            }

            if (isCanExit)
            {
                try
                {
                    // Hide is marshalled to the application dispatcher and followed by Refresh, so
                    // the dialog disappears before the processes are cancelled and killed.
                    Application.Current.Dispatcher.Invoke(
               new Action(() =>
               {
                   this.Hide();
                   Refresh(this);
               }));

                    // The classic viewer path cancels through the animation window and kills
                    // viewerProcess. Otherwise, if the performance pipe connected, the connection
                    // is cancelled and the codec process killed.
                    if (App.bLaunchedClassicCoreViewer)
                    {
                        Log.WriteErrorLog("ClassicCoreViewer CancelMessageTo.");
                        objmainWindow.objAnimationWindow.CancelMessageTo();
                        if (App.viewerProcess != null)
                        {
                            Log.WriteErrorLog("Classic CoreViewer killed pid=" + App.viewerProcess.Id.ToString());
                            App.viewerProcess.Kill();
                        }
                        
                    }
                    else if (App.IsPerformancePipeConnectionSuccess)
                    {
                        Log.WriteErrorLog("PerformanceConnection Cannecl MessageTo");
                        objmainWindow.CancelConnectionToPerformanceHost();
                        if (objmainWindow.CodecProcess != null)
                            objmainWindow.CodecProcess.Kill();
                    }
                    // This second kill attempt has its own try, so a failure here is logged
                    // without reaching the outer catch.
                    try
                    {
                        if (App.viewerProcess != null)
                        {
                            Log.WriteErrorLog("Classic CoreViewer killed pid=" + App.viewerProcess.Id.ToString());
                            App.viewerProcess.Kill();
                        }
                        else
                            Log.WriteErrorLog("App.viewerProcess in null = " + App.viewerProcess?.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ Classic CoreViewer kill" + ex.ToString());
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteErrorLog("E@ CallEnviornmentExit" + ex.ToString());
                }
                finally
                {
                    // Runs whether or not the teardown above threw, so an exit-allowed dialog
                    // always ends the process.
                    Log.WriteErrorLog("EnviornmentExit called.");
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }
                
            }
            else
                this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and that exception is
                // ignored here.
                this.DragMove();
            }
            catch (Exception ex) { }
        }

        private void btnOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}

/*
 * Runs a small floating toolbar window that sends whiteboard settings to the viewer for one host.
 * The settings are the tool, the pen colour and width, the eraser width, and whether drawing is
 * shown. Each UI handler updates five string fields and then calls TriggerWhiteBoardDrawEvent.
 * That method builds a JSON text from the fields, logs it, and, unless the host uses message
 * delivery, writes it to an INI file and signals a named global event so another process can pick
 * it up. Nothing is sent until the Loaded handler sets IsWindowsLoaded. The capture button renders
 * the viewer window through Win32 PrintWindow and saves it as a PNG.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace AlmeVio
{
    /// <summary>
    /// One choice in a size list. Only value is read back by this code: it becomes pen_width or
    /// eraser_width. Diameter and margin are per-entry display numbers.
    /// </summary>
    public class SizeItem
    {
        public int diameter { get; set; }
        public int margin { get; set; }
        public int value { get; set; }
    }
    /// <summary>
    /// Property names are lowercase snake_case, so Json.NET with default settings writes them as
    /// the JSON keys unchanged. The string members default to empty so they serialize as "" rather
    /// than null, while message_details stays null until assigned.
    /// </summary>
    public class PerformanceWhiteBoardDataMessageTO
    {
        public string to_machine_id { get; set; } = string.Empty;

        public string to_username { get; set; } = string.Empty;

        public string message_type { get; set; } = string.Empty;

        public PerformanceWhiteBoardDataMessageToDetails message_details { get; set; }
    }
    public class PerformanceWhiteBoardDataMessageToDetails
    {
        public string type { get; set; } = string.Empty;

        /// <summary>
        /// Because this is a string, any JSON placed here is nested as escaped text when the outer
        /// object is serialized.
        /// </summary>
        public string whiteboard_data { get; set; } = string.Empty;
    }
    public partial class WhiteBoardToolbar : Window
    {
        /// <summary>
        /// Sequential layout keeps the four ints in Win32 RECT order so GetWindowRect can fill the
        /// struct by marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left, Top, Right, Bottom;
        }
        /// <summary>
        /// Fills lpRect with the window's outer bounds in screen coordinates; a false return means
        /// the handle could not be queried.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Asks the target window to paint itself into the supplied device context, which lets a
        /// window's content be captured through its handle.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        private MainWindow objMainWindow;

        /// <summary>
        /// Host description used as the window title, for the viewer handle lookup, inside the
        /// event name and in the screenshot file name.
        /// </summary>
        private string sHostDesc = string.Empty;
        private string DrawEvent = string.Empty;
        private string whiteBoardViewerMsg = string.Empty;
        /// <summary>
        /// When true, TriggerWhiteBoardDrawEvent still builds and logs the message but neither
        /// writes the INI file nor signals the event.
        /// </summary>
        private bool IsSendWhiteBoardDataViaMsgTo = false;
        private string HostMachineID = string.Empty;

        /// <summary>
        /// From the toggle handlers, "1" means drawing is shown and "0" means hidden.
        /// </summary>
        private string state = "1";
        /// <summary>
        /// From the handlers, the codes are "1" cursor, "2" pen, "3" eraser, "4" clear and "5"
        /// close.
        /// </summary>
        private string tool = "1";
        /// <summary>
        /// Sent as a position in solidColorList rather than as a colour value, so the receiver must
        /// map the index back; "0" is the first brush.
        /// </summary>
        private string pen_color = "0";
        /// <summary>
        /// The default "8" equals the value of the fourth sizeItemList entry, just as
        /// eraser_width's "20" equals the fourth eraser entry.
        /// </summary>
        private string pen_width = "8";
        private string eraser_width = "20";
        private bool isPerformanceHost = false;

        /// <summary>
        /// Only the selected index is sent, so reordering or inserting brushes changes which colour
        /// an index means on the receiving side; indices run 0 to 14.
        /// </summary>
        List<SolidColorBrush> solidColorList = new List<SolidColorBrush>()
        {
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
        };

        /// <summary>
        /// Pen widths sent range from 2 to 12 in steps of 2.
        /// </summary>
        List<SizeItem> sizeItemList = new List<SizeItem>()
        {
            new SizeItem{diameter =3 , margin = 10, value = 2},
            new SizeItem{diameter =5 , margin = 9, value = 4},
            new SizeItem{diameter =8 , margin = 8, value = 6},
            new SizeItem{diameter =10, margin = 7, value = 8},
            new SizeItem{diameter =12, margin = 6, value = 10},
            new SizeItem{diameter =13, margin = 5, value = 12}
        };

        /// <summary>
        /// Eraser widths sent range from 5 to 30 in steps of 5.
        /// </summary>
        List<SizeItem> eraserSizeItemList = new List<SizeItem>()
        {
            new SizeItem{diameter =3 , margin = 10, value = 5},
            new SizeItem{diameter =5 , margin = 9, value = 10},
            new SizeItem{diameter =8 , margin = 8, value = 15},
            new SizeItem{diameter =10, margin = 7, value = 20},
            new SizeItem{diameter =12, margin = 6, value = 25},
            new SizeItem{diameter =13, margin = 5, value = 30}
        };

        /// <summary>
        /// Gate for TriggerWhiteBoardDrawEvent, so selection changes raised during construction
        /// update fields without sending anything.
        /// </summary>
        private bool IsWindowsLoaded = false;
        /// <summary>
        /// Builds the event name from the host description through MainWindow.ConvertToBase64. The
        /// "Global\\" prefix places it in the global kernel namespace, so a process in another
        /// session can open the same event. Any failure is only logged, leaving the window partly
        /// initialized.
        /// </summary>
        public WhiteBoardToolbar(MainWindow _objmainWindow, string sMachineName, bool isHostSupportWhiteboardMsgTo, string hostMachineID, bool IsPerformance = false)
        {
            try
            {
                // ProcessRenderMode applies to every WPF window in the process, not just this
                // toolbar, and is set before the visual tree is created.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                objMainWindow = _objmainWindow;
                sHostDesc = sMachineName;
                IsSendWhiteBoardDataViaMsgTo = isHostSupportWhiteboardMsgTo;
                HostMachineID = hostMachineID;
                tbWhiteboardTitle.Text = sHostDesc;
                this.Title = sHostDesc;
                isPerformanceHost = IsPerformance;
                string sMachineID = _objmainWindow.ConvertToBase64(sHostDesc);
                DrawEvent = "Global\\" + sMachineID + "_RPCDrawEvent";
                lstboxSize.ItemsSource = sizeItemList;
                lstboxColor.ItemsSource = solidColorList;
                lstboxEraser.ItemsSource = eraserSizeItemList;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar : " + ex.ToString());
            }
        }

        /// <summary>
        /// Set Toolbar Position
        /// </summary>        
        private void WhiteBoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WorkArea excludes the taskbar, so the toolbar sits 30 pixels in from the right
                // edge and 10 pixels above the bottom of the usable area.
                Rect workingArea = SystemParameters.WorkArea;
                this.Left = workingArea.Right - this.Width - 30;
                this.Top = workingArea.Bottom - this.Height - 10;
                // The first message after load announces cursor mode with drawing hidden.
                // IsWindowsLoaded must be set before the trigger call, or that call would send
                // nothing.
                state = "0";
                tool = "1";
                IsWindowsLoaded = true;
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardWindow_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Drag Window Location with mouse
        /// </summary>
        private void WhiteBoardWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not actually
                // down; the catch logs it.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardWindow_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function call when whiteboard close
        /// </summary>
        private void btnCloseWhiteboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends state "1" with tool "5" before closing. Close sits outside the try, so the
                // window closes even if sending fails.
                state = "1";
                tool = "5";
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteboardClose_Click : " + ex.ToString());
            }
            this.Close();
        }

        /// <summary>
        /// Function for checked Show/Hide screen button
        /// </summary>
        private void tgbtnShowHide_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Swaps the capture and clear buttons to their enabled-looking styles while
                // drawing is shown.
                btnCapture.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKButtonStyle"];
                btnClear.Style = (Style)Application.Current.Resources["WhiteBoardPopUpCancelButtonStyle"];
                state = "1";
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - tgbtnShowHide_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function for un-checked Show/Hide screen button
        /// </summary>
        private void tgbtnShowHide_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                btnCapture.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"];
                btnClear.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"];
                // Hiding keeps the current tool; only state changes, so showing again resends the
                // same tool.
                state = "0";
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar -tgbtnShowHide_Unchecked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cursor Button Click
        /// </summary>
        private void rdbtnCursor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Routes through DrawClick, which also checks the show/hide toggle and sends the
                // message.
                DrawClick("1");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - Cursor_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Pen Radio button Click
        /// </summary>
        private void rdbtnPen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DrawClick("2");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - rdbtnPen_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Pen Click
        /// </summary>
        private void btnPen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting IsChecked in code raises Checked but not Click, so DrawClick does not
                // run here. The tool switches to pen only once a colour or size is picked in the
                // popup.
                rdbtnPen.IsChecked = true;
                PopUpPen.IsOpen = true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - Pen_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Eraser Radio button Click
        /// </summary>
        private void rdbtnEraser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DrawClick("3");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - Eraser_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Eraser dropdown Click
        /// </summary>
        private void btnEraser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                rdbtnEraser.IsChecked = true;
                PopUpEraser.IsOpen = true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - EraserDropDownButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Capture Button Click
        /// </summary>
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Performance and classic hosts keep their viewer windows in different registries,
                // so the handle lookup depends on isPerformanceHost.
                IntPtr hWnd = isPerformanceHost ? objMainWindow.GetPerformanceCoreViewerRunningHandle(sHostDesc) : objMainWindow.GetClassicCoreViewerRunningHandle(sHostDesc);

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
                // SpecialFolder.Personal is the user's Documents folder; the dialog starts in a
                // subfolder of it.
                dlg.InitialDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "CalvaBex");
                // Suggested name is the host description plus a sortable timestamp to the second.
                dlg.FileName = "Whiteboard_" + sHostDesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                // The capture runs before the dialog opens, so the dialog is not in the image. A
                // null capture skips the dialog entirely, and the using block disposes the bitmap
                // either way.
                using (System.Drawing.Bitmap img = CaptureWindowScreenShot(hWnd))
                {
                    if (img != null && dlg.ShowDialog().GetValueOrDefault())
                    {
                        img.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                // Calling the handler directly sets the cursor borders and sends a cursor message,
                // but does not check rdbtnCursor. The lines after it then send a second message
                // with state "1" and tool "1".
                rdbtnCursor_Click(null, null);
                state = "1";
                tool = "1";
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - CaptureButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Capture Modern app Screenshot
        /// </summary>
        private static System.Drawing.Bitmap CaptureWindowScreenShot(IntPtr hWnd)
        {
            System.Drawing.Bitmap bmp = null;
            try
            {
                RECT windowRect;
                // A zero handle or failed bounds query returns null, and the caller then skips
                // saving.
                if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out windowRect))
                    return null;

                // Size comes from the screen bounds; for example Left 100 and Right 900 gives a
                // width of 800.
                var width = windowRect.Right - windowRect.Left;
                var height = windowRect.Bottom - windowRect.Top;
                bmp = new System.Drawing.Bitmap(width, height);

                using (var gfx = System.Drawing.Graphics.FromImage(bmp))
                {
                    // GetHdc locks the Graphics object until ReleaseHdc, so no Graphics drawing
                    // can happen between the two calls.
                    if (!PrintWindow(hWnd, gfx.GetHdc(), 2u /* PW_RENDERFULLCONTENT */))
                        throw new InvalidOperationException("Failed to capture window content");



                    gfx.ReleaseHdc();
                }

                return bmp;
            }
            catch (Exception ex)
            {
                // The partially built bitmap is disposed here, so callers receive either a filled
                // bitmap or null.
                Log.WriteErrorLog("E @ NewWhiteBoardToolBox - CaptureButton_Click : " + ex.ToString());
                bmp?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Clear Button Click
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tool stays "4" afterwards, so a later toggle of show/hide resends the clear code
                // until another tool or selection changes it.
                state = "1";
                tool = "4";
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - ClearButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function for Color selection in pen pop-up
        /// </summary>
        private void lstboxColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                state = "1";
                tool = "2";
                // SelectedIndex is -1 when no colour is selected, which would be sent as "-1".
                pen_color = lstboxColor.SelectedIndex.ToString();
                // A size must be selected. If none is, the dereference throws, the catch logs it,
                // the popup stays open and nothing is sent.
                SizeItem sizeitem = (SizeItem)lstboxSize.SelectedItem;
                pen_width = sizeitem.value.ToString();
                PopUpPen.IsOpen = false;
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - ColorList_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function for Size selection in pen pop-up
        /// </summary>
        private void lstboxSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                state = "1";
                tool = "2";
                // Same steps as the colour handler, so changing either list sends both the current
                // colour index and the current pen width.
                pen_color = lstboxColor.SelectedIndex.ToString();
                SizeItem sizeitem = (SizeItem)lstboxSize.SelectedItem;
                pen_width = sizeitem.value.ToString();
                PopUpPen.IsOpen = false;
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - SizeList_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function for Size selection in eraser pop-up
        /// </summary>
        private void lstboxEraser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                state = "1";
                tool = "3";
                // Needs a selected eraser size. If there is none, the exception is logged and
                // eraser_width keeps its previous value.
                SizeItem sizeitem = (SizeItem)lstboxEraser.SelectedItem;
                eraser_width = sizeitem.value.ToString();
                PopUpEraser.IsOpen = false;
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - EraserSizeList_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Common function to Trigger white board change
        /// </summary>
        private void TriggerWhiteBoardDrawEvent()
        {
            try
            {

                // Before Loaded, handlers only update the fields; the latest values go out with
                // the first message after load.
                if (IsWindowsLoaded)
                {
                    // Built by concatenation, not a serializer. Every value is a digit string from
                    // fixed codes or ints, so no escaping is needed. Example:
                    // {"state":"1","tool":"2","pen_color":"3","pen_width":"8","eraser_width":"20"}.
                    whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
                    // Every message is written to the error log, so each setting change leaves a
                    // trace there.
                    Log.WriteErrorLog("WhiteBoardViewerMsg : " + whiteBoardViewerMsg);

                    if (!IsSendWhiteBoardDataViaMsgTo)
                    {
                        // The INI value is written before the event is signalled, so a reader
                        // woken by the signal finds the new message already stored.
                        IniFile ini = new IniFile("RPCSettings.ini");
                        ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

                        // This constructor opens the named event if it exists or creates it
                        // otherwise. In manual-reset mode it stays signalled until someone resets
                        // it, and disposing this handle does not reset it.
                        using (EventWaitHandle MyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent))
                        {
                            MyEvent.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ TriggerWhiteBoardDrawEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function for tool selection
        /// </summary>
        private void DrawClick(string SelectedTool)
        {
            try
            {
                // Checking the toggle here raises tgbtnShowHide_Checked, which sends a message
                // with the previous tool before the fields below change. Picking a tool therefore
                // sends two messages when drawing was hidden.
                if (tgbtnShowHide.IsChecked == false)
                {
                    tgbtnShowHide.IsChecked = true;
                }

                state = "1";
                tool = SelectedTool;
                switch (SelectedTool)
                {
                    case "1":
                        // Exactly one mode's borders are highlighted per branch, and the pen and
                        // eraser dropdown borders follow their buttons.
                        brdCursor.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                        brdPen.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdEraser.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdPenDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdEraserDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        break;

                    case "2":
                        brdCursor.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdPen.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                        brdEraser.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdPenDropDown.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                        brdEraserDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        // Reads the current popup selections so the pen message carries the colour
                        // and width the lists show, not stale field values.
                        pen_color = lstboxColor.SelectedIndex.ToString();
                        SizeItem sizeitem = (SizeItem)lstboxSize.SelectedItem;
                        pen_width = sizeitem.value.ToString();
                        break;

                    case "3":
                        brdCursor.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdPen.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdEraser.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                        brdPenDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                        brdEraserDropDown.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                        // Eraser mode reads only the eraser list, so pen_color and pen_width keep
                        // their last values in the message.
                        SizeItem eraserItem = (SizeItem)lstboxEraser.SelectedItem;
                        eraser_width = eraserItem.value.ToString();
                        break;
                }

                // One send covers every branch, so a code not listed in the switch still goes out
                // with the borders unchanged.
                TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WhiteBoardToolbar - DrawClick : " + ex.ToString());
            }
        }
    }
}

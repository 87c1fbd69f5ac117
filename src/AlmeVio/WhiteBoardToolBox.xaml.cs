/*
 * Keeps the current whiteboard settings (show state, tool, colour index, pen and eraser widths,
 * shape, fill, opacity and text style) as strings, and after each user action sends the whole set
 * to the remote host. Click and selection handlers change one or more of these fields and then
 * call TriggerWhiteBoardDrawEvent. That method builds a JSON-shaped message and either hands it to
 * the main window on a new STA thread, or writes it to an INI file and signals a named global
 * event. Nothing is sent until Window_Loaded sets IsWindowsLoaded, so changes made while the
 * window is being built stay local. The remaining code places the window at the bottom-right of
 * its monitor's work area and captures the viewer window into an image file through Win32 calls.
 */
namespace AlmeVio
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Markup;
	using System.Windows.Media;
	using Microsoft.Win32;
	using ZaldaRio;

	/// <summary>
	/// Interaction logic for WhiteBoardToolBox.xaml
	/// </summary>
	public partial class WhiteBoardToolBox : Window, IComponentConnector
	{
		#region Property
		/// <summary>
		/// Raised only by the popup-open property setters below. The class does not declare
		/// INotifyPropertyChanged, so only code holding a WhiteBoardToolBox reference can
		/// subscribe.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region User Define Variables

		/// <summary>
		/// Name of the wait handle signalled on the INI path. The constructor builds it from the
		/// Base64 form of the machine name with a Global\ prefix, which puts it in the global
		/// kernel namespace.
		/// </summary>
		private string DrawEvent = string.Empty;
		/// <summary>
		/// Holds the most recently built message. The background sender thread reads this field
		/// when it runs, not a copy taken at build time.
		/// </summary>
		private string whiteBoardViewerMsg = string.Empty;

		private string sHostDesc = string.Empty;
		/// <summary>
		/// Picks the transport in TriggerWhiteBoardDrawEvent: true sends through the main window,
		/// false uses the INI file plus the named event.
		/// </summary>
		private bool IsSendWhiteBoardDataViaMsgTo = false;
		private string HostMachineID = string.Empty;

		/// <summary>
		/// The fields from here to tSize are strings because they are concatenated straight into
		/// the message. Each handler changes only its own fields, so every message carries the
		/// latest value of all of them. state becomes "0" when the board is hidden and "1" on most
		/// other actions.
		/// </summary>
		private string state = "1";
		private string tool = "1";
		private string pen_color = "0";
		private string pen_width = "8";
		/// <summary>
		/// Starts at 20, but any size pick sets it to 2.5 times the sent pen width: value 8 gives
		/// "20", value 2 gives "5".
		/// </summary>
		private string eraser_width = "20";
		private string shape = "0";
		private string fillShape = "0";
		private string opacity = "100";
		private bool isPerformanceHost = false;

		/// <summary>
		/// The style flags are "1" or "0". tAlignment is the last character of the clicked
		/// alignment button's name, so it is "0", "1" or "2".
		/// </summary>
		private string tBold = "0";
		private string tItalic = "0";
		private string tUnderline = "0";
		private string tAlignment = "0";
		private string tFont = "Arial";
		private string tSize = "12";


		/// <summary>
		/// The message carries only the selected index of this list, not the colour, so reordering
		/// these fifteen brushes changes which colour each index sends.
		/// </summary>
		List<SolidColorBrush> solidColorList = new List<SolidColorBrush>() {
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
				(SolidColorBrush)new BrushConverter().ConvertFrom("#000000"), // black
				(SolidColorBrush)new BrushConverter().ConvertFrom("#555555"), // gray
				(SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")  // white
		};

		/// <summary>
		/// diameter and margin size the dot drawn in the size popup, and value is the width sent.
		/// Diameter plus twice the margin stays at 23 or 24, so each dot gets a cell of about the
		/// same size. The XAML selects index 3, whose value 8 matches the initial pen_width.
		/// </summary>
		List<SizeItem> sizeItemList = new List<SizeItem>()
		{
			new SizeItem(){diameter = 3 ,margin=10,value = 2},
			new SizeItem(){diameter = 5 , margin=9,value = 4},
			new SizeItem(){diameter = 8 , margin=8,value = 6},
			new SizeItem(){diameter = 10 , margin=7,value = 8},
			new SizeItem(){diameter = 12 , margin=6,value = 10},
			new SizeItem(){diameter = 13 ,margin=5,value = 12 }
		};

		/// <summary>
		/// Path geometries shown in the shape popup, scaled with Stretch Uniform. Only the selected
		/// index is sent, so this order defines the shape numbers.
		/// </summary>
		List<string> ShapeItemListSVG = new List<string>() {
			"M 0 0 Q 1 0 1 1 Q 1 2 0 2 Q -1 2 -1 1 Q -1 0 0 0",// circle
			"M 0 0 L 1 0 L 1 2 L -1 2 L -1 0 L 0 0",// rectangle
			"M 0 0 L -4 7 L 4 7 Z",// traingle
			"M 0 0 L 4 -4 L 3 -5 L 5 -5 L 5 -3 L 4 -4",// arrow1
			"M 0 0 L 7 0 L 7 -2 L 11 1 L 7 4 L 7 2 L 0 2 L 0 0",//arrow2
			"M 0 0 L 4 -4",//line
			"M 0 0 L -18 38 L 0 29 L 18 38 Z",//Airplane  
			"M 0 0 L 16 0 L 22 -15 L 8 -26 L -6 -15 Z",//Home
			"M 0 0 L 14 24 L 0 48 H -28 L -42 24 L -28 0 Z",//Hexagon
			"M 0 0 L 2.5 7 L 9 7 L 4 11 L 6.5 18 L 0 13 L -6.5 18 L -4 11 L -9 7 L -2.5 7 Z",//Star
			"M 0 0 L 19 24 L 0 48 L -19 24 Z",//kite
			"M 0 9 V 21 C 0 30 17 30 17 21 V 9 C 17 0 0 0 0 9"//balloon
		};

		#endregion User Define Variables

		#endregion Property
		/// <summary>
		/// Passed to the constructor. Used for the Base64 conversion, the viewer handle lookup and
		/// sending messages.
		/// </summary>
		MainWindow objMainWindow;
		/// <summary>
		/// Becomes true only at the end of Window_Loaded. Until then TriggerWhiteBoardDrawEvent
		/// sends nothing, which silences the selection and value events raised while the window is
		/// built.
		/// </summary>
		bool IsWindowsLoaded = false;
		/// <summary>
		/// Setting the slider to 100 raises ValueChanged and sets opacity, but nothing is sent yet.
		/// state is then forced back to "0", because the constructor's selection events had set it
		/// to "1". After that the flag is raised and one full message goes out before the window is
		/// moved to the corner.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			slOpacitySlider.Value = 100;
			state = "0";
			tool = "1";
			brdColorButton.Background = (SolidColorBrush)lstBoxColorList.SelectedItem;
			this.IsWindowsLoaded = true;
			this.TriggerWhiteBoardDrawEvent();
			DisplayAtRightCornerBottom();
		}

		/// <summary>
		/// ProcessRenderMode switches WPF to software rendering for the whole process, not just
		/// this window. Assigning the ItemsSource lists lets the XAML SelectedIndex values take
		/// effect, which fires the colour and size handlers. Example: size index 3 sets pen_width
		/// "8" and eraser_width "20". Errors are logged, leaving a partly set up window.
		/// </summary>
		public WhiteBoardToolBox(MainWindow _objmainWindow, string machineName, bool isHostSupportWhiteboardMsgTo, string hostMachineID, bool IsPerformance = false)
		{
			try
			{
				System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

				this.InitializeComponent();
				objMainWindow = _objmainWindow;
				this.sHostDesc = machineName;
				this.IsSendWhiteBoardDataViaMsgTo = isHostSupportWhiteboardMsgTo;
				this.HostMachineID = hostMachineID;
				this.tbWhiteboardTitle.Text = this.sHostDesc;
				this.tbWhiteboardTitle.ToolTip = this.sHostDesc;
				this.Title = sHostDesc;
				isPerformanceHost = IsPerformance;
				string sEncryptMachineName = objMainWindow.ConvertToBase64(sHostDesc);
				DrawEvent = @"Global\" + sEncryptMachineName + "_RPCDrawEvent";
				lbSizeList.ItemsSource = sizeItemList;
				lstBoxColorList.ItemsSource = solidColorList;
				lbShapeList.ItemsSource = ShapeItemListSVG;


				// Fonts are sorted by Source. The font handler sends the selected FontFamily's
				// string form.
				cboFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
				cboFontSize.ItemsSource = new List<double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
				// Matches the initial tAlignment "0". Setting IsChecked from code does not raise
				// Click, so no message is sent.
				tgbLeftAlign0.IsChecked = true;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - WhiteBoardToolBox : " + ex.ToString());
			}
		}

		#region Checked Events
		private void tgbtnShowHide_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Showing the board swaps Capture, Clear and Edit to their active resource styles,
				// then sends state "1" with the current tool.
				btnCapture.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKButtonStyle"];
				btnClear.Style = (Style)Application.Current.Resources["WhiteBoardPopUpCancelButtonStyle"];
				rdoEdit.Style = (Style)Application.Current.Resources["EditRadioButtonStyle"];
				state = "1";
				TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - tgbtnShowHide_Checked : " + ex.ToString());
			}
		}

		private void tgbtnShowHide_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				btnCapture.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"];
				btnClear.Style = (Style)Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"];
				rdoEdit.Style = (Style)Application.Current.Resources["EditRadioButtonDisableStyle"];
				// The text popup has StaysOpen True, so it has to be closed by hand or it stays on
				// screen after the board is hidden.
				popTextFeature.IsOpen = false;
				state = "0";
				TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - tgbtnShowHide_Unchecked : " + ex.ToString());
			}
		}




		private void btnBold_Click(object sender, RoutedEventArgs e)
		{
			// A three-state ToggleButton's null counts as unchecked through GetValueOrDefault.
			tBold = tgbBold.IsChecked.GetValueOrDefault() ? "1" : "0";
			this.TriggerWhiteBoardDrawEvent();
		}

		private void btnItalic_Click(object sender, RoutedEventArgs e)
		{
			tItalic = tgbItalic.IsChecked.GetValueOrDefault() ? "1" : "0";
			this.TriggerWhiteBoardDrawEvent();
		}

		private void btnUnderline_Click(object sender, RoutedEventArgs e)
		{
			tUnderline = tgbUnderline.IsChecked.GetValueOrDefault() ? "1" : "0";
			this.TriggerWhiteBoardDrawEvent();
		}

		/// <summary>
		/// Alignment buttons act as one exclusive group by hand. All three are cleared and the
		/// clicked one is rechecked, so clicking the active button leaves it checked instead of
		/// toggling it off. Renaming a button changes the digit it sends: tgbCenterAlign1 sends
		/// "1".
		/// </summary>
		private void btnAlign_Click(object sender, RoutedEventArgs e)
		{
			tgbLeftAlign0.IsChecked = false;
			tgbCenterAlign1.IsChecked = false;
			tgbRightAlign2.IsChecked = false;

			ToggleButton togbtn = (ToggleButton)sender;
			togbtn.IsEnabled = true;
			togbtn.IsChecked = true;

			string name = togbtn.Name.ToString();
			tAlignment = name.Substring(name.Length - 1);

			this.TriggerWhiteBoardDrawEvent();
		}

		private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The list holds doubles, so picking 14 sends "14".
			tSize = cboFontSize.SelectedItem.ToString();
			this.TriggerWhiteBoardDrawEvent();
		}

		private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			tFont = cboFontFamily.SelectedItem.ToString();
			this.TriggerWhiteBoardDrawEvent();
		}

		private void btnFill_Click(object sender, RoutedEventArgs e)
		{
			fillShape = tgbFill.IsChecked.GetValueOrDefault() ? "1" : "0";
			this.TriggerWhiteBoardDrawEvent();
		}

		/// <summary>
		/// Hover resources are applied to brdColorDropDown when the value is true and transparent
		/// brushes when false, then PropertyChanged is raised.
		/// </summary>
		public bool _isColorPopUpOpen;
		public bool IsColorPopUpOpen
		{
			get
			{
				return _isColorPopUpOpen;
			}
			set
			{
				_isColorPopUpOpen = value;

				if (_isColorPopUpOpen == true)
				{
					brdColorDropDown.BorderBrush = (Application.Current.Resources["WhiteBoardMouseHoverBorderBrush"] as SolidColorBrush);
					brdColorDropDown.Background = (Application.Current.Resources["WhiteBoardMouseHoverBackground"] as SolidColorBrush);

				}
				else
				{
					brdColorDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
					brdColorDropDown.Background = new SolidColorBrush(Colors.Transparent);
				}
				OnPropertyChanged("IsColorPopUpOpen");
			}
		}

		/// <summary>
		/// Same pattern as IsColorPopUpOpen, but for brdSizeDropDown.
		/// </summary>
		public bool _isSizePopUpOpen;
		public bool IsSizePopUpOpen
		{
			get
			{
				return _isSizePopUpOpen;
			}
			set
			{
				_isSizePopUpOpen = value;

				if (_isSizePopUpOpen == true)
				{
					brdSizeDropDown.BorderBrush = (Application.Current.Resources["WhiteBoardMouseHoverBorderBrush"] as SolidColorBrush);
					brdSizeDropDown.Background = (Application.Current.Resources["WhiteBoardMouseHoverBackground"] as SolidColorBrush);
				}
				else
				{
					brdSizeDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
					brdSizeDropDown.Background = new SolidColorBrush(Colors.Transparent);
				}
				OnPropertyChanged("IsSizePopUpOpen");
			}
		}

		private void slOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider runs from 0 to 100 with no snapping set, so opacity can be a fractional
			// string. The read-only text box rounds only what it displays.
			opacity = slOpacitySlider.Value.ToString();
			this.TriggerWhiteBoardDrawEvent();
		}
		/// <summary>
		/// Closing the text popup through BeginInvoke defers it until the current click has
		/// finished. A message is sent here even though no setting changed.
		/// </summary>
		private void btnColorDropDown_Click(object sender, RoutedEventArgs e)
		{
			popColor.IsOpen = true;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));

			this.TriggerWhiteBoardDrawEvent();
		}

		private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Choosing a colour also makes state "1", even while the board is hidden. The popup
			// closes only after the message has been sent.
			state = "1";
			pen_color = lstBoxColorList.SelectedIndex.ToString();
			SolidColorBrush solid = (SolidColorBrush)lstBoxColorList.SelectedItem;
			brdColorButton.Background = solid;
			this.TriggerWhiteBoardDrawEvent();
			popColor.IsOpen = false;
		}
		private void SizeDropDownButton_Click(object sender, RoutedEventArgs e)
		{
			popSize.IsOpen = true;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));

			this.TriggerWhiteBoardDrawEvent();
		}
		/// <summary>
		/// Example: the item with value 10 sends pen_width "10" and eraser_width "25".
		/// </summary>
		private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			state = "1";
			SizeItem size = (SizeItem)lbSizeList.SelectedItem;
			pen_width = size.value.ToString();
			eraser_width = (size.value * 2.5).ToString();
			this.TriggerWhiteBoardDrawEvent();
			popSize.IsOpen = false;
		}
		/// <summary>
		/// Re-reads colour and size from their lists and forces tool "8", the same code the Shape
		/// radio button sends, so a shape pick alone gives a complete shape message.
		/// </summary>
		private void ShapeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			state = "1";
			tool = "8";
			pen_color = lstBoxColorList.SelectedIndex.ToString();
			SizeItem size = (SizeItem)lbSizeList.SelectedItem;
			pen_width = size.value.ToString();
			shape = lbShapeList.SelectedIndex.ToString();
			this.TriggerWhiteBoardDrawEvent();
		}
		/// <summary>
		/// The tool handlers share one pattern: mark the button, send its tool code through
		/// DrawClick, then close the text popup on a deferred call. The codes sent are Pen "2",
		/// Highlighter "9", Eraser "3", Text "7", Cursor "1", Shape "8" and Edit "10".
		/// </summary>
		private void rdoPen_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HighlightToolBorder(sender);
				DrawClick("2");

				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					popTextFeature.IsOpen = false;
				}));
			}
			catch (Exception)
			{

				throw;
			}
		}
		private void rdoHighLighter_Click(object sender, RoutedEventArgs e)
		{
			HighlightToolBorder(sender);
			DrawClick("9");

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));
		}
		private void rdoEraser_Click(object sender, RoutedEventArgs e)
		{
			HighlightToolBorder(sender);
			DrawClick("3");

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));
		}

		/// <summary>
		/// Reads IsOpen at click time and queues the opposite value, so each click on Text toggles
		/// the font toolbar.
		/// </summary>
		private void rdoAddText_Click(object sender, RoutedEventArgs e)
		{

			HighlightToolBorder(sender);
			DrawClick("7");

			if (popTextFeature.IsOpen)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					popTextFeature.IsOpen = false;
				}));
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					popTextFeature.IsOpen = true;
				}));
			}
		}

		private void rdoCursor_Click(object sender, RoutedEventArgs e)
		{
			HighlightToolBorder(sender);
			DrawClick("1");

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));
		}

		/// <summary>
		/// The shape popup is opened through the dispatcher, after the click that triggered it has
		/// been processed.
		/// </summary>
		private void rdoShape_Click(object sender, RoutedEventArgs e)
		{
			HighlightToolBorder(sender);
			DrawClick("8");
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popShape.IsOpen = true;
				popTextFeature.IsOpen = false;
			}));
		}

		private void rdoEdit_Click(object sender, RoutedEventArgs e)
		{
			HighlightToolBorder(sender);
			DrawClick("10");

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				popTextFeature.IsOpen = false;
			}));
		}
		#endregion

		/// <summary>
		/// Picks the viewer handle lookup by the performance flag, and suggests a file name built
		/// from the host name and a local timestamp. The bitmap is taken before the save dialog
		/// opens. The file is always PNG-encoded, whatever filter is chosen.
		/// </summary>
		private void btnCapture_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IntPtr coreViewerRunningWindowHandle = IntPtr.Zero;
				if (isPerformanceHost)
				{
					coreViewerRunningWindowHandle = objMainWindow.GetPerformanceCoreViewerRunningHandle(this.sHostDesc);
				}
				else
				{
					coreViewerRunningWindowHandle = objMainWindow.GetClassicCoreViewerRunningHandle(this.sHostDesc);
				}
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
				sfd.InitialDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CalvaBex");
				sfd.FileName = "Whiteboard_" + this.sHostDesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png"; //E.g :Whiteboard_MachineName_20210303_155800
				using (System.Drawing.Bitmap Image = CaptureWindowScreenShot(coreViewerRunningWindowHandle))
				{
					if (Image != null && sfd.ShowDialog() == true)
					{
						Image.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Png);
						string toolTipText = ZaldaRio.Properties.strings.String_ScreenShotSavedSuccessfully + ": \n" + sfd.FileName;
						CommonMethods.GetInstance.DisplayNotification(toolTipText, 5);
					}
				}

				// Called with a null sender, so HighlightToolBorder leaves no tool button checked.
				// The cursor click has already sent tool "1"; this sends it once more.
				rdoCursor_Click(null, null);
				state = "1";
				tool = "1";
				this.TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - CaptureButton_Click : " + ex.ToString());
			}
		}

		/// <summary>
		/// Returns null when the handle is zero, GetWindowRect fails, or anything throws, including
		/// a zero-size rect rejected by the Bitmap constructor. The bitmap takes the window
		/// rectangle's size, and PrintWindow draws the window into it through a device context.
		/// </summary>
		static System.Drawing.Bitmap CaptureWindowScreenShot(IntPtr hWnd)
		{
			System.Drawing.Bitmap bitmap = null;
			try
			{
				if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out RECT rect))
				{
					return null;
				}

				bitmap = new System.Drawing.Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top);
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
				{
					if (!PrintWindow(hWnd, graphics.GetHdc(), 2u))
					{
						throw new System.InvalidOperationException("Failed to capture window content");
					}
					graphics.ReleaseHdc();
				}
				return bitmap;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - CaptureWindowScreenShot : " + ex.ToString());
				bitmap?.Dispose();
				return null;
			}
		}
		/// <summary>
		/// The cursor click first sends tool "1" and shows the board. A second message then carries
		/// tool "4".
		/// </summary>
		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				rdoCursor_Click(null, null);
				state = "1";
				tool = "4";
				popTextFeature.IsOpen = false;
				this.TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - ClearButton_Click : " + ex.ToString());
			}
		}

		#region Helper Function

		/// <summary>
		/// WPF groups RadioButtons without a GroupName by parent panel. These buttons sit in three
		/// different grids, so they have to be unchecked by hand to act as one group.
		/// </summary>
		void HighlightToolBorder(object sender)
		{
			rdoPen.IsChecked = false;
			rdoHighLighter.IsChecked = false;
			rdoEraser.IsChecked = false;
			rdoAddText.IsChecked = false;
			rdoCursor.IsChecked = false;
			rdoShape.IsChecked = false;
			rdoEdit.IsChecked = false;

			RadioButton rd = sender as RadioButton;
			if (rd != null)
			{
				rd.IsChecked = true;
			}
		}
		/// <summary>
		/// If the board is hidden, checking the toggle raises its Checked handler, which sends
		/// state "1" with the old tool before the new tool goes out. So the first tool click while
		/// hidden sends two messages.
		/// </summary>
		void DrawClick(string SelectedTool)
		{
			try
			{
				if (tgbtnShowHide.IsChecked == false)
				{
					tgbtnShowHide.IsChecked = true;
				}
				state = "1";
				tool = SelectedTool;
				this.TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - DrawClick : " + ex.ToString());
			}
		}

		/// <summary>
		/// Every call sends all fields, for example
		/// {"state":"1","tool":"2","pen_color":"0","pen_width":"8",...}. Each call starts a new STA
		/// thread, and each message is also logged. On the INI path, the message is written to
		/// RPCSettings.ini, then a named manual-reset event is opened or created and set, so it
		/// stays signalled until something resets it.
		/// </summary>
		private void TriggerWhiteBoardDrawEvent()
		{
			try
			{
				if (this.IsWindowsLoaded)
				{
					whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":" +
						"\"" + tool + "\",\"" +
						"pen_color\":\"" + pen_color + "\",\"" +
						"pen_width\":\"" + pen_width + "\",\"" +
						"eraser_width\":\"" + eraser_width + "\",\"" +
						"shape\":\"" + shape + "\",\"" +
						 "fillShape\":\"" + fillShape + "\",\"" +
						 "opacity\":\"" + opacity + "\",\"" +
						 "tBold\":\"" + tBold + "\",\"" +
						 "tItalic\":\"" + tItalic + "\",\"" +
						 "tUnderline\":\"" + tUnderline + "\",\"" +
						 "tAlignment\":\"" + tAlignment + "\",\"" +
						 "tFont\":\"" + tFont + "\",\"" +
						 "tSize\":\"" + tSize + "\"}";


					Log.WriteErrorLog("WhiteBoardViewerMsg : " + whiteBoardViewerMsg);

					Log.WriteErrorLog("Is Host Support WhiteBoardData Via MsgTo : " + IsSendWhiteBoardDataViaMsgTo.ToString());
					if (IsSendWhiteBoardDataViaMsgTo)
					{
						string message = whiteBoardViewerMsg;
						Thread preSetupThread = new Thread(() =>
						{
							objMainWindow.SendWhiteBoardDataMessageToHost(message);
						});
						preSetupThread.SetApartmentState(ApartmentState.STA);
						preSetupThread.Start();
					}
					else
					{
						Log.WriteErrorLog("Host Not Support WhiteBoardData Via MsgTo : " + IsSendWhiteBoardDataViaMsgTo.ToString() + " writing in ini section: Whiteboard Broadcast " + "");
						var RPCSettingsFileData = new IniFile("RPCSettings.ini");
						RPCSettingsFileData.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
						using (EventWaitHandle DrawWBEvent = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent))
						{
							DrawWBEvent.Set();
						}
					}

				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - TriggerWhiteBoardDrawEvent : " + ex.ToString());
			}
		}


		#endregion

		#region Other Events
		/// <summary>
		/// A Popup does not follow its window when the window moves. Changing each offset and
		/// setting it back makes WPF recompute the popup's placement against rdoAddText.
		/// </summary>
		private void WBToolbar_LocationChanged(object sender, EventArgs e)
		{
			if (popTextFeature.IsOpen && popTextFeature.PlacementTarget != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					popTextFeature.Placement = PlacementMode.Bottom;
					popTextFeature.HorizontalOffset = 0.0001;
					popTextFeature.HorizontalOffset = 0;
					popTextFeature.VerticalOffset = 0.0001;
					popTextFeature.VerticalOffset = 0;
				}));
			}
		}

		#endregion Other Event

		/// <summary>
		/// The window has no title bar, so dragging anywhere on it moves it. DragMove is called
		/// only while the left button is pressed, because DragMove requires that.
		/// </summary>
		private void WBToolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (e.ButtonState == MouseButtonState.Pressed)
				this.DragMove();
		}

		private void Minimise_MouseDown(object sender, RoutedEventArgs e)
		{
			// The text popup would otherwise stay visible over the screen after the window is
			// minimised.
			popTextFeature.IsOpen = false;
			this.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Starts from the primary work area from SystemParametersInfo. If the window is on a
		/// monitor, that monitor's work area is used instead, because flag 0 returns zero when
		/// there is no monitor. Example: work area right 1920, bottom 1040 and a 300 by 200 window
		/// give position 1620, 840, in device pixels.
		/// </summary>
		public void DisplayAtRightCornerBottom()
		{
			try
			{
				popTextFeature.IsOpen = false;
				IntPtr hWnd = new WindowInteropHelper(this).Handle;
				RECT r;
				GetWindowRect(hWnd, out r);

				int width = r.Right - r.Left;
				int height = r.Bottom - r.Top;

				var work = new RECT();
				SystemParametersInfo(SPI_GETWORKAREA, 0, ref work, 0);
				var monitor = MonitorFromWindow(hWnd, 0);
				if (monitor != IntPtr.Zero)
				{
					var monitorInfo = new MONITORINFO();
					monitorInfo.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
					if (GetMonitorInfo(monitor, ref monitorInfo))
						work = monitorInfo.rcWork;
				}
				SetWindowPos(hWnd, HWND_NOTOPMOST, work.Right - width, work.Bottom - height, width, height, SWP_SHOWWINDOW);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - DisplayAtRightCornerBottom : " + ex.ToString());
			}
		}

		/// <summary>
		/// The close message sends tool "5". Close runs even if sending fails, because the try
		/// block covers only the send.
		/// </summary>
		private void WhiteboardClose_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				state = "1";
				tool = "5";
				this.TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ NewWhiteBoardToolBox - WhiteboardClose_Click : " + ex.ToString());
			}

			Close();
		}

		/// <summary>
		/// Sends the same tool "5" message as the close button, without closing the window.
		/// </summary>
		public void SendWhiteBoardCloseMessage()
		{
			try
			{
				state = "1";
				tool = "5";
				this.TriggerWhiteBoardDrawEvent();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog("E @ SendWhiteBoardCloseMessage : " + ex.ToString());
			}
		}

		/// <summary>
		/// Passed to SetWindowPos so that placing the window does not make it topmost.
		/// </summary>
		private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

		[DllImport("user32.dll")]
		static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		[DllImport("user32.dll")]
		private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

		[DllImport("user32.dll")]
		public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(
			IntPtr hwnd,
			IntPtr hWndInsertAfter,
			int x,
			int y,
			int cx,
			int cy,
			uint uFlags);
		const uint SPI_GETWORKAREA = 0x0030;
		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
		public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);
		/// <summary>
		/// Field order follows the Win32 layout. cbSize is set to Marshal.SizeOf before
		/// GetMonitorInfo is called.
		/// </summary>
		public struct MONITORINFO
		{
			public int cbSize;
			public RECT rcMonitor;
			public RECT rcWork;
			public uint dwFlags;
		}
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}
		const uint MONITOR_DEFAULTTONULL = 0;
		const uint SWP_SHOWWINDOW = 0x0040;

		/// <summary>
		/// The text popup closes whenever the window's visibility changes, in either direction.
		/// </summary>
		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (popTextFeature.IsOpen)
			{
				popTextFeature.IsOpen = false;
			}
		}
	}
}

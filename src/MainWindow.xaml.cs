/*
 * Drives the main window: it switches between a file list (mode 0) and three views chosen by
 * cb_Mode, keeps a fixed header list aligned with each scrolling data list, recolours image
 * buttons on hover and focus, and posts journal entries, including a twelve-field batch taken from
 * the clipboard. SetMode is the hub. It hides every panel, calls fileLoad when leaving the file
 * list and fileSave when returning with unsaved edits, then shows the panels and menus of the
 * chosen view and records it in gMode. Window_Loaded hooks each data list's ScrollViewer to
 * LBScrollBar_Changed. Window_Activated runs a one-time startup step, and Window_Closing saves
 * pending edits and options.
 */
using System;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using cyvolio.Assets;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Diagnostics;
using Microsoft.Win32;

namespace cyvolio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Frees a GDI object handle. It is needed after Bitmap.GetHbitmap, whose handle is not
        /// released by the garbage collector, so each button hover would otherwise leak one GDI
        /// bitmap.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Set to 1 when there are edits not yet written. Window_Closing and SetMode then call
        /// fileSave, and SetMode shows menu_Save only in that state.
        /// </summary>
        public int edFlag;
        /// <summary>
        /// The view currently shown, 0 to 3, matching the argument of SetMode. SetMode reads the
        /// old value before overwriting it, to decide whether to load or save.
        /// </summary>
        private int gMode;
        private int hkFlag;
        /// <summary>
        /// Stays 0 until the first Activated event, so the startup work in Window_Activated runs
        /// once even though the window is activated many times.
        /// </summary>
        private int startFlag;
        private string dataFolderPath;
        private string appdataPath;
        private int msg2705;
        private string nyFileName = "";
        private HistoryWindow historyWindow;

        private string[] kamoName = new string[97];
        private string[] goukeiName = new string[13];
        /// <summary>
        /// Each row has four columns of long amounts. The row index lines up with the same index in
        /// kamoName, and goukeiV pairs with goukeiName in the same way.
        /// </summary>
        private long[,] kamoV = new long[97, 4];
        private long[,] goukeiV = new long[13, 4];
        private long[] taxV = new long[81];

        /// <summary>
        /// Starts at 45 and is replaced by the result of Get_maxL at the end of the constructor.
        /// </summary>
        private int maxL = 45;

        /// <summary>
        /// Shared scratch field that Window_Loaded reuses for each list. After loading it holds
        /// LB1's ScrollViewer.
        /// </summary>
        private ScrollViewer trgSV;
        public MainWindow()
        {
            InitializeComponent();
            // The folder name is appended with no separator, so GetdataFolderPath must return a
            // path that already ends in a backslash.
            dataFolderPath = GetdataFolderPath() + "会計_Data";
            // Uses the name of the folder holding the executable as a subfolder of the roaming
            // AppData folder. For example, an exe in D:\Apps\Books\ gives AppData\Roaming\Books.
            appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + new DirectoryInfo(Environment.GetCommandLineArgs()[0]).Parent.Name;

            tb_trgFileName.Text = "";
            tb_nyFileName.Text = "";

            System.Diagnostics.FileVersionInfo vi = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);
            // The minor part is padded to two digits, so major 3 and minor 5 show as "Ver. 3.05".
            // The trailing spaces are part of the label text.
            lbVer.Content = "Ver. " +
                               vi.FileMajorPart + "." + vi.FileMinorPart.ToString("00") + "     ";

            gd_Inp.Background = this.gd_Base.Background;
            bu_Kityou.ToolTip = "通常(左)クリックで記帳\n右クリックで選択行を修正記帳";

            LB0.AllowDrop = true;

            // Fills the printer list with every installed printer and preselects the one whose
            // name equals the default print queue. If none matches, the first entry is selected
            // instead.
            LocalPrintServer lpserver = new LocalPrintServer();
            String str = lpserver.DefaultPrintQueue.Name;

            foreach (string printername in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cb_Printer.Items.Add(printername);
                if (printername == str)
                {
                    cb_Printer.SelectedItem = printername;
                }
            }
            if (cb_Printer.SelectedIndex == -1)
            {
                cb_Printer.SelectedIndex = 0;
            }

            // Each header list reuses its data list's item template and holds a single row of
            // column titles, so its columns get the same widths and positions as the rows beneath
            // it.
            LB1H.ItemTemplate = LB1.ItemTemplate;
            LB1H.ItemsSource = new choboDataCollection();
            choboDataCollection cdcH1 = (choboDataCollection)LB1H.ItemsSource;
            choboData newDataH1 = new choboData
            {
                d0 = "日付",
                d1 = "借方金額",
                d2 = "借方科目",
                d3 = "摘要",
                d4 = "貸方科目",
                d5 = "貸方金額",
                d6 = "税区分",
                d7 = ""
            };
            cdcH1.Add(newDataH1);

            LB2H.ItemTemplate = LB2.ItemTemplate;
            LB2H.ItemsSource = new choboDataCollection();
            choboDataCollection cdcH2 = (choboDataCollection)LB2H.ItemsSource;
            choboData newDataH2 = new choboData
            {
                d0 = "日付",
                d1 = "相手科目",
                d2 = "摘要",
                d3 = "借方金額",
                d4 = "貸方金額",
                d5 = "残高",
                d6 = "行番号",
                d7 = "税区分"
            };
            cdcH2.Add(newDataH2);

            // The trial-balance header is built through SetLine_LB3 from a tab-separated title
            // string, one tab-delimited field per column.
            LB3H.Items.Add(SetLine_LB3("勘定科目\t前期繰越\t借方金額\t貸方金額\t当期残高\t"
                                         , 1));

            cb_NameType.Items.Add("法人事業");
            cb_NameType.Items.Add("個人事業");
            cb_NameType.Items.Add("団体（非営利）事業");
            cb_NameType.SelectedIndex = 0;

            cb_Mode.Items.Add("仕　訳　帳");
            cb_Mode.Items.Add("元　　　帳");
            cb_Mode.Items.Add("試　算　表");
            cb_Mode.SelectedIndex = 0;

            tb_OptionHint.Text = ("勘定科目名称の末尾に以下の文字を入力すると、" + "\r" +
                                                "記帳時の消費税区分を強制的に指定できます" + "\r" + "\r" +
                                                "[ ’ ] または [ ， ]" + "\t" + "・・・消費税区分対象外" + "\r" +
                                                "[ ※ ]" + "\t\t" + "・・・8%(軽減税率適用)" + "\r" +
                                                "[ ＃ ]" + "\t\t" + "・・・非課税売上" + "\r" +
                                                "[ ＆ ]" + "\t\t" + "・・・免税売上");

            dp_Date.SelectedDate = System.DateTime.Now.Date;

            // Both folders are created before GetDocLst runs, so the file list is built from a
            // folder that exists even on first start.
            if (!Directory.Exists(this.dataFolderPath))
            {
                Directory.CreateDirectory(this.dataFolderPath);
            }
            if (!Directory.Exists(this.appdataPath))
            {
                Directory.CreateDirectory(this.appdataPath);
            }

            GetDocLst("");

            // The window opens on the file list. The panels are then made visible here and
            // collapsed again on first activation by Window_Activated.
            SetMode(0);
            GD_Visible(System.Windows.Visibility.Visible);

            maxL = Get_maxL();

        }

        /// <summary>
        /// Attaches the horizontal-scroll mirror to each data list. Each list is shown in turn, and
        /// awaiting a 1 ms delay yields to the dispatcher so that pending layout can build the
        /// list's visual tree before Get_LBScrollbar searches it. If no ScrollViewer is found, that
        /// list is simply not hooked. The visibilities saved at the start are restored at the end,
        /// so the user sees the same view as before.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Visibility lb1vis = LB1.Visibility;
            Visibility lb2vis = LB2.Visibility;
            Visibility lb3vis = LB3.Visibility;

            LB3.Visibility = Visibility.Hidden;
            LB3H.Visibility = Visibility.Hidden;
            LB2.Visibility = Visibility.Hidden;
            LB2H.Visibility = Visibility.Hidden;
            LB1.Visibility = Visibility.Hidden;
            LB1H.Visibility = Visibility.Hidden;

            LB3.Visibility = Visibility.Visible;
            LB3H.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(1);
            trgSV = Get_LBScrollbar(LB3);
            if (trgSV != null)
            {
                trgSV.ScrollChanged += LBScrollBar_Changed;
            }
            LB3.Visibility = Visibility.Hidden;
            LB3H.Visibility = Visibility.Hidden;

            LB2.Visibility = Visibility.Visible;
            LB2H.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(1);
            trgSV = Get_LBScrollbar(LB2);
            if (trgSV != null)
            {
                trgSV.ScrollChanged += LBScrollBar_Changed;
            }
            LB2.Visibility = Visibility.Hidden;
            LB2H.Visibility = Visibility.Hidden;

            LB1.Visibility = Visibility.Visible;
            LB1H.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(1);
            trgSV = Get_LBScrollbar(LB1);
            if (trgSV != null)
            {
                trgSV.ScrollChanged += LBScrollBar_Changed;
            }
            LB1.Visibility = Visibility.Hidden;
            LB1H.Visibility = Visibility.Hidden;


            LB1.Visibility = lb1vis;
            LB1H.Visibility = lb1vis;
            LB2.Visibility = lb2vis;
            LB2H.Visibility = lb2vis;
            LB3.Visibility = lb3vis;
            LB3H.Visibility = lb3vis;
        }

        /// <summary>
        /// Searches only two levels of the visual tree, the list's direct children and their
        /// children, and returns the first element whose exact runtime type is ScrollViewer.
        /// Subclasses and deeper viewers are not matched, and null is returned when nothing is
        /// found.
        /// </summary>
        private ScrollViewer Get_LBScrollbar(ListBox lb)
        {
            UIElement trgobj = null;
            UIElement trgobj2 = null;
            int cnt = VisualTreeHelper.GetChildrenCount(lb);
            for (int i = 0; i < cnt; i++)
            {
                trgobj = VisualTreeHelper.GetChild(lb, i) as UIElement;
                if (trgobj.GetType() == typeof(ScrollViewer))
                {
                    return (ScrollViewer)trgobj;
                }
                else
                {
                    int cnt2 = VisualTreeHelper.GetChildrenCount(trgobj);
                    for (int j = 0; j < cnt2; j++)
                    {
                        trgobj2 = VisualTreeHelper.GetChild(trgobj, j) as UIElement;
                        if (trgobj2.GetType() == typeof(ScrollViewer))
                        {
                            return (ScrollViewer)trgobj2;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the scrolled list's horizontal offset to the header list of the current mode, so
        /// column titles stay above their columns. cb_Mode index 0, 1 and 2 map to cases 1, 2 and
        /// 3, which are LB1H, LB2H and LB3H. The header is chosen by the mode, not by which list
        /// sent the event.
        /// </summary>
        private void LBScrollBar_Changed(object sender, ScrollChangedEventArgs e)
        {
            switch (cb_Mode.SelectedIndex + 1)
            {
                case 1:
                    Get_LBScrollbar(LB1H).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset);
                    break;
                case 2:
                    Get_LBScrollbar(LB2H).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset);
                    break;
                case 3:
                    Get_LBScrollbar(LB3H).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset);
                    break;
            }

        }

        /// <summary>
        /// Runs once per session. It collapses the panels the constructor made visible, calls
        /// optionLoad, and then asks the user whether to open cyvolio.htm if msg2705 is still 0.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (startFlag == 0)
            {
                startFlag = 1;
                GD_Visible(System.Windows.Visibility.Collapsed);
                this.optionLoad();
                if ((msg2705 == 0) && (System.Windows.MessageBox.Show("最新版では税区分のシステムが変更されています\n詳しくは説明書をご参照ください\n説明書を開きますか？", "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes))
                {
                    // The help file is looked up relative to the current working directory.
                    // msg2705 rises only when the user answers Yes, whether or not the file
                    // exists.
                    if (File.Exists("cyvolio.htm"))
                    {
                        System.Diagnostics.Process.Start("cyvolio.htm");
                    }
                    msg2705++;
                }
            }
        }

        /// <summary>
        /// The option panel of the view now in use is left untouched, LB3's for index 2 and LB2's
        /// for index 1. Collapsing panels therefore never hides the options of the visible view.
        /// </summary>
        private void GD_Visible(Visibility v)
        {
            if (cb_Mode.SelectedIndex != 2) { gd_LB3_Opt.Visibility = v; }
            if (cb_Mode.SelectedIndex != 1) { gd_LB2_Opt.Visibility = v; }
            this.gd_Print.Visibility = v;
            this.gd_CSV.Visibility = v;
            this.gd_LB0.Visibility = v;
            this.gd_Option.Visibility = v;
            this.gd_Search.Visibility = v;
            gd_Name.Visibility = v;
            gd_Inp.Visibility = v;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Pending edits are saved first, then optionSave always runs. The history window is
        /// closed, and the h.txt scratch file in the AppData folder is removed so it does not
        /// outlive the session.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.edFlag == 1)
            {
                fileSave();
            }
            optionSave();
            if (historyWindow != null)
            {
                historyWindow.Close();
                historyWindow = null;
            }
            if (File.Exists((this.appdataPath + "\\h.txt")))
            {
                File.Delete((this.appdataPath + "\\h.txt"));
            }
        }

        /// <summary>
        /// Replaces the placeholder text of six date pickers by reaching into the DatePickerTextBox
        /// template part named PART_Watermark. Any other picker keeps its default watermark, and
        /// nothing changes if the part is not found.
        /// </summary>
        private void DPicker_Loaded(object sender, RoutedEventArgs e)
        {
            DatePicker dp = sender as DatePicker;
            if (dp != null)
            {
                var dtpTextBox = FindVisualChild<DatePickerTextBox>(dp);
                if (dtpTextBox != null)
                {
                    ContentControl part = dtpTextBox.Template.FindName("PART_Watermark", dtpTextBox) as ContentControl;
                    if (part != null)
                    {
                        if (sender == dp_Kikan3) { part.Content = "期　末"; }
                        if (sender == dp_Kikan2) { part.Content = "通　期"; }
                        if (sender == dp_PrintS) { part.Content = "期　首"; }
                        if (sender == dp_PrintE) { part.Content = "期　末"; }
                        if (sender == dp_CSVS) { part.Content = "期　首"; }
                        if (sender == dp_CSVE) { part.Content = "期　末"; }
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first, pre-order search: each child is tested before its own subtree, and the
        /// first match anywhere below the given object is returned. It returns null if there is no
        /// match or the object is null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
                {
                    var child = VisualTreeHelper.GetChild(dependencyObject, i);

                    var result = (child as T) ?? FindVisualChild<T>(child);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        private void menu_MouseEnter(object sender, MouseEventArgs e)
        {
            button_Enter_Sub(sender);
        }

        private void menu_MouseLeave(object sender, MouseEventArgs e)
        {
            button_Leave_Sub(sender);
        }

        private void button_GotFocus(object sender, RoutedEventArgs e)
        {
            button_Enter_Sub(sender);
        }
        private void button_LostFocus(object sender, RoutedEventArgs e)
        {
            button_Leave_Sub(sender);
        }

        /// <summary>
        /// Loads the image named by the button's Tag from the Assets resources and repaints every
        /// pixel into a highlighted copy used while the mouse is over the button or it has focus.
        /// The Tag must be a string naming an embedded image.
        /// </summary>
        private void button_Enter_Sub(object sender)
        {
            Button btn = (Button)sender;
            Int32 i;
            string imageName = (string)btn.Tag;
            Uri fileUri = new Uri("Assets/" + imageName, UriKind.Relative);

            using (System.IO.Stream st = Application.GetResourceStream(fileUri).Stream)
            {
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(st);
                for (i = 0; i < bmp.Width; i++)
                {
                    Int32 j;
                    for (j = 0; j < bmp.Height; j++)
                    {
                        System.Drawing.Color oldColor = bmp.GetPixel(i, j);
                        // Integer division snaps blue to 0 or 128: a value of 0 to 127 gives 0,
                        // and 128 to 255 gives 128, so 200 becomes 128. Red and green are kept,
                        // and the three-argument FromArgb makes every pixel fully opaque.
                        bmp.SetPixel(i, j, System.Drawing.Color.FromArgb(oldColor.R
                                                                           , oldColor.G
                                                                           , oldColor.B / 128 * 128));
                    }
                }
                IntPtr ip = bmp.GetHbitmap();
                ImageBrush brush;
                brush = new ImageBrush();
                // The WPF image is built from the GDI handle, which is then released right after
                // the brush is assigned.
                brush.ImageSource = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                btn.Background = brush;
                DeleteObject(ip);
                bmp.Dispose();
            }
        }
        /// <summary>
        /// Restores the button's unmodified image from the same resource, undoing button_Enter_Sub
        /// on mouse leave or lost focus.
        /// </summary>
        private void button_Leave_Sub(object sender)
        {
            Button btn = (Button)sender;
            string imageName = (string)btn.Tag;
            Uri fileUri = new Uri("Assets/" + imageName, UriKind.Relative);

            using (System.IO.Stream st = Application.GetResourceStream(fileUri).Stream)
            {
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(st);
                IntPtr ip = bmp.GetHbitmap();
                ImageBrush brush;
                brush = new ImageBrush();
                brush.ImageSource = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                btn.Background = brush;
                DeleteObject(ip);
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Creates a 32-bit ARGB bitmap of the same pixel size and copies the source's raw pixels
        /// straight into its locked buffer. The buffer size passed is height times stride. A null
        /// source returns null.
        /// </summary>
        public static System.Drawing.Bitmap ToBitmap(BitmapSource bitmapSource)
        {
            if (bitmapSource == null) return null;
            var bitmap = new System.Drawing.Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmapSource.CopyPixels(Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// Maps combo index 0, 1 and 2 to SetMode 1, 2 and 3, and ignores -1 when nothing is
        /// selected. Mode 0, the file list, is never reached from this combo.
        /// </summary>
        private void cb_Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_Mode.SelectedIndex == -1) { return; }
            else
            {
                SetMode(cb_Mode.SelectedIndex + 1);
            }
        }

        /// <summary>
        /// Everything is hidden first, so each case only has to show its own panels and menus.
        /// </summary>
        private void SetMode(int i)
        {
            gd_Inp.Visibility = Visibility.Hidden;
            gd_Search.Visibility = Visibility.Hidden;

            LB1H.Visibility = Visibility.Hidden;
            LB2H.Visibility = Visibility.Hidden;
            LB3H.Visibility = Visibility.Hidden;
            gd_LB0.Visibility = Visibility.Hidden;

            LB1.Visibility = Visibility.Hidden;
            LB2.Visibility = Visibility.Hidden;
            LB3.Visibility = Visibility.Hidden;

            gd_LB2_Opt.Visibility = Visibility.Hidden;
            gd_LB3_Opt.Visibility = Visibility.Hidden;

            menu_Open.Visibility = Visibility.Hidden;
            menu_Save.Visibility = Visibility.Hidden;
            menu_Print.Visibility = Visibility.Hidden;
            menu_Excel.Visibility = Visibility.Hidden;
            menu_Search.Visibility = Visibility.Hidden;
            menu_History.Visibility = Visibility.Hidden;
            menu_Knou.Visibility = Visibility.Hidden;

            menu_Nextyear.Visibility = Visibility.Hidden;

            tb_Mode.Visibility = Visibility.Hidden;
            cb_Mode.Visibility = Visibility.Hidden;

            // gMode still holds the previous view here. Leaving the file list for any view calls
            // fileLoad(0), and going back to it with unsaved edits calls fileSave. Moving between
            // views 1 to 3 does neither.
            if ((gMode == 0) && (i != 0))
            {
                fileLoad(0);
            }
            if ((gMode != 0) && (i == 0) && (this.edFlag == 1))
            {
                fileSave();
            }

            switch (i)
            {
                case 0:
                    gd_LB0.Visibility = Visibility.Visible;
                    gMode = 0;
                    LB0.Focus();
                    if (LB0.SelectedIndex != -1)
                    {
                        LB0.ScrollIntoView(LB0.SelectedItem);
                    }
                    break;
                case 1:
                    LB1H.Visibility = Visibility.Visible;
                    LB1.Visibility = Visibility.Visible;
                    menu_Open.Visibility = Visibility.Visible;
                    if (this.edFlag == 1) { menu_Save.Visibility = Visibility.Visible; }
                    menu_Print.Visibility = Visibility.Visible;
                    menu_Excel.Visibility = Visibility.Visible;

                    menu_Search.Visibility = Visibility.Visible;
                    menu_History.Visibility = Visibility.Visible;
                    menu_Knou.Visibility = Visibility.Visible;

                    tb_Mode.Visibility = Visibility.Visible;
                    cb_Mode.Visibility = Visibility.Visible;
                    // A non-null LB1.Tag works as a one-shot request to scroll the selected
                    // journal row into view. It is cleared so later visits do not jump again.
                    if (LB1.Tag != null)
                    {
                        LB1.ScrollIntoView(LB1.SelectedItem);
                        LB1.Tag = null;
                    }
                    gd_Inp.Visibility = Visibility.Visible;
                    gMode = 1;
                    dp_Date.Focus();
                    break;
                case 2:
                    LB2H.Visibility = Visibility.Visible;
                    LB2.Visibility = Visibility.Visible;
                    gd_LB2_Opt.Visibility = Visibility.Visible;
                    menu_Open.Visibility = Visibility.Visible;
                    if (this.edFlag == 1) { menu_Save.Visibility = Visibility.Visible; }
                    menu_Print.Visibility = Visibility.Visible;
                    menu_Excel.Visibility = Visibility.Visible;

                    menu_Search.Visibility = Visibility.Visible;

                    tb_Mode.Visibility = Visibility.Visible;
                    cb_Mode.Visibility = Visibility.Visible;

                    gMode = 2;
                    // The ledger is rebuilt for the account selected in CB_Kamo and then scrolled
                    // to its last row.
                    SetMoto(this.CB_Kamo.SelectedIndex);
                    if (LB2.Items.Count > 0)
                    {
                        LB2.ScrollIntoView(LB2.Items[LB2.Items.Count - 1]);
                    }
                    
                    break;
                case 3:
                    LB3H.Visibility = Visibility.Visible;
                    LB3.Visibility = Visibility.Visible;
                    gd_LB3_Opt.Visibility = Visibility.Visible;
                    menu_Open.Visibility = Visibility.Visible;
                    if (this.edFlag == 1) { menu_Save.Visibility = Visibility.Visible; }
                    menu_Print.Visibility = Visibility.Visible;
                    menu_Excel.Visibility = Visibility.Visible;

                    menu_Search.Visibility = Visibility.Visible;

                    menu_Nextyear.Visibility = Visibility.Visible;

                    tb_Mode.Visibility = Visibility.Visible;
                    cb_Mode.Visibility = Visibility.Visible;

                    gMode = 3;
                    SetShisan();
                    break;
                // A value outside 0 to 3 leaves every panel hidden and gMode unchanged.
                default:
                    break;
            }

        }

        /// <summary>
        /// Fills the input fields from the clicked journal row, then passes the mouse event to
        /// LB1Item_ClipboardCopySet.
        /// </summary>
        private void LB1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LB1_SelectionChanged_Sub();
            LB1Item_ClipboardCopySet(e);
        }

        /// <summary>
        /// Splits the selected row into tab-separated fields: date, amount, debit account,
        /// description, credit account, an unused field, and tax category. Any field that does not
        /// parse throws.
        /// </summary>
        private void LB1_SelectionChanged_Sub()
        {
            string[] itemSplit;

            if (LB1.SelectedIndex == -1) { return; }
            itemSplit = GetLine_LB1(LB1.SelectedIndex).Split('\t');

            dp_Date.SelectedDate = DateTime.Parse(itemSplit[0]);
            // Thousands separators are removed before parsing, so "12,300" becomes 12300.
            tx_Kingaku.Text = long.Parse(itemSplit[1].Replace(",", "")).ToString();
            // The first two characters of the account text are used as the combo index. For
            // example, "05..." selects index 5, so the combo order must follow those numbers.
            cb_KamoR.SelectedIndex = int.Parse(itemSplit[2].Substring(0, 2));
            tx_Tekiyou.Text = itemSplit[3];
            cb_KamoS.SelectedIndex = int.Parse(itemSplit[4].Substring(0, 2));
            // A tax field of two full-width spaces marks an entry with no tax category and is
            // handled apart from real category names.
            if (itemSplit[6] == "　　") { cb_Zei.SelectedIndex = 0; }
            else { cb_Zei.SelectedItem = itemSplit[6]; }
        }
        /// <summary>
        /// Alt+Up opens the calendar. Alt makes e.Key read as System, so the day-step switch below
        /// does nothing in that case. Shift+Up and Shift+Down move by a month and return early.
        /// Plain Up and Down move by a day. AddMonths clamps to the month's end, so 31 January plus
        /// one month becomes the last day of February.
        /// </summary>
        private void dp_Date_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Up))
            {
                dp_Date.IsDropDownOpen = true;
            }

            if (dp_Date.SelectedDate == null) return;
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Up:
                        dp_Date.SelectedDate = dp_Date.SelectedDate.Value.AddMonths(-1);
                        break;
                    case System.Windows.Input.Key.Down:
                        dp_Date.SelectedDate = dp_Date.SelectedDate.Value.AddMonths(1);
                        break;
                    default: break;
                }
                return;
            }
            switch (e.Key)
            {
                case System.Windows.Input.Key.Up:
                    dp_Date.SelectedDate = dp_Date.SelectedDate.Value.AddDays(-1);
                    break;
                case System.Windows.Input.Key.Down:
                    dp_Date.SelectedDate = dp_Date.SelectedDate.Value.AddDays(1);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// The whole text is selected on focus so that typing replaces the old value.
        /// </summary>
        private void tx_Tekiyou_GotFocus(object sender, RoutedEventArgs e)
        {
            tx_Tekiyou.SelectAll();
        }

        private void tx_Kingaku_GotFocus(object sender, RoutedEventArgs e)
        {
            tx_Kingaku.SelectAll();
        }

        /// <summary>
        /// An amount of "*" switches to batch entry from the clipboard. Any other amount posts one
        /// entry through bu_Kityou_Click_Sub.
        /// </summary>
        private void bu_Kityou_Click(object sender, RoutedEventArgs e)
        {
            DateTime? dkep;
            string s;
            string[] m;
            int i;

            if (tx_Kingaku.Text == "*")
            {
                s = "";

                IDataObject d = Clipboard.GetDataObject();
                if (d.GetDataPresent(DataFormats.Text))
                {
                    s = (string)d.GetData(DataFormats.Text);
                }

                m = s.Split('\t');

                // Batch entry needs exactly twelve tab-separated fields. Any other count falls
                // back to a single posting.
                if (m.Length != 12)
                {
                    tx_Kingaku.Text = tx_Kingaku.Text.Replace("*", "");
                    bu_Kityou_Click_Sub();
                    return;
                }
                // cb_IncM is checked and cb_IncD cleared for the length of the loop, and the date
                // is saved so it can be restored afterwards.
                cb_IncD.IsChecked = false;
                cb_IncM.IsChecked = true;
                dkep = dp_Date.SelectedDate;
                for (i = 0; i < 12; i++)
                {
                    tx_Kingaku.Text = m[i];
                    // Only fields that parse as a 32-bit integer and are not "0" are posted. Any
                    // other field, such as "0", an empty cell, "1,000" or a value above the int
                    // range, goes to Add_incM instead. For example, the fields 500, 0, 700 lead to
                    // a posting, then Add_incM, then a posting.
                    if (int.TryParse(tx_Kingaku.Text, out _) && tx_Kingaku.Text != "0" && tx_Kingaku.Text != "")
                    {
                        bu_Kityou_Click_Sub();
                    }
                    else
                    {
                        Add_incM();
                    }
                }
                // The original date, the "*" marker and the unchecked cb_IncM are restored, so
                // another batch can be entered right away.
                dp_Date.SelectedDate = dkep;
                tx_Kingaku.Text = "*";
                cb_IncM.IsChecked = false;
                MessageBox.Show("まとめて記帳しました\n(借方)" + ((string)cb_KamoR.SelectedItem).Trim()
                                                    + " (貸方)" + ((string)cb_KamoS.SelectedItem).Trim());
                return;
            }
            bu_Kityou_Click_Sub();
            return;
        }
    }
}

/*
 * Builds the account-code combo boxes, the trial-balance list rows (LB3) and the cell copy from
 * them, plus the history window, the next-year carry-forward, printing, list search and the
 * account-settings OK button. LB3 rows are StackPanels of TextBlocks, written by SetLine_LB3 or
 * SetLine_LB3_B and read back as tab-joined text by GetLine_LB3, which the search, clipboard and
 * tax code all rely on. Next-year handling calls SetZenkuriNext to recompute the trial balance
 * over the whole period and copy closing balances into column 0 of kamoV, then saves. Printing
 * narrows the journal to a date range with GetKikanIdx, then lays rows out on A4 pages through
 * printRows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using cyvolio.Assets;

namespace cyvolio
{
    public partial class MainWindow : Window
    {
        #region 勘定科目
        /// <summary>
        /// 1：借方の科目（資産・費用など）　0：貸方の科目（負債・純資産・収益など）
        /// </summary>
        private int GetRedOrBlue(int k)
        {
            // Example: k=20 and k=90 give 0, while k=48, k=91 and k=19 give 1; every code not in
            // these ranges, including 95, counts as a credit-side account.
            if (k <= 19 || (48 <= k && k <= 57) || (60 <= k && k <= 89) || k == 91 || k == 93 || k == 94) return 1;
            return 0;
        }

        /// <summary>
        /// 勘定科目コンボの作成（SelectedIndex＝科目番号）
        /// </summary>
        private void ComboMake()
        {
            // Selections are clamped to 0 so that an empty combo (SelectedIndex -1) comes back
            // with its first entry selected after the rebuild.
            int r = Math.Max(cb_KamoR.SelectedIndex, 0);
            int s = Math.Max(cb_KamoS.SelectedIndex, 0);
            int k = Math.Max(CB_Kamo.SelectedIndex, 0);

            // 借方を先に空にし、最後に選ぶので、SetZ_RS は貸方が未選択のまま先へ進まない
            ComboBox[] cbs = { cb_KamoR, cb_KamoS, CB_Kamo };
            foreach (ComboBox cb in cbs)
            {
                cb.Items.Clear();
            }
            foreach (ComboBox cb in cbs)
            {
                // Items are added in account-number order with a two-digit prefix, so
                // SelectedIndex equals the account number; kamoName needs at least 97 entries.
                for (int i = 0; i < 97; i++)
                {
                    cb.Items.Add(i.ToString("00") + kamoName[i]);
                }
            }
            cb_KamoS.SelectedIndex = s;
            CB_Kamo.SelectedIndex = k;
            cb_KamoR.SelectedIndex = r;
        }
        #endregion

        #region 試算表の行
        private const double LB3W0 = 300;
        private const double LB3W1 = 120;

        /// <summary>
        /// タブ区切りの1行（"f0\tf1\tf2\tf3\tf4\t"）を列ごとの TextBlock に並べる
        /// </summary>
        private StackPanel SetLine_LB3(string str, double scale)
        {
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            // The input must end with a tab: the final empty piece after the last tab is dropped.
            // For example "a\tb\t" splits into three pieces and yields two columns.
            string[] s = str.Split('\t');
            for (int i = 0; i < s.Length - 1; i++)
            {
                TextBlock tb = new TextBlock();
                tb.Text = s[i];
                tb.FontSize = 12 * scale;
                // Column 0 is 300 wide and every later column 120, both multiplied by scale; the
                // click-to-column mapping in LB3Item_ClipboardCopySet uses the same constants
                // unscaled.
                tb.Width = (i == 0 ? LB3W0 : LB3W1) * scale;
                if (i > 0) tb.TextAlignment = TextAlignment.Right;
                sp.Children.Add(tb);
            }
            return sp;
        }

        /// <summary>
        /// 罫線の行：画面には線を引き、GetLine_LB3 には str を2つ並べた文字を返す
        /// </summary>
        private StackPanel SetLine_LB3_B(string str, double scale)
        {
            StackPanel sp = new StackPanel();
            TextBlock tb = new TextBlock();
            // The hidden TextBlock carries the text so that GetLine_LB3, search and the clipboard
            // still see something for a rule row; the Border is not a TextBlock and is ignored by
            // them.
            tb.Text = str + str;
            tb.Visibility = Visibility.Collapsed;
            sp.Children.Add(tb);
            Border bd = new Border();
            // Spans column 0 plus four 120-wide columns, 300 + 480 = 780 at scale 1.
            bd.Width = (LB3W0 + LB3W1 * 4) * scale;
            bd.Height = 1;
            bd.Margin = new Thickness(0, 6 * scale, 0, 6 * scale);
            bd.Background = Brushes.Gray;
            sp.Children.Add(bd);
            return sp;
        }

        private string GetLine_LB3(StackPanel sp)
        {
            string s = "";
            // Only TextBlock children are read, so a row from SetLine_LB3 with five columns comes
            // back in the same "f0\t...f4\t" form it was built from.
            foreach (TextBlock tb in sp.Children.OfType<TextBlock>())
            {
                s += tb.Text + "\t";
            }
            return s;
        }

        private void LB3_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LB3Item_ClipboardCopySet(e);
        }

        private void LB3Item_ClipboardCopy()
        {
            // Copies the cell text stored in the context menu's Tag by the last mouse-up on LB3.
            Clipboard.SetText(LB3.ContextMenu.Tag.ToString());
        }

        private void LB3Item_ClipboardCopySet(MouseButtonEventArgs e)
        {
            if (LB3.SelectedIndex == -1) return;
            // The column is chosen from the click's X position against the unscaled column widths:
            // X=350 is past 300, giving column 1; X=700 is past 660, giving column 4.
            int pos = (int)e.GetPosition(LB3).X;
            int Idx = 0;
            if (pos > LB3W0) Idx = 1;
            if (pos > LB3W0 + LB3W1) Idx = 2;
            if (pos > LB3W0 + LB3W1 * 2) Idx = 3;
            if (pos > LB3W0 + LB3W1 * 3) Idx = 4;
            string[] s = GetLine_LB3((StackPanel)LB3.SelectedItem).Split('\t');
            // A rule row splits into fewer pieces, so an index beyond the pieces yields an empty
            // string.
            string ctag = (Idx < s.Length) ? s[Idx] : "";

            // Unless the marker file exists in the app-data folder, thousands separators are
            // stripped from the numeric columns (1 to 4) so "1,234" is copied as "1234"; column 0
            // is copied unchanged.
            if (File.Exists(appdataPath + "\\kkai_clipboardAsItIs.txt") == false)
            {
                if (Idx > 0)
                {
                    ctag = ctag.Replace(",", "");
                }
            }

            LB3.ContextMenu.Tag = ctag;
        }
        #endregion

        #region 履歴
        private void Add_History(string str)
        {
            // Each history entry is appended with a carriage return as its separator.
            File.AppendAllText(appdataPath + "\\h.txt", str + "\r");
        }

        private void menu_History_Click(object sender, RoutedEventArgs e)
        {
            if (historyWindow == null)
            {
                historyWindow = new HistoryWindow(appdataPath + "\\h.txt");
                // Clearing the field when the window closes lets the next click create a fresh
                // window instead of touching a closed one.
                historyWindow.Closed += (s, a) => historyWindow = null;
                historyWindow.Show();
                return;
            }
            // An open window is refreshed and brought forward rather than duplicated.
            historyWindow.Refresh();
            if (historyWindow.WindowState == WindowState.Minimized) historyWindow.WindowState = WindowState.Normal;
            historyWindow.Activate();
        }
        #endregion

        #region 次年度
        private void menu_Nextyear_Click(object sender, RoutedEventArgs e)
        {
            // An existing next-year file is updated in place; otherwise the name panel is opened
            // in mode 2, which leads on to nyfileNew.
            if (nyFileName != "" && File.Exists(dataFolderPath + "\\" + nyFileName))
            {
                if (MessageBox.Show("次年度ファイル " + nyFileName + " の前期繰越を\r当期の残高で更新しますか？", "", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
                // The current year is saved and its balances computed before the target name
                // switches, so SetZenkuriNext reads this year's figures; a nonzero result from
                // fileLoad stops before anything is saved to the next-year file.
                fileSave();
                SetZenkuriNext();
                tb_trgFileName.Text = nyFileName;
                if (fileLoad(1) != 0) return;
                fileSave();
                GetDocLst(tb_trgFileName.Text);
                SetMode(0);
                MessageBox.Show(tb_trgFileName.Text + " の前期繰越を更新しました");
                return;
            }
            gd_Name_Open(2);
        }

        private void nyfileNew()
        {
            // FileNameCheck returns an empty string to cancel.
            string fn = FileNameCheck(tx_Name.Text + cb_NewYear.SelectedItem.ToString());
            if (fn == "") return;

            // 次年度ファイル名を記録して今年度を保存してから、前期繰越を書き換える
            nyFileName = fn;
            fileSave();
            SetZenkuriNext();

            // After the carry-forward the journal lists and the trial balance are emptied and the
            // history file deleted, so the save below writes the new file with the carried
            // balances, the account names and no entries.
            LB1.ItemsSource = new choboDataCollection();
            LB2.ItemsSource = new choboDataCollection();
            LB3.Items.Clear();
            nyFileName = "";
            tb_nyFileName.Text = "";
            if (File.Exists(appdataPath + "\\h.txt")) File.Delete(appdataPath + "\\h.txt");
            tb_trgFileName.Text = fn;
            fileSave();
            GetDocLst(fn);
        }

        /// <summary>
        /// 通期の残高を次年度の前期繰越として kamoV[i,0] に入れる
        /// </summary>
        private void SetZenkuriNext()
        {
            // A null end date makes SetShisan cover the whole period, so column 3 of kamoV holds
            // full-year balances.
            dp_Kikan3.SelectedDate = null;
            SetShisan();
            // Computed before column 0 is overwritten. Example: kamoV[39,3]=1000,
            // goukeiV[9,3]=200, kamoV[38,3]=50, kamoV[19,3]=30 give 1220.
            long k39 = kamoV[39, 3] + goukeiV[9, 3] + kamoV[38, 3] - kamoV[19, 3];
            for (int i = 0; i < 97; i++)
            {
                // Only accounts 0 to 39 and 95 carry a balance; every other account starts the new
                // year at 0.
                kamoV[i, 0] = (i <= 39 || i == 95) ? kamoV[i, 3] : 0;
            }
            // With hkFlag 1, accounts 19 and 38 are folded into 39 through k39 and start at zero.
            if (hkFlag == 1)
            {
                kamoV[39, 0] = k39;
                kamoV[19, 0] = 0;
                kamoV[38, 0] = 0;
            }
            if (hkFlag == 2) kamoV[95, 0] = goukeiV[12, 3];
        }
        #endregion

        #region 印刷
        private void menu_Print_Click(object sender, RoutedEventArgs e)
        {
            SetKikanDP(dp_PrintS, dp_PrintE, bu_PrintS, bu_PrintE);
            gd_Print.Visibility = Visibility.Visible;
            bu_PrintGo.Focus();
        }

        /// <summary>
        /// 印刷・CSVの期間を表示中の画面に合わせる（元帳・試算表は変更不可）
        /// </summary>
        private void SetKikanDP(DatePicker dpS, DatePicker dpE, Button buS, Button buE)
        {
            bool d = true;
            // Mode 1 leaves the dates editable and shows each clear button only when its date is
            // set; modes 2 and 3 copy the screen's period and lock the pickers. Any other mode
            // only enables them.
            switch (gMode)
            {
                case 1:
                    buS.Visibility = (dpS.SelectedDate == null) ? Visibility.Collapsed : Visibility.Visible;
                    buE.Visibility = (dpE.SelectedDate == null) ? Visibility.Collapsed : Visibility.Visible;
                    break;
                case 2:
                    d = false;
                    dpS.SelectedDate = dp_Kikan2.SelectedDate;
                    if (dp_Kikan2.SelectedDate == null) { dpE.SelectedDate = null; }
                    else { dpE.SelectedDate = DateTime.Parse(dp_Kikan2.Tag.ToString()); }
                    buS.Visibility = Visibility.Collapsed;
                    buE.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    d = false;
                    dpS.SelectedDate = null;
                    dpE.SelectedDate = dp_Kikan3.SelectedDate;
                    buS.Visibility = Visibility.Collapsed;
                    buE.Visibility = Visibility.Collapsed;
                    break;
            }
            dpS.IsEnabled = d;
            buS.IsEnabled = d;
            dpE.IsEnabled = d;
            buE.IsEnabled = d;
        }

        /// <summary>
        /// 仕訳帳の期間（dpS～dpE）に入る行の範囲 x1～x2
        /// </summary>
        private void GetKikanIdx(DatePicker dpS, DatePicker dpE, out int x1, out int x2)
        {
            choboDataCollection myData = (choboDataCollection)LB1.ItemsSource;
            string d1 = "";
            // A null start means row 0 and a null end means the last row; otherwise -1 marks "not
            // found yet".
            if (dpS.SelectedDate == null) { x1 = 0; }
            else { d1 = string.Format("{0:yyyy/MM/dd}", dpS.SelectedDate); x1 = -1; }
            string d2 = "";
            if (dpE.SelectedDate == null) { x2 = LB1.Items.Count - 1; }
            else { d2 = string.Format("{0:yyyy/MM/dd}", dpE.SelectedDate); x2 = -1; }
            if (d1 != "" || d2 != "")
            {
                for (int i = 0; i < LB1.Items.Count; i++)
                {
                    // Dates are compared as yyyy/MM/dd strings. x1 takes the first row on or after
                    // the start; x2 keeps being overwritten, ending at the last row on or before
                    // the end.
                    if (d1 != "" && string.Compare(myData[i].d0, d1) != -1 && x1 == -1) x1 = i;
                    if (d2 != "" && string.Compare(myData[i].d0, d2) != 1) x2 = i;
                }
            }
            if (x1 == -1) x1 = LB1.Items.Count;
            if (x2 == -1) x2 = LB1.Items.Count;
            // When the start lies after every row, x1 becomes Count and x2 is forced to Count too,
            // giving an empty range in printLB1.
            if (x1 > x2)
            {
                if (x1 == LB1.Items.Count) { x2 = LB1.Items.Count; }
                else { x2 = LB1.Items.Count - 1; }
            }
        }

        private void bu_PrintGo_Click(object sender, RoutedEventArgs e)
        {
            FixedDocument doc = new FixedDocument();
            // A4 is 210 x 297 mm converted at 96 units per inch, about 793.7 x 1122.5.
            doc.DocumentPaginator.PageSize = new Size(96 / 25.4 * 210, 96 / 25.4 * 297);   // A4
            switch (cb_Mode.SelectedIndex)
            {
                case 0: printLB1(doc); break;
                case 1: printLB2(doc); break;
                case 2: printLB3(doc); break;
            }
            // No pages means no rows in the chosen range, so nothing is sent to the printer.
            if (doc.Pages.Count == 0)
            {
                MessageBox.Show("印刷する行がありません");
                return;
            }
            // The printer is matched by full name among local and connected queues.
            PrintQueue pq = new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                                                  .FirstOrDefault(q => q.FullName == (string)cb_Printer.SelectedItem);
            if (pq == null)
            {
                MessageBox.Show("プリンターが見つかりません");
                return;
            }
            try
            {
                PrintQueue.CreateXpsDocumentWriter(pq).Write(doc);
            }
            catch
            {
                MessageBox.Show("印刷エラーです");
                return;
            }
            // On an error the panel stays open so the user can choose another printer.
            gd_Print.Visibility = Visibility.Collapsed;
        }

        private void bu_PrintClose_Click(object sender, RoutedEventArgs e)
        {
            gd_Print.Visibility = Visibility.Collapsed;
        }

        private void printLB1(FixedDocument doc)
        {
            choboDataCollection cc = (choboDataCollection)LB1.ItemsSource;
            GetKikanIdx(dp_PrintS, dp_PrintE, out int x1, out int x2);
            List<choboData> rows = new List<choboData>();
            // The i < Count guard keeps the loop inside the list when x1 or x2 equals Count.
            for (int i = x1; i <= x2 && i < LB1.Items.Count; i++)
            {
                rows.Add(cc[i]);
            }
            // Row 0 of the header list's source supplies the column-heading row drawn on every
            // page.
            printRows(doc, cb_Mode.SelectedItem.ToString(), LB1.ItemTemplate, ((choboDataCollection)LB1H.ItemsSource)[0], rows);
        }

        private void printLB2(FixedDocument doc)
        {
            List<choboData> rows = LB2.Items.Cast<choboData>().ToList();
            printRows(doc, cb_Mode.SelectedItem.ToString() + "　" + CB_Kamo.SelectedItem, LB2.ItemTemplate, ((choboDataCollection)LB2H.ItemsSource)[0], rows);
        }

        /// <summary>
        /// printLB3 と同じ体裁で、1ページ maxL 行ずつリストのテンプレート（0.7倍）で描く
        /// </summary>
        private void printRows(FixedDocument doc, string title, DataTemplate tmp, choboData head, List<choboData> rows)
        {
            // Rounds up: 45 rows with maxL 40 give two pages, the second holding rows 40 to 44;
            // zero rows give no pages.
            int n = (rows.Count + maxL - 1) / maxL;
            for (int t = 0; t < n; t++)
            {
                StackPanel psp = new StackPanel();
                psp.Margin = new Thickness(70, 30, 30, 30);
                // Column 0 holds the file name and column 3 the page number as "t/n".
                psp.Children.Add(SetLine_LB3(tb_trgFileName.Text + "\t\t\t" + (t + 1).ToString() + "/" + n.ToString() + "\t\t", 1));
                printTitle(title, psp);
                psp.Children.Add(printRow(tmp, head));
                printLine(psp);
                for (int i = t * maxL; i < rows.Count && i < (t + 1) * maxL; i++)
                {
                    psp.Children.Add(printRow(tmp, rows[i]));
                }
                printLine(psp);
                Canvas pCvs = new Canvas();
                pCvs.Margin = new Thickness(20, 0, 0, 0);
                pCvs.Children.Add(psp);
                FixedPage pg = new FixedPage();
                pg.Children.Add(pCvs);
                PageContent page = new PageContent();
                page.Child = pg;
                doc.Pages.Add(page);
            }
        }

        private ContentPresenter printRow(DataTemplate tmp, choboData cd)
        {
            ContentPresenter cp = new ContentPresenter();
            cp.Content = cd;
            cp.ContentTemplate = tmp;
            // The list template is drawn at 70% so it fits the printed width.
            cp.LayoutTransform = new ScaleTransform(0.7, 0.7);
            return cp;
        }
        #endregion

        #region 検索
        private void menu_Search_Click(object sender, RoutedEventArgs e)
        {
            gd_Search.Visibility = Visibility.Visible;
            tx_Search.Focus();
        }

        private void bu_SearchGo_Click(object sender, RoutedEventArgs e)
        {
            if (tx_Search.Text == "")
            {
                MessageBox.Show("検索する文字を入力してください");
                tx_Search.Focus();
                return;
            }
            ListBox lb = LB1;
            if (cb_Mode.SelectedIndex == 1) lb = LB2;
            if (cb_Mode.SelectedIndex == 2) lb = LB3;
            // The search starts after the current selection and wraps once. With 5 items and index
            // 3 selected it checks 4, 0, 1, 2, 3; with nothing selected (-1) it starts at 0.
            for (int n = 1; n <= lb.Items.Count; n++)
            {
                int i = (lb.SelectedIndex + n) % lb.Items.Count;
                string s;
                if (lb == LB1) s = GetLine_LB1(i);
                else if (lb == LB2) s = GetLine_LB2(i);
                else s = GetLine_LB3((StackPanel)LB3.Items[i]);
                if (s.Contains(tx_Search.Text))
                {
                    lb.SelectedIndex = i;
                    lb.ScrollIntoView(lb.SelectedItem);
                    return;
                }
            }
            MessageBox.Show("「" + tx_Search.Text + "」は見つかりませんでした");
        }

        private void bu_SearchClose_Click(object sender, RoutedEventArgs e)
        {
            gd_Search.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region 勘定科目の設定
        private void bu_OptionOK_Click(object sender, RoutedEventArgs e)
        {
            if (!long.TryParse(tx_Zenkuri.Text, out long z))
            {
                MessageBox.Show("前期繰越には整数を入力してください");
                tx_Zenkuri.Focus();
                return;
            }
            int k = int.Parse(tb_KamoNo.Text);
            // Compares against the values stored in the Tags by LB3_SelectionChanged. The number
            // is compared after parsing, so "0100" against a stored "100" counts as unchanged.
            if (tx_KamoName.Text != (string)tx_KamoName.Tag || z.ToString() != (string)tx_Zenkuri.Tag)
            {
                // The account number comes from tb_KamoNo, also set by LB3_SelectionChanged.
                kamoName[k] = tx_KamoName.Text;
                kamoV[k, 0] = z;
                edFlag = 1;
                menu_Save.Visibility = Visibility.Visible;
                // The combos are rebuilt to show the new name, and the trial balance is recomputed
                // with the new carry-forward.
                ComboMake();
                SetShisan();
            }
            GD_Visible(Visibility.Collapsed);
        }

        private void bu_OptionClose_Click(object sender, RoutedEventArgs e)
        {
            GD_Visible(Visibility.Collapsed);
        }
        #endregion
    }
}

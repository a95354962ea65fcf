/*
 * Records, edits and reorders journal rows in LB1 and builds a per-account ledger in LB2. Each LB1
 * row is a choboData: d0 is the yyyy/MM/dd date, d1 and d5 the amount, d2 and d4 the two account
 * items, d3 the memo and d6 the tax class. Rows are kept in date order by string comparison, and
 * every edit sets edFlag and shows the save menu. SetKInput validates the form and inserts or
 * replaces a row, SetZ_RS picks the tax class, and SetMoto derives the ledger with running
 * balances. GetLine_LB1 and GetLine_LB2 give tab-joined rows that other code splits by position.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;

namespace cyvolio
{
	public partial class MainWindow : Window
	{
		#region 記帳関連
		private void bu_Kityou_Click_Sub()
		{
			// Records the form as a new row. The date then advances by a day or a month according
			// to the checkboxes, even when SetKInput rejected the input.
			if (tb_trgFileName.Text == "") return;
			SetKInput(-1);
			Add_incD();
			Add_incM();
		}
		private void bu_Kityou_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (LB1.SelectedIndex == -1) return;
			if (dp_Date.SelectedDate == null) return;
			// Builds the selected row and the form contents in the same order: date, first
			// account, second account, memo, then amount with tax. Equal text means nothing
			// changed, and no dialog is shown.
			string[] s = GetLine_LB1(LB1.SelectedIndex).Split('\t');
			string mt = s[0] + "\r" + s[2] + "\r" + s[4] + "\r" + s[3] + "\r" + s[5] + " " + s[6];

			string ss, tt, mm;
			ss = dp_Date.SelectedDate.Value.ToString("yyyy/MM/dd");
			tt = tx_Kingaku.Text;
			long tl;
			if (!long.TryParse(tt, out tl)) return;
			tt = tl.ToString("#,0");
			mm = ss + "\r" + cb_KamoR.Text + "\r" + cb_KamoS.Text + "\r" + tx_Tekiyou.Text + "\r" + tt + " " + cb_Zei.Text;

			if (mt == mm) return;  //すでに同じになっている

			if (MessageBox.Show("選択されている行を修正しますか？\r" + "\r" + mt + "\r  ↓\r" + mm, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				// Passing the selected index makes SetKInput remove that row before inserting the
				// edited one. History is written only when that succeeds.
				if (SetKInput(LB1.SelectedIndex)) //同じ行を見つけて削除することからスタート
					Add_History("修正\r" + mt.Replace("\r", " ") + "\r" + mm.Replace("\r", " "));
			}
		}
		private void Add_incD()
		{
			if (dp_Date.SelectedDate == null) return;
			if (cb_IncD.IsChecked == true) dp_Date.SelectedDate = dp_Date.SelectedDate.Value.AddDays(1);
		}
		private void Add_incM()
		{
			if (dp_Date.SelectedDate == null) return;
			if (cb_IncM.IsChecked == true)
			{
				DateTime dd = dp_Date.SelectedDate.Value;	// 記帳欄の日付
				// A month-end date stays at month end, so the last day of a 28-day February moves
				// to the 31st of March. Any other day uses AddMonths, which clamps, so the 30th of
				// January becomes the last day of February.
				if (GetLastDayOfMonth(dd).Date == dd.Date)  // その日が月末だったら？
				{
					dd = dd.AddMonths(1);
					dd = GetLastDayOfMonth(dd);     // 月末を返す
					dp_Date.SelectedDate = dd;
				}
				else
				{
					dd = dd.AddMonths(1);					// 1カ月足して
					dp_Date.SelectedDate = dd;				// 記帳欄にセット
				}
			}
		}
		private DateTime GetLastDayOfMonth(DateTime theDay)
		{
			int LastDay = DateTime.DaysInMonth(theDay.Year, theDay.Month);
			return new DateTime(theDay.Year, theDay.Month, LastDay);
		}
		/// <summary>
		/// The day and month auto-advance options exclude each other; checking one clears the
		/// other.
		/// </summary>
		private void cb_IncM_Checked(object sender, RoutedEventArgs e)
		{
			if (cb_IncD.IsChecked == true) cb_IncD.IsChecked = false;
		}
		private void cb_IncD_Checked(object sender, RoutedEventArgs e)
		{
			if (cb_IncM.IsChecked == true) cb_IncM.IsChecked = false;
		}
		/// <summary>
		/// Returns false and leaves the list unchanged on any validation failure, or when the row
		/// would exactly duplicate another on the same date.
		/// </summary>
		private bool SetKInput(int KIdx)
		{
			/* KIdx：もとの編集データを削除する時の行 */

			string s = string.Format("{0:yyyy/MM/dd}", dp_Date.SelectedDate);
			string t = tx_Kingaku.Text;
			string kr = (string)cb_KamoR.SelectedItem;
			string ks = (string)cb_KamoS.SelectedItem;
			string m = tx_Tekiyou.Text;
			// An empty tax selection defaults to 外, which is stored as two full-width spaces.
			if (cb_Zei.SelectedItem == null) cb_Zei.SelectedItem = "外";
			string z = (string)cb_Zei.SelectedItem;
			if (z == "外" || z == "外　") z = "　　";   //全角スペースだった場合

			// Commas are stripped so an amount like 12,000 parses, and tabs are removed from the
			// memo because rows are compared as tab-separated text.
			t = t.Replace(",", "");
			m = m.Replace("\t", "");
			if (dp_Date.SelectedDate == null)
			{
				MessageBox.Show("日付を入力してください");
				dp_Date.Focus();
				return false;
			}
			if (t == "")
			{
				MessageBox.Show("金額を入力してください");
				tx_Kingaku.Focus();
				return false;
			}
			if (!long.TryParse(t, out _))
			{
				MessageBox.Show("金額欄に正しい金額を入力してください");
				tx_Kingaku.Focus();
				return false;
			}
			// Accounts are compared by list position, so choosing the same item on both sides is
			// refused.
			if (cb_KamoR.SelectedIndex == cb_KamoS.SelectedIndex)
			{
				MessageBox.Show("貸借の勘定科目が同じです");
				cb_KamoR.Focus();
				return false;
			}

			// CheckLine has exactly the GetLine_LB1 format, so a row with the same date and fields
			// compares equal as a string.
			string CheckLine = s + "\t" + long.Parse(t).ToString("#,0") + "\t" + kr  + "\t" + m + "\t" + ks + "\t" + long.Parse(t).ToString("#,0") + "\t" + z + "\t";									// 記帳しようとしている行

			choboDataCollection cc = (choboDataCollection)LB1.ItemsSource;
			choboData et = new choboData();
			et.d0 = s;
			et.d1 = long.Parse(t).ToString("#,0");
			et.d2 = kr;
			et.d3 = m;
			et.d4 = ks;
			et.d5 = long.Parse(t).ToString("#,0");
			et.d6 = z;
			et.d7 = "";

			int Idx;
			string Lin, LinDate;
			int IdxStop = -1;
			choboData org = null;	//日付を変えて修正する時に先に削除した行
			if (LB1.Items.Count > 0)
			{
				if (KIdx != -1)
				{
					Lin = GetLine_LB1(KIdx);
					LinDate = Lin.Substring(0, Lin.IndexOf("\t"));
					// Editing without a date change removes the old row and reinserts at the same
					// index, skipping the duplicate check. With a new date, the old row is removed
					// but kept in org so it can be restored if the edit proves a duplicate.
					if (s == LinDate)
					{
						cc.RemoveAt(KIdx);
						IdxStop = KIdx;						//同じ日付の行を削除したので、もとの編集を記帳する行
					}
					else
					{
						org = cc[KIdx];
						cc.RemoveAt(KIdx);		//先に不整合の行を削除して位置を変えておく
						IdxStop = -1;							  //最終行に挿入する
					}
				}
				else
				{
					IdxStop = -1;
				}

				if (IdxStop == -1)  //内容が特殊だったり、そもそも記帳から呼ばれている時など
				{
					// Scans back from the last row, since yyyy/MM/dd strings compare in date
					// order. The first same-date row met is that day's last, so the new row goes
					// after it, while the scan checks all that day's rows for a duplicate; the
					// first earlier date stops the scan. For example, days 5, 10, 10, 20 with a
					// new 10 give index 3. If every row is later, index 0 is used.
					for (Idx = LB1.Items.Count - 1; Idx >= 0; Idx--)
					{
						Lin = GetLine_LB1(Idx);
						LinDate = Lin.Substring(0, Lin.IndexOf("\t"));
						int Flag = string.Compare(s, LinDate);
						if (Flag == 0)
						{
							if (CheckLine == Lin)
							{
								MessageBox.Show("同じ日に全く同じ内容の記帳はできません");
								if (org != null) { cc.Insert(KIdx, org); LB1.SelectedIndex = KIdx; }	//先に削除した行を戻す
								return false;	//全く同じ
							}
							if (IdxStop == -1) IdxStop = Idx + 1;	//日付が同じ（その日の最後の行の後。同じ日の行はすべて比べる）
						}
						if (Flag > 0)
						{
							if (IdxStop == -1) IdxStop = Idx + 1;
							break;	//前の日付になった
						}
					}
				}
				if (IdxStop == -1)
				{
					IdxStop = 0;
				}
				cc.Insert(IdxStop, et);
				// Resetting ItemsSource makes the list redraw after the collection was changed in
				// place.
				LB1.ItemsSource = null; LB1.ItemsSource = cc;
				LB1.SelectedIndex = IdxStop;
				LB1.ScrollIntoView(LB1.SelectedItem);
			}
			else
			{
				// An empty journal simply gets the row appended.
				cc.Add(et);
				LB1.ItemsSource = null; LB1.ItemsSource = cc;
				LB1.SelectedIndex = LB1.Items.Count - 1;
				LB1.ScrollIntoView(LB1.SelectedItem);
			}
			edFlag = 1;
			menu_Save.Visibility = Visibility.Visible;
			dp_Date.Focus();
			return true;
		}
		private void cb_KamoR_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetZ_RS(0);
		}
		private void cb_KamoR_DropDownClosed(object sender, EventArgs e)
		{
			SetZ_RS(0);
		}
		private void cb_KamoS_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetZ_RS(1);
		}
		private void cb_KamoS_DropDownClosed(object sender, EventArgs e)
		{
			SetZ_RS(1);
		}
		/// <summary>
		/// Sets cb_Zei from the two selected accounts. Flag tells which side changed: 0 for
		/// cb_KamoR, 1 for cb_KamoS.
		/// </summary>
		private void SetZ_RS(int Flag)
		{
			if (cb_Zei.Items.Count < 1) return;
			if (cb_KamoR.SelectedItem == null) return;
			if (cb_KamoS.SelectedItem == null) return;
			int kl, kr;
			string strTmp = "";
			// The first two characters are the account code. Codes 40 to 49, 51 to 58 and 60 to
			// 89, or an item containing 貸倒引当金 after its first character, are class 1; all others
			// start at 0.
			kl = int.Parse(((string)cb_KamoR.SelectedItem).Substring(0, 2));
			kr = 0;
			if (40 <= kl && kl <= 47) kr = 1;
			if (kl == 48 || kl == 49) kr = 1;
			if (51 <= kl && kl <= 57) kr = 1;
			if (60 <= kl && kl <= 88) kr = 1;
			if (kl == 58) kr = 1;
			if (kl == 89) kr = 1;
			if (((string)cb_KamoR.SelectedItem).IndexOf("貸倒引当金") > 0) kr = 1;

			// The item's last character can override the class: a comma or apostrophe in either
			// width gives 99, ※ turns class 1 into 2, a sharp sign gives 4 and an ampersand gives
			// 3.
			strTmp = ((string)cb_KamoR.SelectedItem).Trim();
			strTmp = strTmp.Substring(strTmp.Length - 1, 1);
			if (strTmp == "’" || strTmp == "，" || strTmp == "'" || strTmp == ",") kr = 99;
			if (strTmp == "※" && kr == 1) kr = 2;
			if (strTmp == "＃" || strTmp == "#" || strTmp == "♯") kr = 4;
			if (strTmp == "＆" || strTmp == "&") kr = 3;

			int cl, cr;
			cl = int.Parse(((string)cb_KamoS.SelectedItem).Substring(0, 2));
			cr = 0;
			if (40 <= cl && cl <= 47) cr = 1;
			if (cl == 48 || cl == 49) cr = 1;
			if (51 <= cl && cl <= 57) cr = 1;
			if (60 <= cl && cl <= 88) cr = 1;
			if (cl == 58) cr = 1;
			if (cl == 89) cr = 1;
			if (((string)cb_KamoS.SelectedItem).IndexOf("貸倒引当金") > 0) cr = 1;

			strTmp = ((string)cb_KamoS.SelectedItem).Trim();
			strTmp = strTmp.Substring(strTmp.Length - 1, 1);
			if (strTmp == "’" || strTmp == "，" || strTmp == "'" || strTmp == ",") cr = 99;
			if (strTmp == "※" && cr == 1) cr = 2;
			if (strTmp == "＃" || strTmp == "#" || strTmp == "♯") cr = 4;
			if (strTmp == "＆" || strTmp == "&") cr = 3;

			// A 99 on either side forces 外. If exactly one side is class 0, the other side
			// decides; for example, codes 61 and 10 give 課税10. Otherwise the side named by Flag
			// decides, and two class-0 sides end as 外.
			if (kr == 99 || cr == 99)
			{
				cb_Zei.Text = "外";
				return; 
			}
			if (kr == 1 && cr == 0)
			{
				cb_Zei.Text = "課税10";
				return;
			}
			if (kr == 2 && cr == 0)
			{
				cb_Zei.Text = "課税 8";
				return;
			}
			if (kr == 3 && cr == 0)
			{
				cb_Zei.Text = "免税";
				return;
			}
			if (kr == 4 && cr == 0)
			{
				cb_Zei.Text = "非課税";
				return;
			}

			if (kr == 0 && cr == 1)
			{
				cb_Zei.Text = "課税10";
				return;
			}
			if (kr == 0 && cr == 2)
			{
				cb_Zei.Text = "課税 8";
				return;
			}
			if (kr == 0 && cr == 3)
			{
				cb_Zei.Text = "免税";
				return;
			}
			if (kr == 0 && cr == 4)
			{
				cb_Zei.Text = "非課税";
				return;
			}

			if (Flag == 0)
			{
				switch (kr)
				{
					case 1:
						cb_Zei.Text = "課税10";
						break;
					case 2:
						cb_Zei.Text = "課税 8";
						break;
					case 3:
						cb_Zei.Text = "免税";
						break;
					case 4:
						cb_Zei.Text = "非課税";
						break;
					default:
						cb_Zei.Text = "外";
						break;
				}
			}
			else
			{
				switch (cr)
				{
					case 1:
						cb_Zei.Text = "課税10";
						break;
					case 2:
						cb_Zei.Text = "課税 8";
						break;
					case 3:
						cb_Zei.Text = "免税";
						break;
					case 4:
						cb_Zei.Text = "非課税";
						break;
					default:
						cb_Zei.Text = "外";
						break;
				}
			}
		}
		#endregion

		#region 修正・削除
		private void ConTextLB1_Item_Click(object sender, RoutedEventArgs e)
		{
			// Context menu items are told apart by their Name.
			string s = ((MenuItem)sender).Name;
			switch (s)
			{
				case "Item11":
					lineDelete();
					break;
				case "Item12":
					lineUpDown(-1);
					break;
				case "Item13":
					lineUpDown(1);
					break;
				case "Item19":
					LB1Item_ClipboardCopy();
					break;
			}
		}
		private void lineDelete()
		{
			if ((LB1.SelectedIndex == -1)||(LB1.SelectedItem == null)) {
				MessageBox.Show("削除したい行を選択してから\rやり直してください");
				return;
			}
			string[] s = GetLine_LB1(LB1.SelectedIndex).Split('\t');
			string mt = s[0] + "\r" + s[2] + "\r" + s[4] + "\r" + s[3] + "\r" + s[5] + " " + s[6];

			// After confirmation the row is removed and logged to history with its fields on one
			// line.
			if (MessageBox.Show("削除しますか？" + "\r" + "\r" + mt, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				choboDataCollection cc = (choboDataCollection)LB1.ItemsSource;
				cc.RemoveAt(LB1.SelectedIndex);
				LB1.ItemsSource = null;
				LB1.ItemsSource = cc;
				edFlag = 1;
				menu_Save.Visibility = Visibility.Visible;
				Add_History("削除\r" + mt.Replace("\r", " "));
			}
		}
		private void lineUpDown(int Flag)
		{
			if (LB1.SelectedIndex == -1)
			{
				MessageBox.Show("移動したい行を選択してから\rやり直してください");
				return;
			}
			int l = LB1.SelectedIndex;
			// A move past either end does nothing, and rows only swap within one date, so the date
			// order holds.
			if (l + Flag < 0 || l + Flag >= LB1.Items.Count) return;
			string[] s = GetLine_LB1(l).Split('\t');
			string[] t = GetLine_LB1(l + Flag).Split('\t');
			if (s[0] != t[0])
			{
				MessageBox.Show("同じ日付内でのみ移動できます");
				return;
			}
			choboDataCollection cc = (choboDataCollection)LB1.ItemsSource;
			choboData et = cc[l];
			cc.RemoveAt(l);
			cc.Insert(l + Flag, et);

			LB1.ItemsSource = null;
			LB1.ItemsSource = cc;
			LB1.SelectedIndex = l + Flag;
			edFlag = 1;
			menu_Save.Visibility = Visibility.Visible;
		}

		private void LB1Item_ClipboardCopy()
		{
			// Copies the text that LB1Item_ClipboardCopySet stored in the menu's Tag when the list
			// was clicked.
			Clipboard.SetText(LB1.ContextMenu.Tag.ToString());
		}
		private void LB1Item_ClipboardCopySet(MouseButtonEventArgs e)
		{
			if (LB1.SelectedIndex == -1) return;
			// The click's x position picks a column by fixed pixel bounds; for example, x = 400
			// lies between 350 and 600 and selects index 3, the memo.
			int pos = (int)e.GetPosition(LB1).X;
			int Idx = -1;
			if (pos > 0) Idx = 0;
			if (pos > 90) Idx = 1;
			if (pos > 200) Idx = 2;
			if (pos > 350) Idx = 3;
			if (pos > 600) Idx = 4;
			if (pos > 750) Idx = 5;
			if (pos > 860) Idx = 6;
			string[] s = GetLine_LB1(LB1.SelectedIndex).Split('\t');
			string ctag = s[Idx];

			// The amounts at indices 1 and 5 lose their commas unless kkai_clipboardAsItIs.txt
			// exists in the app data folder.
			if (File.Exists(appdataPath + "\\kkai_clipboardAsItIs.txt") == false)
			{
				if (Idx == 1 || Idx == 5)
				{
					ctag = s[Idx].Replace(",", "");
				}
			}

			LB1.ContextMenu.Tag = ctag;
		}

		private string GetLine_LB1(int Index)
		{
			choboDataCollection CC = (choboDataCollection)LB1.ItemsSource;
			// Joins seven fields, each followed by a tab, so splitting on tab yields eight parts
			// with the last one empty.
			return CC[Index].d0 + "\t" + CC[Index].d1 + "\t" + CC[Index].d2 + "\t" + CC[Index].d3 + "\t" + CC[Index].d4 + "\t" + CC[Index].d5 + "\t" + CC[Index].d6 + "\t";
		}
		#endregion

		#region 元帳

		private void CB_Kamo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The ledger is rebuilt only while its options panel is visible. The list then scrolls
			// to its last row, the totals.
			if (gd_LB2_Opt.Visibility == Visibility.Collapsed) return;
			if (CB_Kamo.SelectedIndex == -1) return;
			SetMoto(CB_Kamo.SelectedIndex);
			if (LB2.Items.Count > 0) LB2.ScrollIntoView(LB2.Items[LB2.Items.Count - 1]);
		}
		private void dp_Kikan2_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			if (gd_LB2_Opt.Visibility == Visibility.Collapsed) return;
			if (LB1.Items.Count == 0)
			{
				Kikan2SetNothing();
				return;
			}
			if (dp_Kikan2.SelectedDate == null)
			{
				bu_Kikan2.Visibility = Visibility.Hidden;
				tb_Kikan2.Text = "期間：";
				SetMoto(CB_Kamo.SelectedIndex);
				return;
			}
			if (LB1.Items.Count < 1)
			{
				Kikan2SetNothing();
				return;
			}

			if (dp_Kikan2.SelectedDate != null)
			{
				string misMatch = "範囲外です。通期で表示します";
				choboDataCollection cc = (choboDataCollection)LB1.ItemsSource;
				// A start date before the first row or after the last shows a message and clears
				// the date. Clearing raises this handler again, which takes the null branch and
				// rebuilds the whole-period ledger.
				if (String.Compare(cc[0].d0, string.Format("{0:yyyy/MM/dd}", dp_Kikan2.SelectedDate)) == 1)
				{
					MessageBox.Show(misMatch);
					Kikan2SetNothing();
					return;
				}
				if (String.Compare(cc[LB1.Items.Count - 1].d0, string.Format("{0:yyyy/MM/dd}", dp_Kikan2.SelectedDate)) == -1)
				{
					MessageBox.Show(misMatch);
					Kikan2SetNothing();
					return;
				}
			}
			bu_Kikan2.Visibility = Visibility.Visible;
			tb_Kikan2.Text = "期間：～1カ月";
			SetMoto(CB_Kamo.SelectedIndex);
		}
		private void bu_Kikan2_Click(object sender, RoutedEventArgs e)
		{
			Kikan2SetNothing();
		}
		private void Kikan2SetNothing()
		{
			dp_Kikan2.SelectedDate = null;
			bu_Kikan2.Visibility = Visibility.Hidden;
			tb_Kikan2.Text = "期間：";
		}

		private void LB2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The first ledger row is the carried balance and the last is the totals, so neither
			// links to a journal row.
			if (LB2.SelectedIndex < 1 || LB2.SelectedIndex == LB2.Items.Count - 1) return;

			// Field 6 holds the 1-based journal row number that SetMoto wrote.
			if (!int.TryParse(GetLine_LB2(LB2.SelectedIndex).Split('\t')[6], out int num)) return;

			LB1.SelectedIndex = num - 1;
			LB1_SelectionChanged_Sub();
			LB1.Tag = (num - 1).ToString();
		}

		private void SetMoto(int k)
		{
			/* k：kamoolistのindex＝勘定科目という */
			string d, g, te, i, o;
			long z;
			long iz = 0, oz = 0;
			int jFlag;

			choboData et = new choboData();
			LB2.ItemsSource = new choboDataCollection();
			choboDataCollection cc = (choboDataCollection)LB2.ItemsSource;
			
			string dS = "";
			string dE = "";
			int idxS = -1;
			int idxE = -1;

			// A null SelectedDate formats as an empty string and means the whole journal.
			// Otherwise the range runs one month from the chosen date, for example from the 15th
			// to the 14th of the next month, and the end date is also kept in dp_Kikan2.Tag.
			if (dp_Kikan2.SelectedDate.ToString() == "")
			{
				dS = "";
				idxS = 0;
				dE = "";
				idxE = LB1.Items.Count - 1;
				dp_Kikan2.Tag = dE;
			}
			else
			{
				dS = string.Format("{0:yyyy/MM/dd}", dp_Kikan2.SelectedDate);
				idxS = -1;
				if (dp_Kikan2.SelectedDate != null)
				{
					DateTime t = dp_Kikan2.SelectedDate.Value;
					t = t.AddMonths(1);
					dE = string.Format("{0:yyyy/MM/dd}", t.AddDays(-1));
				}
				idxE = -1;
				dp_Kikan2.Tag = dE;
			}

			et = new choboData();
			if (dS != "" || dE != "")
			{
				choboDataCollection ccLB1 = (choboDataCollection)LB1.ItemsSource;
				// idxS becomes the first row dated on or after the start, and idxE the last row
				// dated on or before the end.
				for (int n = 0; n < LB1.Items.Count; n++)
				{
					et = ccLB1[n];
					if (dS != "" && String.Compare(et.d0, dS) != -1 && idxS == -1) idxS = n;
					if (dE != "" && String.Compare(et.d0, dE) != 1) idxE = n;
				}
			}

			// The balance starts from the account's opening value in kamoV column 0 and
			// accumulates over all rows. The carried row inserted at idxS therefore shows
			// everything before the range.
			z = kamoV[k, 0];
			if (LB1.Items.Count > 0)
			{
				for (int n = 0; n < LB1.Items.Count; n++)
				{
					jFlag = 0;
					if (n == idxS)
					{
						et = new choboData();
						et.d0 = "";
						et.d1 = "";
						et.d2 = "(前期より繰越)";
						if (idxS != 0) et.d2 = "(前月より繰越)";
						et.d3 = "";
						et.d4 = "";
						et.d5 = z.ToString("#,0");
						et.d6 = "";
						et.d7 = "";
						cc.Add(et);
					}
					string[] s = GetLine_LB1(n).Split('\t');
					// A row matches when either account's two-digit code equals k; if both match,
					// the second item wins.
					if (int.Parse(s[2].Substring(0, 2)) == k) jFlag = 23;
					if (int.Parse(s[4].Substring(0, 2)) == k) jFlag = 25;
					// 該当している全行抽出し、合計値と繰越金を計算するまで（該当してなければ、jFlag =0のまま）
					if (jFlag > 0)
					{
						d = s[0];       // 記帳日
						// A match on the first item puts the amount in g with the second item as
						// counterpart. A match on the second puts it in o with the first item as
						// counterpart.
						if (jFlag == 23)
						{
							te = s[4];
							g = s[1];
							o = "0";
						}
						else
						{
							te = s[2];
							g = "0";
							o = s[1];
						}
						i = s[3];	// 摘要

						// With a GetRedOrBlue result of 1, g adds and o subtracts: a balance of
						// 1,000 plus a 500 g row gives 1,500, then a 200 o row gives 1,300. Any
						// other result flips the signs.
						if (GetRedOrBlue(k) == 1)
						{
							z = z + long.Parse(g.Replace(",", "")) - long.Parse(o.Replace(",", ""));	// 繰越金	利用者側から見た科目のとき 
						}
						else
						{
							z = z - long.Parse(g.Replace(",", "")) + long.Parse(o.Replace(",", ""));    // 繰越金	記帳者側から見た科目のとき
						}
						// Only rows inside the range are listed and totalled, each keeping its
						// journal row number in d6 and its tax class in d7.
						if (idxS <= n && n <= idxE)
						{
							et = new choboData();
							et.d0 = d;
							et.d1 = te;
							et.d2 = i;
							et.d3 = g;
							et.d4 = o;
							et.d5 = z.ToString("#,0");
							et.d6 = (n + 1).ToString();
							et.d7 = s[6];
							cc.Add(et);
							iz += long.Parse(g.Replace(",", ""));
							oz += long.Parse(o.Replace(",", ""));
						}
					}
				}
				// The final row holds the g and o totals of the listed rows.
				et = new choboData();
				et.d0 = "";
				et.d1 = "";
				et.d2 = "";
				et.d3 = iz.ToString("#,0");
				et.d4 = oz.ToString("#,0");
				et.d5 = "";
				et.d6 = "";
				et.d7 = "";
				cc.Add(et);
			}
			else
			{
				// An empty journal still gets the opening-balance row and a zero totals row.
				et = new choboData();
				et.d0 = "";
				et.d1 = "";
				et.d2 = "(前期より繰越)";
				if (idxS != 0) et.d2 = "(前月より繰越)";
				et.d3 = "";
				et.d4 = "";
				et.d5 = z.ToString("#,0");
				et.d6 = "";
				et.d7 = "";
				cc.Add(et);

				et = new choboData();
				et.d0 = "";
				et.d1 = "";
				et.d2 = "";
				et.d3 = iz.ToString("#,0");
				et.d4 = oz.ToString("#,0");
				et.d5 = "";
				et.d6 = "";
				et.d7 = "";
				cc.Add(et);

			}
			LB2.ItemsSource = null;
			LB2.ItemsSource = cc;
		}
		private void ConTextLB2_Item_Click(object sender, RoutedEventArgs e)
		{
			string s = ((MenuItem)sender).Name;
			switch (s)
			{
				case "Item29":
					LB2Item_ClipboardCopy();
					break;
			}
		}
		private void LB2_MouseUp(object sender, MouseButtonEventArgs e)
		{
			LB2Item_ClipboardCopySet(e);
		}
		private void LB2Item_ClipboardCopy()
		{
			Clipboard.SetText(LB2.ContextMenu.Tag.ToString());
		}

		private void LB2Item_ClipboardCopySet(MouseButtonEventArgs e)
		{
			int pos = (int)e.GetPosition(LB2).X;
			int Idx = -1;
			// The ledger uses its own pixel bounds for eight columns; an x of 100 or less is the
			// date.
			if (pos <= 100) Idx = 0;
			if (pos > 100) Idx = 1;
			if (pos > 250) Idx = 2;
			if (pos > 500) Idx = 3;
			if (pos > 610) Idx = 4;
			if (pos > 720) Idx = 5;
			if (pos > 830) Idx = 6;
			if (pos > 890) Idx = 7;
			if (Idx == -1) return;
			string[] s = GetLine_LB2(LB2.SelectedIndex).Split('\t');
			string ctag = s[Idx];

			// The two amount columns and the balance, indices 3 to 5, lose their commas unless the
			// same as-is file exists.
			if (File.Exists(appdataPath + "\\kkai_clipboardAsItIs.txt") == false)
			{
				if (Idx == 3 || Idx == 4 || Idx == 5)
				{
					ctag = s[Idx].Replace(",", "");
				}
			}

			LB2.ContextMenu.Tag = ctag;
		}

		private string GetLine_LB2(int Index)
		{
			// With no selection, eight empty fields are returned so that splitting and indexing by
			// column still work.
			if (Index == -1)
			{
				return "\t\t\t\t\t\t\t";
			}
			choboDataCollection CC = (choboDataCollection)LB2.ItemsSource;
			return CC[Index].d0 + "\t" + CC[Index].d1 + "\t" + CC[Index].d2 + "\t" + CC[Index].d3 + "\t" + CC[Index].d4 + "\t" + CC[Index].d5 + "\t" + CC[Index].d6 + "\t" + CC[Index].d7 + "\t";
		}
		#endregion
	}
}

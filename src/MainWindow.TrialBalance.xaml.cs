/*
 * Rebuilds the trial-balance listing in LB3 from the journal rows in LB1. SetShisan resets the
 * running columns, posts each journal row's amount to its debit and credit accounts, and works out
 * each account's balance. It then rolls the accounts into group totals and a chain of result
 * totals, and writes the rows with INSERT_KAMO_LINE, INSERT_GOUKEI_LINE and INSERT_BORDER_LINE. It
 * uses the shared arrays kamoV and goukeiV, where column 0 is the opening amount, 1 debit, 2
 * credit and 3 balance. hkFlag picks which sections and headings appear.
 */
using Microsoft.Win32;
using System;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace cyvolio
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private void SetShisan()
        {
            //貸借対照表、収支計算書を作り出す。

            int i, ii, j, k;
            // Stays empty when no date is picked, so every LB1 row is posted; otherwise rows dated
            // after this cutoff are left out.
            string title = "";
            long tot;
            string borderLine = "-";


            if (dp_Kikan3.SelectedDate.ToString() == "")
            {
                title = "";
            }
            else
            {
                title = string.Format("{0:yyyy/MM/dd}", dp_Kikan3.SelectedDate);
            }



            // Only columns 1 to 3 are reset here, so column 0 keeps the opening amounts loaded
            // elsewhere, while every goukeiV column is rebuilt from scratch below.
            for (i = 0; i <= 96; i++)
            {
                for (j = 1; j <= 3; j++)
                {
                    kamoV[i, j] = 0;
                }
            }

            for (i = 0; i <= 12; i++)
            {
                for (j = 0; j <= 3; j++)
                {
                    goukeiV[i, j] = 0;
                }
            }


            LB3.Items.Clear();
            if (LB1.Items.Count > 0)
            {
                for (i = 0; i <= LB1.Items.Count - 1; i++)
                {
                    string[] strW = (GetLine_LB1(i)).Split('\t');

                    // The dates are compared as text, so they follow calendar order only in the
                    // zero-padded yyyy/MM/dd form. Reading stops at the first later row, so any
                    // rows after it are never posted.
                    if (title != "" && string.Compare(strW[0], title) == 1) break;
                    // The debit account number is the first two characters of field 2, and the
                    // credit account number is the first two characters of field 4. The amount in
                    // field 1 has its thousands commas removed, so "12,000" posts 12000.
                    ii = Int32.Parse(strW[2].Substring(0, 2));
                    k = Int32.Parse(strW[4].Substring(0, 2));

                    tot = Int64.Parse(strW[1].Replace(",", ""));

                    kamoV[ii, 1] = kamoV[ii, 1] + tot;//借方
                    kamoV[k, 2] = kamoV[k, 2] + tot;//貸方
                }
            }

            for (i = 0; i <= 95; i++)
            {
                // An account marked 1 grows with debits and the others grow with credits. For
                // opening 1000, debit 300 and credit 100, a marked account ends at 1200 and an
                // unmarked one at 800.
                if ((GetRedOrBlue(i)) == 1)
                {//赤色

                    kamoV[i, 3] = kamoV[i, 0] + kamoV[i, 1] - kamoV[i, 2];

                }
                else
                {

                    kamoV[i, 3] = kamoV[i, 0] - kamoV[i, 1] + kamoV[i, 2];
                }
            }

            //　資産の部   
            for (i = 0; i <= 1; i++)
            {
                for (j = 0; j <= 19; j++)
                {
                    // Total 0 sums accounts 0–19 and total 1 sums accounts 20–39.
                    goukeiV[i, 0] = goukeiV[i, 0] + kamoV[j + (i * 20), 0];
                    goukeiV[i, 1] = goukeiV[i, 1] + kamoV[j + (i * 20), 1];
                    goukeiV[i, 2] = goukeiV[i, 2] + kamoV[j + (i * 20), 2];
                    goukeiV[i, 3] = goukeiV[i, 3] + kamoV[j + (i * 20), 3];
                }
            }
            //　負債の部,純資産の部 
            for (i = 2; i <= 3; i++)
            {
                for (j = 40; j <= 47; j++)
                {

                    // For i = 2 this sums accounts 40–47, and for i = 3 it sums accounts 50–57.
                    goukeiV[i, 0] = goukeiV[i, 0] + kamoV[j + ((i - 2) * 10), 0];
                    goukeiV[i, 1] = goukeiV[i, 1] + kamoV[j + ((i - 2) * 10), 1];
                    goukeiV[i, 2] = goukeiV[i, 2] + kamoV[j + ((i - 2) * 10), 2];
                    goukeiV[i, 3] = goukeiV[i, 3] + kamoV[j + ((i - 2) * 10), 3];
                }
                //次年度繰越収支差額を集計からはずす。
                goukeiV[i, 0] = goukeiV[i, 0] - kamoV[48 + ((i - 2) * 10), 0] - kamoV[49 + ((i - 2) * 10), 0];
                // After rows 48–49 (or 58–59) are taken out, the debit and credit totals are kept
                // as absolute values, while the opening and balance columns keep their sign.
                goukeiV[i, 1] = Math.Abs(goukeiV[i, 1] - kamoV[48 + ((i - 2) * 10), 1] - kamoV[49 + ((i - 2) * 10), 1]);
                goukeiV[i, 2] = Math.Abs(goukeiV[i, 2] - kamoV[48 + ((i - 2) * 10), 2] - kamoV[49 + ((i - 2) * 10), 2]);
                goukeiV[i, 3] = goukeiV[i, 3] - kamoV[48 + ((i - 2) * 10), 3] - kamoV[49 + ((i - 2) * 10), 3];
            }

            //　収支合計
            for (j = 60; j <= 89; j++)
            {
                goukeiV[4, 0] = goukeiV[4, 0] + kamoV[j, 0];
                goukeiV[4, 1] = goukeiV[4, 1] + kamoV[j, 1];
                goukeiV[4, 2] = goukeiV[4, 2] + kamoV[j, 2];
                goukeiV[4, 3] = goukeiV[4, 3] + kamoV[j, 3];
            }

            // Each result total builds on the one before it. Totals 2 and 3 give 5, less the
            // income/expense total 4 gives 6, accounts 90–91 give 7, accounts 92–93 give 8, and
            // account 94 gives 9. Only columns 3 and 0 are chained.
            goukeiV[5, 3] = goukeiV[2, 3] - goukeiV[3, 3];
            goukeiV[6, 3] = goukeiV[5, 3] - goukeiV[4, 3];
            goukeiV[7, 3] = (goukeiV[6, 3] + kamoV[90, 3] - kamoV[91, 3]);
            goukeiV[8, 3] = (goukeiV[7, 3] + kamoV[92, 3] - kamoV[93, 3]);
            goukeiV[9, 3] = (goukeiV[8, 3] - kamoV[94, 3]);

            goukeiV[5, 0] = goukeiV[2, 0] - goukeiV[3, 0];
            goukeiV[6, 0] = goukeiV[5, 0] - goukeiV[4, 0];
            goukeiV[7, 0] = (goukeiV[6, 0] + kamoV[90, 0] - kamoV[91, 0]);
            goukeiV[8, 0] = (goukeiV[7, 0] + kamoV[92, 0] - kamoV[93, 0]);
            goukeiV[9, 0] = (goukeiV[8, 0] - kamoV[94, 0]);

            for (i = 5; i <= 9; i++)
            {
                // The sign of the balance puts the amount in one column only. For a balance of
                // -500, debit becomes 500 and credit stays 0, because these cells were zeroed
                // above.
                if ((goukeiV[i, 3]) < 0)
                {
                    goukeiV[i, 1] = (Math.Abs(goukeiV[i, 3]));
                }
                else
                {
                    goukeiV[i, 2] = (Math.Abs(goukeiV[i, 3]));
                }
            }

            // Total 11 copies result 9 so it can be shown on the balance-sheet side.
            goukeiV[11, 3] = goukeiV[9, 3];
            goukeiV[11, 1] = goukeiV[9, 1];
            goukeiV[11, 2] = goukeiV[9, 2];
            goukeiV[11, 0] = goukeiV[9, 0];

            // 資産のベースとなる次年度繰越収支差額を10番集計（10a）より移項する。

            goukeiV[1, 0] = goukeiV[1, 0] + goukeiV[11, 0] + kamoV[95, 0];
            // Total 1 takes in result 9 and account 95 using account 95's values before the hkFlag
            // == 0 step below changes them.
            goukeiV[1, 1] = goukeiV[1, 1] + goukeiV[11, 1] + kamoV[95, 1];
            goukeiV[1, 2] = goukeiV[1, 2] + goukeiV[11, 2] + kamoV[95, 2];
            goukeiV[1, 3] = goukeiV[1, 3] + goukeiV[11, 3] + kamoV[95, 3];

            //前期繰越正味財産残高を表示する。

            goukeiV[10, 0] = kamoV[95, 0];
            // Total 10 is captured here, before account 95 is changed, so it keeps the original
            // amounts.
            goukeiV[10, 1] = kamoV[95, 1];
            goukeiV[10, 2] = kamoV[95, 2];
            goukeiV[10, 3] = kamoV[95, 3];

            goukeiV[12, 0] = goukeiV[9, 0] + goukeiV[10, 0];
            goukeiV[12, 1] = goukeiV[9, 1] + goukeiV[10, 1];
            goukeiV[12, 2] = goukeiV[9, 2] + goukeiV[10, 2];
            goukeiV[12, 3] = goukeiV[9, 3] + goukeiV[10, 3];


            if (hkFlag == 0)
            {
                // Posts result 9 into account 95 and recomputes its balance as opening − debit +
                // credit. This happens after the totals above are built, so it changes only the
                // account 95 row that is shown.
                kamoV[95, 1] = kamoV[95, 1] + goukeiV[9, 1];
                kamoV[95, 2] = kamoV[95, 2] + goukeiV[9, 2];
                kamoV[95, 3] = kamoV[95, 0] - kamoV[95, 1] + kamoV[95, 2];
            }


            // Output order matters. Each total is written after the account rows it covers, and
            // borders separate the blocks.
            LB3.Items.Add(SetLine_LB3("【　貸　借　対　照　表　】\t\t\t\t\t", 1));

            for (i = 0; i <= 19; i++)
            {
                INSERT_KAMO_LINE(i);
            }

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);

            i = 0;
            INSERT_GOUKEI_LINE(i);

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);

            for (i = 20; i <= 39; i++)
            {
                INSERT_KAMO_LINE(i);
            }
            // Account 95 is listed even when its amounts are zero, except when hkFlag is 1.
            if (hkFlag != 1)
            {
                //資産の部の金融機関取引一式ゼロでも表示する。
                for (i = 95; i <= 95; i++)
                {
                    INSERT_KAMO_LINE(i);
                }
            }

            i = 11;
            INSERT_GOUKEI_LINE(i);

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            i = 1;
            INSERT_GOUKEI_LINE(i);

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            // The heading text of the second section depends on whether hkFlag is 2.
            if (hkFlag != 2)
            {
                LB3.Items.Add(SetLine_LB3("【　損　益　計　算　書　】\t\t\t\t\t", 1));
            }
            else
            {
                LB3.Items.Add(SetLine_LB3("【　活　動　計　算　書　】\t\t\t\t\t", 1));
            }

            //負債の部、収支の部
            for (i = 40; i <= 49; i++)
            {
                INSERT_KAMO_LINE(i);
            }

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            i = 2;
            INSERT_GOUKEI_LINE(i);

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            for (i = 50; i <= 59; i++)
            {
                INSERT_KAMO_LINE(i);
            }
            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            i = 3;
            INSERT_GOUKEI_LINE(i);

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);

            //活動成果の結果を表示  別区分は表示しない
            if (hkFlag != 2)
            {
                i = 5;
                INSERT_GOUKEI_LINE(i);
                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);
            }




            for (i = 60; i <= 89; i++)
            {
                INSERT_KAMO_LINE(i);
            }

            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            i = 4;
            INSERT_GOUKEI_LINE(i);
            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);


            i = 6;
            INSERT_GOUKEI_LINE(i);
            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);


            for (i = 90; i <= 91; i++)
            {
                INSERT_KAMO_LINE(i);
            }
            //ﾍﾞｰｽ線
            INSERT_BORDER_LINE(borderLine);
            // Accounts 90–94 and results 7 and 8 are listed only when hkFlag is 0. Result 9 is
            // listed in every case.
            if (hkFlag == 0)
            {
                i = 7;
                INSERT_GOUKEI_LINE(i);
                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);

                for (i = 92; i <= 93; i++)
                {
                    INSERT_KAMO_LINE(i);
                }
                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);
                i = 8;
                INSERT_GOUKEI_LINE(i);

                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);

                for (i = 94; i <= 94; i++)
                {
                    INSERT_KAMO_LINE(i);
                }
                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);

            }

            i = 9;
            INSERT_GOUKEI_LINE(i);

            // Only when hkFlag is 2 are total 10 (account 95's amounts) and total 12 (result 9
            // plus total 10) shown.
            if (hkFlag == 2)
            {

                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);

                i = 10;
                INSERT_GOUKEI_LINE(i);

                //ﾍﾞｰｽ線
                INSERT_BORDER_LINE(borderLine);

                //総額の表示
                i = 12;
                INSERT_GOUKEI_LINE(i);
            }


            // Runs after the listing is complete.
            SetSyouhizei();
        }



        /// <summary>
        /// Builds one account row indented by two full-width spaces, with a two-digit number and
        /// the name from kamoName. It is followed by four tab-separated amounts formatted with
        /// "#,0", so 1234567 shows as "1,234,567" and zero shows as "0".
        /// </summary>
        private void INSERT_KAMO_LINE(int i)
        {

            string str = "　　" + i.ToString("00") + kamoName[i] + "\t" + kamoV[i, 0].ToString("#,0") + "\t" + kamoV[i, 1].ToString("#,0") + "\t" + kamoV[i, 2].ToString("#,0") + "\t" + kamoV[i, 3].ToString("#,0") + "\t";
            LB3.Items.Add(SetLine_LB3(str, 1));
        }

        /// <summary>
        /// Builds a total row labelled from goukeiName with the same four-column layout as an
        /// account row.
        /// </summary>
        private void INSERT_GOUKEI_LINE(int i)
        {

            string str = goukeiName[i] + "\t" + goukeiV[i, 0].ToString("#,0") + "\t" + goukeiV[i, 1].ToString("#,0") + "\t" + goukeiV[i, 2].ToString("#,0") + "\t" + goukeiV[i, 3].ToString("#,0") + "\t";
            // When hkFlag is 0, total 11 leaves the opening column empty and shows "）" in place of
            // the balance.
            if ((i == 11) && (hkFlag == 0))
            {
                str = goukeiName[i] + "\t\t" + goukeiV[i, 1].ToString("#,0") + "\t" + goukeiV[i, 2].ToString("#,0") + "\t）\t";
            }
            LB3.Items.Add(SetLine_LB3(str, 1));
        }

        /// <summary>
        /// A border is added through SetLine_LB3_B rather than SetLine_LB3, which is used for the
        /// account and total rows.
        /// </summary>
        private void INSERT_BORDER_LINE(string str)
        {
            LB3.Items.Add(SetLine_LB3_B(str, 1));
        }
    }
}

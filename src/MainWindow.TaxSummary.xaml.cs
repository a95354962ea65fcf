/*
 * Builds a consumption-tax summary from the journal rows and appends it to the trial-balance list
 * (LB3), and handles the trial balance's end-date picker, its context menu and the choice of an
 * account row to edit. SetSyouhizei reads each journal row as tab-separated text from GetLine_LB1
 * and adds its amount into buckets of taxV chosen by the row's tax category and by its debit and
 * credit account codes. Nonzero buckets are then shown as LB3 rows through SetLine_LB3. The date
 * handler checks the chosen date against the first and last journal rows before calling SetShisan.
 * LB3_SelectionChanged fills the settings fields and stores their original values in Tags, which
 * bu_OptionOK_Click compares against to detect edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cyvolio
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 消費税計算（新規）
        /// </summary>
        private void SetSyouhizei()
        {
            // kari_btm and kari_etm hold the two-digit codes of the debit and credit accounts;
            // kari_sum, kari_cnt and kari_min_d collect the amount, the count and the first date
            // of rows that fit no bucket.
            int kari_btm, kari_etm;
            long kari_kgk, kari_sum = 0;
            int kari_cnt = 0;
            string kari_min_d = "";
            string clipTxt;
            string kikan;

            // A null nullable date prints as an empty string, so an empty kikan means no cutoff
            // and every row is read.
            if (dp_Kikan3.SelectedDate.ToString() == "")
            {
                kikan = "";
            }
            else
            {
                kikan = string.Format("{0:yyyy/MM/dd}", dp_Kikan3.SelectedDate);
            }

            // Every bucket is reset first, so repeated calls do not add up; indexes 0, 9 and 10
            // are never written below and stay 0.
            for (int z = 0; z < taxV.Length; z++)
                taxV[z] = 0;

            if (LB1.Items.Count > 0)
            {
                for (int i = 0; i < LB1.Items.Count; i++)
                {
                    // Field 0 is the date, 1 the amount with thousands separators, 2 and 4 the
                    // debit and credit accounts with their two-digit codes first, and 6 the tax
                    // category.
                    string[] item1 = GetLine_LB1(i).Split('\t');
                    if (kikan != "")
                    {
                        // The loop stops at the first row dated after the cutoff, skipping every
                        // later row, so the cutoff only works on date-ordered rows.
                        if (string.Compare(item1[0], kikan) == 1)
                            break;
                    }

                    // Account fields must begin with two digits, or int.Parse throws.
                    kari_btm = int.Parse(item1[2].Substring(0, 2));
                    kari_etm = int.Parse(item1[4].Substring(0, 2));

                    // An account text that contains 貸倒引当金 after its first character gets code -13,
                    // so it falls into the -13 branches below rather than any numeric range.
                    if (item1[2].IndexOf("貸倒引当金") > 0)
                        kari_btm = -13;
                    if (item1[4].IndexOf("貸倒引当金") > 0)
                        kari_etm = -13;

                    // Commas are removed before parsing, so "12,345" becomes 12345.
                    kari_kgk = long.Parse(item1[1].Replace(",", ""));
                    // sFlag is set to 1 by any category or account pair that matches no bucket.
                    int sFlag = 0;
                    switch (item1[6])
                    {
                        // These categories add the amount straight into one bucket whatever the
                        // accounts are.
                        case "課売":
                            taxV[31] = taxV[31] + kari_kgk;
                            break;
                        case "返売":
                            taxV[32] = taxV[32] + kari_kgk;
                            break;
                        case "課仕":
                            taxV[33] = taxV[33] + kari_kgk;
                            break;
                        case "返仕":
                            taxV[34] = taxV[34] + kari_kgk;
                            break;
                        case "免売":
                            taxV[21] = taxV[21] + kari_kgk;
                            break;
                        case "非売":
                            taxV[26] = taxV[26] + kari_kgk;
                            break;
                        case "貸倒":
                            taxV[35] = taxV[35] + kari_kgk;
                            break;
                        // The 10%, 8%, exempt, non-taxable and ＊ chains are alike and differ only
                        // in the bucket group: 10% uses 11 to 15, 8% uses 16 to 20, exempt 21 to
                        // 25, non-taxable 26 to 30 and ＊ 31 to 35. Within a group the offsets +0
                        // to +4 take sales, sales returns, purchases, purchase returns and bad
                        // debts, the same order as the display.
                        case "課税10":
                            // The first matching branch wins, and a side that adds on one account
                            // side subtracts on the other. Example: debit 89 with credit 40 stops
                            // at the credit 40 to 47 test and adds to 11 before the 89 test is
                            // reached; debit 89 with credit 20 adds to 15, and never to 13 through
                            // the wider 60 to 89 range below it.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[13] = taxV[13] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[13] = taxV[13] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[14] = taxV[14] + kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[14] = taxV[14] - kari_kgk;
                            else if ((kari_etm >= 40) && (kari_etm <= 47))
                                taxV[11] = taxV[11] + kari_kgk;
                            else if ((kari_btm >= 40) && (kari_btm <= 47))
                                taxV[11] = taxV[11] - kari_kgk;
                            else if ((kari_btm >= 48) && (kari_btm <= 49))
                                taxV[12] = taxV[12] + kari_kgk;
                            else if ((kari_etm >= 48) && (kari_etm <= 49))
                                taxV[12] = taxV[12] - kari_kgk;
                            else if ((kari_btm == 89) || (kari_btm == -13))
                                taxV[15] = taxV[15] + kari_kgk;
                            else if ((kari_etm == 89) || (kari_etm == -13))
                                taxV[15] = taxV[15] - kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[13] = taxV[13] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[13] = taxV[13] - kari_kgk;
                            else if ((kari_btm == 90) || (kari_btm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[11] = taxV[11] + kari_kgk;
                            else if ((kari_etm == 90) || (kari_etm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[11] = taxV[11] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[13] = taxV[13] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[13] = taxV[13] - kari_kgk;
                            else
                                sFlag = 1;
                            // The break ends the category; an amount left unmatched falls through
                            // to the sFlag totals below.
                            break;
                        // Same branch order as the 10% chain, writing into the 8% group, 16 to 20.
                        case "課税 8":
                            // Debit 50 to 57 adds and credit 50 to 57 subtracts the purchase
                            // bucket 18.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[18] = taxV[18] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[18] = taxV[18] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[19] = taxV[19] + kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[19] = taxV[19] - kari_kgk;
                            else if ((kari_etm >= 40) && (kari_etm <= 47))
                                taxV[16] = taxV[16] + kari_kgk;
                            else if ((kari_btm >= 40) && (kari_btm <= 47))
                                taxV[16] = taxV[16] - kari_kgk;
                            else if ((kari_btm >= 48) && (kari_btm <= 49))
                                taxV[17] = taxV[17] + kari_kgk;
                            else if ((kari_etm >= 48) && (kari_etm <= 49))
                                taxV[17] = taxV[17] - kari_kgk;
                            else if ((kari_btm == 89) || (kari_btm == -13))
                                taxV[20] = taxV[20] + kari_kgk;
                            else if ((kari_etm == 89) || (kari_etm == -13))
                                taxV[20] = taxV[20] - kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[18] = taxV[18] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[18] = taxV[18] - kari_kgk;
                            else if ((kari_btm == 90) || (kari_btm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[16] = taxV[16] + kari_kgk;
                            else if ((kari_etm == 90) || (kari_etm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[16] = taxV[16] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[18] = taxV[18] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[18] = taxV[18] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same branch order, writing into the exempt group, 21 to 25; bucket 21
                        // also receives the 免売 category above.
                        case "免税":
                            // Example: debit 60 with credit 10 skips every earlier test and adds
                            // to 23 through the 60 to 89 branch.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[23] = taxV[23] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[23] = taxV[23] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[24] = taxV[24] + kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[24] = taxV[24] - kari_kgk;
                            else if ((kari_etm >= 40) && (kari_etm <= 47))
                                taxV[21] = taxV[21] + kari_kgk;
                            else if ((kari_btm >= 40) && (kari_btm <= 47))
                                taxV[21] = taxV[21] - kari_kgk;
                            else if ((kari_btm >= 48) && (kari_btm <= 49))
                                taxV[22] = taxV[22] + kari_kgk;
                            else if ((kari_etm >= 48) && (kari_etm <= 49))
                                taxV[22] = taxV[22] - kari_kgk;
                            else if ((kari_btm == 89) || (kari_btm == -13))
                                taxV[25] = taxV[25] + kari_kgk;
                            else if ((kari_etm == 89) || (kari_etm == -13))
                                taxV[25] = taxV[25] - kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[23] = taxV[23] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[23] = taxV[23] - kari_kgk;
                            else if ((kari_btm == 90) || (kari_btm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[21] = taxV[21] + kari_kgk;
                            else if ((kari_etm == 90) || (kari_etm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[21] = taxV[21] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[23] = taxV[23] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[23] = taxV[23] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same branch order, writing into the non-taxable group, 26 to 30; bucket
                        // 26 also receives the 非売 category above.
                        case "非課税":
                            // Example: debit 10 with credit 58 adds to 29, the purchase-return
                            // bucket.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[28] = taxV[28] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[28] = taxV[28] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[29] = taxV[29] + kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[29] = taxV[29] - kari_kgk;
                            else if ((kari_etm >= 40) && (kari_etm <= 47))
                                taxV[26] = taxV[26] + kari_kgk;
                            else if ((kari_btm >= 40) && (kari_btm <= 47))
                                taxV[26] = taxV[26] - kari_kgk;
                            else if ((kari_btm >= 48) && (kari_btm <= 49))
                                taxV[27] = taxV[27] + kari_kgk;
                            else if ((kari_etm >= 48) && (kari_etm <= 49))
                                taxV[27] = taxV[27] - kari_kgk;
                            else if ((kari_btm == 89) || (kari_btm == -13))
                                taxV[30] = taxV[30] + kari_kgk;
                            else if ((kari_etm == 89) || (kari_etm == -13))
                                taxV[30] = taxV[30] - kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[28] = taxV[28] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[28] = taxV[28] - kari_kgk;
                            else if ((kari_btm == 90) || (kari_btm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[26] = taxV[26] + kari_kgk;
                            else if ((kari_etm == 90) || (kari_etm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[26] = taxV[26] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[28] = taxV[28] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[28] = taxV[28] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same branch order, writing into 31 to 35, the buckets that the 課売, 返売,
                        // 課仕, 返仕 and 貸倒 categories also fill.
                        case "＊":
                            // Example: debit 92 with credit 10 reaches the 90/92 test and adds to
                            // 31.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[33] = taxV[33] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[33] = taxV[33] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[34] = taxV[34] + kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[34] = taxV[34] - kari_kgk;
                            else if ((kari_etm >= 40) && (kari_etm <= 47))
                                taxV[31] = taxV[31] + kari_kgk;
                            else if ((kari_btm >= 40) && (kari_btm <= 47))
                                taxV[31] = taxV[31] - kari_kgk;
                            else if ((kari_btm >= 48) && (kari_btm <= 49))
                                taxV[32] = taxV[32] + kari_kgk;
                            else if ((kari_etm >= 48) && (kari_etm <= 49))
                                taxV[32] = taxV[32] - kari_kgk;
                            else if ((kari_btm == 89) || (kari_btm == -13))
                                taxV[35] = taxV[35] + kari_kgk;
                            else if ((kari_etm == 89) || (kari_etm == -13))
                                taxV[35] = taxV[35] - kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[33] = taxV[33] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89)) //貸倒損失,貸倒引当金戻入,貸倒引当金繰入を除いています
                                taxV[33] = taxV[33] - kari_kgk;
                            else if ((kari_btm == 90) || (kari_btm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[31] = taxV[31] + kari_kgk;
                            else if ((kari_etm == 90) || (kari_etm == 92)) //受取利息,配当金 (有料老人ホーム負担金を含めています)
                                taxV[31] = taxV[31] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[33] = taxV[33] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[33] = taxV[33] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // The 課仕 percentage categories put every matching amount into one bucket
                        // each, from 1 to 8. Debit accounts add and credit accounts subtract,
                        // except 58 to 59, where the credit side adds and the debit side
                        // subtracts. They have no 40 to 49 or 90/92 branches, and 89 falls inside
                        // the 60 to 89 range.
                        case "課仕10(80%)":
                            // Example: debit 70 with credit 10 adds to 1; debit 10 with credit 45
                            // matches nothing and goes to the sFlag totals.
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[1] = taxV[1] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[1] = taxV[1] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[1] = taxV[1] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[1] = taxV[1] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[1] = taxV[1] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[1] = taxV[1] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[1] = taxV[1] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[1] = taxV[1] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules as the 10%(80%) case, writing into bucket 2.
                        case "課仕 8(80%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[2] = taxV[2] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[2] = taxV[2] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[2] = taxV[2] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[2] = taxV[2] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[2] = taxV[2] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[2] = taxV[2] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[2] = taxV[2] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[2] = taxV[2] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 3.
                        case "課仕10(70%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[3] = taxV[3] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[3] = taxV[3] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[3] = taxV[3] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[3] = taxV[3] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[3] = taxV[3] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[3] = taxV[3] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[3] = taxV[3] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[3] = taxV[3] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 4.
                        case "課仕 8(70%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[4] = taxV[4] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[4] = taxV[4] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[4] = taxV[4] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[4] = taxV[4] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[4] = taxV[4] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[4] = taxV[4] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[4] = taxV[4] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[4] = taxV[4] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 5.
                        case "課仕10(50%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[5] = taxV[5] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[5] = taxV[5] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[5] = taxV[5] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[5] = taxV[5] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[5] = taxV[5] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[5] = taxV[5] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[5] = taxV[5] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[5] = taxV[5] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 6.
                        case "課仕 8(50%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[6] = taxV[6] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[6] = taxV[6] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[6] = taxV[6] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[6] = taxV[6] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[6] = taxV[6] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[6] = taxV[6] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[6] = taxV[6] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[6] = taxV[6] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 7.
                        case "課仕10(30%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[7] = taxV[7] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[7] = taxV[7] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[7] = taxV[7] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[7] = taxV[7] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[7] = taxV[7] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[7] = taxV[7] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[7] = taxV[7] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[7] = taxV[7] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Same rules, writing into bucket 8.
                        case "課仕 8(30%)":
                            if ((kari_btm >= 50) && (kari_btm <= 57))
                                taxV[8] = taxV[8] + kari_kgk;
                            else if ((kari_etm >= 50) && (kari_etm <= 57))
                                taxV[8] = taxV[8] - kari_kgk;
                            else if ((kari_etm >= 58) && (kari_etm <= 59))
                                taxV[8] = taxV[8] - kari_kgk;
                            else if ((kari_btm >= 58) && (kari_btm <= 59))
                                taxV[8] = taxV[8] + kari_kgk;
                            else if ((kari_btm >= 60) && (kari_btm <= 89))
                                taxV[8] = taxV[8] + kari_kgk;
                            else if ((kari_etm >= 60) && (kari_etm <= 89))
                                taxV[8] = taxV[8] - kari_kgk;
                            else if ((kari_btm == 91) || (kari_btm == 93)) //借地権賃借料,高少地賃借料
                                taxV[8] = taxV[8] + kari_kgk;
                            else if ((kari_etm == 91) || (kari_etm == 93)) //借地権賃借料,高少地賃借料
                                taxV[8] = taxV[8] - kari_kgk;
                            else
                                sFlag = 1;
                            break;
                        // Rows with any other category text, including an empty one, are counted
                        // as unclassified.
                        default:
                            sFlag = 1;
                            break;
                    }
                    // Unclassified rows add their amount to kari_sum and are counted; kari_min_d
                    // keeps the date of the first such row met.
                    if (sFlag > 0)
                    {
                        kari_sum = kari_sum + kari_kgk;
                        kari_cnt++;
                        if (kari_min_d == "")
                            kari_min_d = item1[0];
                    }
                }
            }

            #region "画面表示" --------------------
            INSERT_BORDER_LINE("-");
            // Header row: five trailing tabs give six pieces, so SetLine_LB3 draws five columns
            // with the title in column 0.
            LB3.Items.Add(SetLine_LB3("【　消費税関係計算書　】" + "\t\t\t\t\t", 1));

            // Each label is followed by four tabs, which puts the amount in column 4; buckets
            // equal to 0 are skipped, while negative totals are shown with a minus sign.
            if (taxV[11] != 0)
                LB3.Items.Add(SetLine_LB3("課税10%売上高\t\t\t\t" + taxV[11].ToString("#,0") + "\t", 1));
            if (taxV[16] != 0)
                LB3.Items.Add(SetLine_LB3("課税 8%売上高\t\t\t\t" + taxV[16].ToString("#,0") + "\t", 1));
            if (taxV[21] != 0)
                LB3.Items.Add(SetLine_LB3("免税売上高\t\t\t\t" + taxV[21].ToString("#,0") + "\t", 1));
            if (taxV[26] != 0)
                LB3.Items.Add(SetLine_LB3("非課税売上高\t\t\t\t" + taxV[26].ToString("#,0") + "\t", 1));
            if (taxV[31] != 0)
                LB3.Items.Add(SetLine_LB3("＊売上高\t\t\t\t" + taxV[31].ToString("#,0") + "\t", 1));

            // The returns block lists the +1 buckets of each group.
            if (taxV[12] != 0)
                LB3.Items.Add(SetLine_LB3("課税10%売上の返還等の額\t\t\t\t" + taxV[12].ToString("#,0") + "\t", 1));
            if (taxV[17] != 0)
                LB3.Items.Add(SetLine_LB3("課税 8%売上の返還等の額\t\t\t\t" + taxV[17].ToString("#,0") + "\t", 1));
            if (taxV[22] != 0)
                LB3.Items.Add(SetLine_LB3("免税売上の返還等の額\t\t\t\t" + taxV[22].ToString("#,0") + "\t", 1));
            if (taxV[27] != 0)
                LB3.Items.Add(SetLine_LB3("非課税売上の返還等の額\t\t\t\t" + taxV[27].ToString("#,0") + "\t", 1));
            if (taxV[32] != 0)
                LB3.Items.Add(SetLine_LB3("＊売上の返還等の額\t\t\t\t" + taxV[32].ToString("#,0") + "\t", 1));

            // The purchases block lists the +2 buckets of each group.
            if (taxV[13] != 0)
                LB3.Items.Add(SetLine_LB3("課税10%仕入の金額\t\t\t\t" + taxV[13].ToString("#,0") + "\t", 1));
            if (taxV[18] != 0)
                LB3.Items.Add(SetLine_LB3("課税 8%仕入の金額\t\t\t\t" + taxV[18].ToString("#,0") + "\t", 1));
            if (taxV[23] != 0)
                LB3.Items.Add(SetLine_LB3("免税仕入の金額\t\t\t\t" + taxV[23].ToString("#,0") + "\t", 1));
            if (taxV[28] != 0)
                LB3.Items.Add(SetLine_LB3("非課税仕入の金額\t\t\t\t" + taxV[28].ToString("#,0") + "\t", 1));
            if (taxV[33] != 0)
                LB3.Items.Add(SetLine_LB3("＊仕入の金額\t\t\t\t" + taxV[33].ToString("#,0") + "\t", 1));

            // The purchase-returns block lists the +3 buckets of each group.
            if (taxV[14] != 0)
                LB3.Items.Add(SetLine_LB3("課税10%仕入の返還等の額\t\t\t\t" + taxV[14].ToString("#,0") + "\t", 1));
            if (taxV[19] != 0)
                LB3.Items.Add(SetLine_LB3("課税 8%仕入の返還等の額\t\t\t\t" + taxV[19].ToString("#,0") + "\t", 1));
            if (taxV[24] != 0)
                LB3.Items.Add(SetLine_LB3("免税仕入の返還等の額\t\t\t\t" + taxV[24].ToString("#,0") + "\t", 1));
            if (taxV[29] != 0)
                LB3.Items.Add(SetLine_LB3("非課税仕入の返還等の額\t\t\t\t" + taxV[29].ToString("#,0") + "\t", 1));
            if (taxV[34] != 0)
                LB3.Items.Add(SetLine_LB3("＊仕入の返還等の額\t\t\t\t" + taxV[34].ToString("#,0") + "\t", 1));

            // The bad-debt block lists the +4 buckets of each group.
            if (taxV[15] != 0)
                LB3.Items.Add(SetLine_LB3("課税10%貸倒処理した金額\t\t\t\t" + taxV[15].ToString("#,0") + "\t", 1));
            if (taxV[20] != 0)
                LB3.Items.Add(SetLine_LB3("課税 8%貸倒処理した金額\t\t\t\t" + taxV[20].ToString("#,0") + "\t", 1));
            if (taxV[25] != 0)
                LB3.Items.Add(SetLine_LB3("免税貸倒処理した金額\t\t\t\t" + taxV[25].ToString("#,0") + "\t", 1));
            if (taxV[30] != 0)
                LB3.Items.Add(SetLine_LB3("非課税貸倒処理した金額\t\t\t\t" + taxV[30].ToString("#,0") + "\t", 1));
            if (taxV[35] != 0)
                LB3.Items.Add(SetLine_LB3("＊貸倒処理した金額\t\t\t\t" + taxV[35].ToString("#,0") + "\t", 1));


            // The percentage-purchase buckets 1 to 8 come last, each split into 10% and 8% lines.
            if (taxV[1] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(80%)の金額 10%\t\t\t\t" + taxV[1].ToString("#,0") + "\t", 1));
            if (taxV[2] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(80%)の金額  8%\t\t\t\t" + taxV[2].ToString("#,0") + "\t", 1));
            if (taxV[3] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(70%)の金額 10%\t\t\t\t" + taxV[3].ToString("#,0") + "\t", 1));
            if (taxV[4] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(70%)の金額  8%\t\t\t\t" + taxV[4].ToString("#,0") + "\t", 1));
            if (taxV[5] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(50%)の金額 10%\t\t\t\t" + taxV[5].ToString("#,0") + "\t", 1));
            if (taxV[6] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(50%)の金額  8%\t\t\t\t" + taxV[6].ToString("#,0") + "\t", 1));
            if (taxV[7] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(30%)の金額 10%\t\t\t\t" + taxV[7].ToString("#,0") + "\t", 1));
            if (taxV[8] != 0)
                LB3.Items.Add(SetLine_LB3("課税仕入(30%)の金額  8%\t\t\t\t" + taxV[8].ToString("#,0") + "\t", 1));

            // If every bucket was zero, the last LB3 row is still the header, so its column 0 is
            // compared with the title to add the "no entries" line.
            clipTxt = GetLine_LB3((StackPanel)LB3.Items[LB3.Items.Count - 1]).Split('\t')[0];
            if (clipTxt == "【　消費税関係計算書　】")
            {
                LB3.Items.Add(SetLine_LB3("　税区分された記帳がありません" + "\t\t\t\t\t", 1));
            }
            #endregion ----------
        }

        #region "期間指定" -----

        /// <summary>
        /// 期間指定
        /// </summary>
        private void dp_Kikan3_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime? d0;
            string ngMsg = "範囲外です。通期で表示します";

            // The handler does nothing while the trial-balance options panel is hidden.
            if (gd_LB3_Opt.Visibility == Visibility.Collapsed)
                return;

            // With no journal rows there is no range to check, so the date is cleared and the
            // full-period trial balance shown.
            if (LB1.Items.Count == 0)
            {
                // Clearing the date raises this handler again, which then takes the null path and
                // runs SetShisan as well.
                dp_Kikan3.SelectedDate = null;
                bu_Kikan3.Visibility = System.Windows.Visibility.Hidden;
                SetShisan();
                return;
            }

            d0 = dp_Kikan3.SelectedDate;
            if (d0 == null)
            {
                bu_Kikan3.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // The first and last journal rows are taken as the bounds of the allowed dates.
                choboData cd0 = ((choboDataCollection)LB1.ItemsSource)[0];

                choboDataCollection dcol = (choboDataCollection)LB1.ItemsSource;
                // A date before the first row's date, compared as yyyy/MM/dd strings, is rejected
                // and the display falls back to the full period.
                if (string.Compare(cd0.d0, string.Format("{0:yyyy/MM/dd}", dp_Kikan3.SelectedDate)) == 1)
                {
                    MessageBox.Show(ngMsg);
                    dp_Kikan3.SelectedDate = null;
                    bu_Kikan3.Visibility = System.Windows.Visibility.Hidden;
                    SetShisan();
                    return;
                }
                // A date after the last row's date is rejected in the same way.
                if (string.Compare(dcol[LB1.Items.Count - 1].d0, string.Format("{0:yyyy/MM/dd}", dp_Kikan3.SelectedDate)) == -1)
                {
                    MessageBox.Show(ngMsg);
                    dp_Kikan3.SelectedDate = null;
                    bu_Kikan3.Visibility = System.Windows.Visibility.Hidden;
                    SetShisan();
                    return;
                }

                // The clear button appears only while a valid end date is set.
                bu_Kikan3.Visibility = System.Windows.Visibility.Visible;
            }
            SetShisan();
        }

        /// <summary>
        /// Clearing the date runs the change handler above, which hides this button and recomputes.
        /// </summary>
        private void bu_Kikan3_Click(object sender, RoutedEventArgs e)
        {
            dp_Kikan3.SelectedDate = null;
        }

        #endregion ----------


        /// <summary>
        /// Menu items are told apart by their Name: Item30 opens the account settings and Item39
        /// copies the cell chosen by the last click.
        /// </summary>
        private void ConTextLB3_Item_Click(object sender, RoutedEventArgs e)
        {
            string s;
            s = ((MenuItem)sender).Name;

            if (s == "Item30")
                gd_Option_Open();

            if (s == "Item39")
                LB3Item_ClipboardCopy();
        }

        /// <summary>
        /// 勘定科目変更
        /// </summary>
        private void LB3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string kBdr = "";   //借貸
            Color c;

            // Account rows are recognised by column 0 starting with two full-width spaces followed
            // by a two-digit code; other rows leave the settings fields as they were.
            if (LB3.SelectedIndex == -1)
                return;

            string[] forMsg = GetLine_LB3((StackPanel)LB3.SelectedItem).Split('\t');
            if (forMsg[0].Substring(0, 2) != "　　")
                return;

            kBdr = forMsg[0].Substring(2, 2);
            if (!int.TryParse(kBdr, out int k))
                return;

            if (GetRedOrBlue(k) == 1)
            {
                kBdr = "（借）";
                c = Colors.Blue;
            }
            else
            {
                kBdr = "（貸）";
                c = Colors.Red;
            }
            tb_KamoInfo.Foreground = new SolidColorBrush(c);
            tb_KamoNo.Foreground = new SolidColorBrush(c);
            tb_KamoInfo.Text = "勘定科目No.　　" + kBdr + "科目";

            tb_KamoNo.Text = k.ToString("00");
            tx_KamoName.Text = kamoName[k];
            // The Tags keep the values as loaded so bu_OptionOK_Click can tell whether either
            // field was edited.
            tx_KamoName.Tag = kamoName[k];
            tx_Zenkuri.Text = kamoV[k, 0].ToString();
            tx_Zenkuri.Tag = kamoV[k, 0].ToString();
            // The caret is put at the end of each field.
            tx_KamoName.SelectionStart = tx_KamoName.Text.Length;
            tx_Zenkuri.SelectionStart = tx_Zenkuri.Text.Length;


            // Accounts 89 and 95 cannot be renamed.
            if (k == 89 || k == 95)
            { tx_KamoName.IsEnabled = false; }
            else
            { tx_KamoName.IsEnabled = true; }
            // With hkFlag 1 this test decides alone: accounts 19 and 38 are locked, and every
            // other account, 89 and 95 included, can be renamed.
            if (hkFlag == 1)
            {
                if (k == 19 || k == 38)
                { tx_KamoName.IsEnabled = false; }
                else
                { tx_KamoName.IsEnabled = true; }
            }


            // The notice names the account using its current name from kamoName.
            if (!tx_KamoName.IsEnabled)
            {
                tb_OptionMsg.Text = "※" + k.ToString("00") + kamoName[k] + " は名称変更できません";
                tb_OptionMsg.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tb_OptionMsg.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 勘定科目設定オープン
        /// </summary>
        private void gd_Option_Open()
        {
            // Repeats the account-row checks of LB3_SelectionChanged, so the panel opens only
            // after that handler has filled the fields.
            if (LB3.SelectedIndex == -1)
            {
                MessageBox.Show("設定する勘定科目の行を選択してください");
                return;
            }

            string[] forMsg = GetLine_LB3((StackPanel)LB3.SelectedItem).Split('\t');
            if (forMsg[0].Substring(0, 2) != "　　")
            {
                MessageBox.Show("勘定科目の行を選択してください");
                return;
            }

            if (!int.TryParse(forMsg[0].Substring(2, 2), out _))
            {
                MessageBox.Show("勘定科目の行を選択してください");
                return;
            }

            // The other panels are hidden first, then the settings panel is shown with the focus
            // on the name field.
            GD_Visible(Visibility.Collapsed);
            gd_Option.Visibility = Visibility.Visible;
            tx_KamoName.Focus();
        }
    }
}

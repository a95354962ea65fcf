/*
 * Handles data files and stored settings for the main window. It checks and cleans new file names,
 * loads default account names from embedded text resources, and converts older fixed-width data
 * files into a tab-separated layout with a backup. It also imports dropped files into the data
 * folder and saves and restores the last opened file and a message setting in an ini file. The
 * shared arrays kamoName and kamoV are filled by both SetdefKamoName and fileConv. File errors are
 * mostly swallowed or turned into return codes rather than thrown.
 */
using System;
using System.Windows;


namespace cyvolio
{
    public partial class MainWindow : Window
    {
        // ファイル名とデータを入力するファイルで使用するファイルの文字使用を禁止する
        private string FileNameCheck(string str)
        {
            string ns = str;
            // Names shorter than five characters are refused with an empty string. An empty result
            // is the only signal of rejection, so callers must test for it.
            if (ns.Length < 5)
            {
                tb_NameMsg.Text = "名称を入力してください";
                return "";
            }

            // Each listed character, in half-width and full-width forms, plus quotes and CR/LF, is
            // replaced by this box character rather than removed, so the name keeps its length.
            string d = "☐";
            ns = ns
                .Replace(@"\", d)
                .Replace(@"/", d)
                .Replace(":", d)
                .Replace(@";", d)
                .Replace(@"*", d)
                .Replace(@"?", d)
                .Replace(@"<", d)
                .Replace(@">", d)
                .Replace(@"|", d)
                .Replace(@"￥", d)
                .Replace(@"／", d)
                .Replace(@"：", d)
                .Replace(@"；", d)
                .Replace(@"＊", d)
                .Replace(@"？", d)
                .Replace(@"＜", d)
                .Replace(@"＞", d)
                .Replace(@"｜", d)
                .Replace(@"""", d)
                .Replace(@"”", d)
                .Replace(@"″", d)
                .Replace("\r", d)
                .Replace("\n", d);

            // The existence check uses the cleaned name, so two inputs that differ only in
            // replaced characters map to the same file. Overwriting needs two Yes answers in a
            // row. No on either dialog, which is the default button, returns an empty string and
            // leaves the file untouched here.
            if (System.IO.File.Exists(dataFolderPath + "\\" + ns) == true)
            {
                if (System.Windows.MessageBox.Show(ns + " は既に存在します" + "\r" + "上書きを実行すると新規でクリアなファイルとして再作成されます",
                    "",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (System.Windows.MessageBox.Show("本当に上書きしますか？" +"\n" + "既にあるファイルは削除され、空のファイルが作成されます",
                        "",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            return ns;
        }

        // =========================================================================
        // 科目名初期化
        // =========================================================================
        private void SetdefKamoName(int Flag)
        {
            // The resource name uses the current hkFlag; for example, an hkFlag of 2 gives the
            // assembly name followed by .Assets.kamo002.txt.
            string nm = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Assets.kamo00" + hkFlag.ToString() + ".txt";


            // Any failure, such as a missing resource making the reader throw, is swallowed and
            // can leave the arrays partly filled. ComboMake still runs afterwards.
            try
            {
                System.IO.Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(nm);
                using (System.IO.StreamReader idpReader = new System.IO.StreamReader(s))
                {
                    // The resource holds 97 account names, one per line. A Flag of 1 keeps each
                    // account's column 0 value in kamoV, while columns 1 to 3 are always zeroed;
                    // any other Flag zeroes all four.
                    for (int i = 0; i < 97; i++)
                    {
                        kamoName[i] = idpReader.ReadLine();
                        if (Flag != 1) kamoV[i, 0] = 0;
                        for (int hk = 1; hk < 4; hk++) kamoV[i, hk] = 0;
                    }
                    //大項目欄は最初が空白のため
                    idpReader.ReadLine();
                    // One line after the 97 names is skipped. The next 13 lines become the
                    // total-group names, and their four goukeiV columns are zeroed.
                    for (int i = 0; i < 13; i++)
                    {
                        goukeiName[i] = idpReader.ReadLine();
                        for (int hk = 0; hk < 4; hk++) goukeiV[i, hk] = 0;
                    }
                }
            }
            catch
            {
            }
            ComboMake();
        }

        // =========================================================================
        // 新しいファイル形式に変換
        // =========================================================================
        // Ver800、Ver801、Ver802ファイルを変換する
        // 返り値 0=正常終了、1=保存ファイルなし、2=保存ファイル記述間違い、3=保存ファイル読み込み失敗
        // 返り値 4=変換ファイル作成失敗、5+N=保存ファイル置き換え失敗(N=0～3）
        private int fileConv()
        {
            // Converts the selected data-folder file in place. Reading, writing and swapping are
            // separate try blocks, so a failure returns its code before later steps run, and the
            // original is only moved once the converted copy is fully written.
            if (tb_trgFileName.Text == "") return 1;

            nyFileName = "";
            string srFilePath = dataFolderPath + "\\" + tb_trgFileName.Text;
            string srFilePathChk = srFilePath + ".ns会計";
            // The bare file name after the last backslash, used to name the backup.
            string srFile = srFilePath.Substring(srFilePath.LastIndexOf("\\") + 1);
            string buff;


            choboDataCollection chData = new choboDataCollection();
            try
            {
                using (System.IO.StreamReader idpReader = new System.IO.StreamReader(srFilePath, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                    // チェック
                    buff = idpReader.ReadLine();
                    // Only the three listed header lines are accepted. The last digit becomes
                    // hkFlag; for example, Ver801 gives 1.
                    if (buff == "Ver800" || buff == "Ver801" || buff == "Ver802")
                    {
                        hkFlag = int.Parse(buff.Substring(buff.Length - 1, 1));
                    }
                    else
                    {
                        return 2;
                    }
                    //科目
                    for (int i = 0; i < 87; i++)
                    {
                        // The old layout has 87 name/value pairs. The first 79 go to indices 0 to
                        // 78 and the rest are shifted by ten, so i = 79 lands at 89 and i = 86 at
                        // 96, leaving 79 to 88 for the next loop. An empty value line counts as 0.
                        int j = i;
                        if (i > 78) j = i + 10;

                        buff = idpReader.ReadLine();
                        kamoName[j] = buff;
                        buff = idpReader.ReadLine();
                        if (buff == "") buff = "0";
                        kamoV[j, 0] = long.Parse(buff);
                        kamoV[j, 1] = 0;
                        kamoV[j, 2] = 0;
                        kamoV[j, 3] = 0;
                    }
                    // Blanks the ten slots skipped above so all 97 entries are defined before
                    // writing.
                    for (int i = 79; i < 89; i++)
                    {
                        kamoName[i] = "";
                        kamoV[i, 0] = 0;
                        kamoV[i, 1] = 0;
                        kamoV[i, 2] = 0;
                        kamoV[i, 3] = 0;
                    }

                    // Each line up to the end marker is a fixed-width entry with fields at offsets
                    // 0, 11, 22, 35, 51 and 64, and the rest from offset 74. Both amount fields
                    // are parsed as int and reformatted with separators, so "     12000" becomes
                    // 12,000. A short or non-numeric line throws, and the method returns 3.
                    while (!idpReader.EndOfStream)
                    {
                        buff = idpReader.ReadLine();
                        if (buff.IndexOf("kkaikeiEnd") != -1)
                        {
                            break;
                        }
                        choboData buff2 = new choboData();

                        buff2.d0 = buff.Substring(0, 10).Trim();
                        buff2.d1 = int.Parse(buff.Substring(11, 10).Trim()).ToString("#,0");
                        buff2.d2 = buff.Substring(22, 12).Trim();
                        buff2.d3 = buff.Substring(35, 15).Trim();
                        buff2.d4 = buff.Substring(51, 12).Trim();
                        buff2.d5 = int.Parse(buff.Substring(64, 10).Trim()).ToString("#,0");
                        buff2.d6 = buff.Substring(74).Trim();
                        buff2.d7 = "";

                        chData.Add(buff2);
                    }
                    // A Ver1100 line after the entries means a brace-delimited block follows. It
                    // is read up to the closing brace or end of file and discarded.
                    if (!idpReader.EndOfStream)
                    {
                        // Ver1000系の場合ソートデータが入っている
                        buff = idpReader.ReadLine();
                        if (buff.IndexOf("Ver1100") > -1)
                        {
                            buff = idpReader.ReadLine();
                            while (buff != "}" && buff != null)
                            {
                                buff = idpReader.ReadLine();
                            }
                        }
                    }
                    // The next line, if present, becomes nyFileName for the new header.
                    if (!idpReader.EndOfStream)
                    {
                        nyFileName = idpReader.ReadLine();
                    }
                    idpReader.Close();
                }
            }
            catch
            {
                return 3;
            }


            //一時ファイルに書き込み
            try
            {
                // Writes a temporary file beside the original, using StreamWriter's default
                // encoding rather than Shift_JIS. It has a tag line, format number 2, hkFlag,
                // nyFileName and four blanks; then 97 name/value pairs, 13 blank total lines, and
                // one tab-joined entry per line with a trailing tab. Sections are separated by
                // dashed lines.
                using (System.IO.StreamWriter idpStreamWriter = new System.IO.StreamWriter(srFilePathChk, false))
                {
                    idpStreamWriter.WriteLine("ns会計");
                    idpStreamWriter.WriteLine("2");
                    idpStreamWriter.WriteLine(hkFlag.ToString());
                    idpStreamWriter.WriteLine(nyFileName);
                    idpStreamWriter.WriteLine("");
                    idpStreamWriter.WriteLine("");
                    idpStreamWriter.WriteLine("");
                    idpStreamWriter.WriteLine("");


                    idpStreamWriter.WriteLine("------------------------------");
                    for (int i = 0; i < 97; i++)
                    {
                        idpStreamWriter.WriteLine(kamoName[i]);
                        idpStreamWriter.WriteLine(kamoV[i, 0].ToString());
                    }
                    idpStreamWriter.WriteLine("------------------------------");

                    for (int i = 0; i < 13; i++)
                    {
                        idpStreamWriter.WriteLine("");
                    }
                    idpStreamWriter.WriteLine("------------------------------");

                    for (int i = 0; i < chData.Count; i++)
                    {
                        string write = chData[i].d0 + "\t" + chData[i].d1 + "\t" + chData[i].d2 + "\t" + chData[i].d3 + "\t" + chData[i].d4 + "\t" + chData[i].d5 + "\t" + chData[i].d6 + "\t";
                        idpStreamWriter.WriteLine(write);
                    }
                    idpStreamWriter.Close();
                }
            }
            catch
            {
                return 4;
            }


            // 正常に作成されたら元ファイルをバックアップ及び変換ファイルと置き換える
            int IntFlag = 0;
            // IntFlag records how far the swap got, so the return value names the failed step: 5
            // creating the Backup folder, 6 deleting the old backup, 7 moving the original into
            // Backup, 8 moving the converted file into place. A failure at 8 leaves the original
            // in Backup and the new file under its temporary name.
            try
            {
                // Backupフォルダがなかったら作る
                if (System.IO.Directory.Exists(dataFolderPath + "\\Backup") == false)
                {
                    System.IO.Directory.CreateDirectory(dataFolderPath + "\\Backup");
                }
                IntFlag = 1;
                // 旧バックアップファイルは削除する 
                if (System.IO.File.Exists(dataFolderPath + "\\Backup\\" + srFile + ".Backup") == true)
                {
                    System.IO.File.Delete(dataFolderPath + "\\Backup\\" + srFile + ".Backup");
                }
                IntFlag = 2;
                // ファイルをバックアップ
                System.IO.File.Move(srFilePath, dataFolderPath + "\\Backup\\" + srFile + ".Backup");
                IntFlag = 3;
                // ファイルを新ファイルに変える
                System.IO.File.Move(srFilePathChk, srFilePath);
                IntFlag = 4;
            }
            catch
            {
                return 5 + IntFlag;
            }

            return 0;
        }

        // =========================================================================
        // ファイルリストへドロップ
        // =========================================================================
        private void LB0_DragEnter(object sender, DragEventArgs e)
        {
            // Any file-list drag shows the copy cursor; the extension is checked only on drop.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        // =========================================================================
        // ファイルリストへドロップ
        // ドロップしたファイルを作業フォルダにコピーして
        // =========================================================================
        private void LB0_Drop(object sender, DragEventArgs e)
        {
            string result;
            string sExt;
            string trgNa;
            bool brk;

            // Each dropped path whose lower-cased extension matches is copied into the data folder
            // under its name without that extension. Other files are ignored.
            string[] fName = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            for (int i = 0; i < fName.Length; i++)
            {
                sExt = System.IO.Path.GetExtension(fName[i]).ToLower();
                result = System.IO.Path.GetFileName(fName[i]);
                trgNa = System.IO.Path.GetFileNameWithoutExtension(result);

                if (sExt == ".ns会計")
                {
                    brk = false;

                    // If a file of that name exists, the user is asked first. On Yes the existing
                    // file is copied into Backup, replacing any earlier backup of that name,
                    // before being overwritten; on No nothing is copied.
                    if (System.IO.File.Exists(dataFolderPath + "\\" + trgNa) == true)
                    {
                        if (System.Windows.MessageBox.Show(trgNa + "は既に存在しています" + "\r" + "上書きしますか？", "", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (System.IO.Directory.Exists(dataFolderPath + "\\Backup") == false)
                            {
                                System.IO.Directory.CreateDirectory(dataFolderPath + "\\Backup");
                            }
                            System.IO.File.Copy(dataFolderPath + "\\" + trgNa, dataFolderPath + "\\Backup\\" + trgNa, true);
                            brk = true;
                        }
                    }
                    else
                    {
                        brk = true;
                    }

                    if (brk == true)
                    {
                        System.IO.File.Copy(fName[i], dataFolderPath + "\\" + trgNa, true);
                    }
                    // The document list is refreshed once per accepted file, whether or not it was
                    // copied.
                    GetDocLst("");
                }
            }
        }

        #region 保存情報

        // =========================================================================
        // 保存情報読込
        // =========================================================================
        private void optionLoad()
        {
            string sBuf;
            string savFilePath = appdataPath + "\\kkai26.ini";

            try
            {
                if (System.IO.File.Exists(savFilePath) == true)
                {
                    using (System.IO.StreamReader idpReader = new System.IO.StreamReader(savFilePath))
                    {
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();            // 開いていたDB
                        // A non-empty name selects and opens each LB0 entry whose text matches; a
                        // name no longer in the list is ignored.
                        if (sBuf != "")
                        {
                            for (int ii = 0; ii < LB0.Items.Count; ii++)
                            {
                                if (sBuf == LB0.Items[ii].ToString())
                                {
                                    LB0.SelectedIndex = ii;
                                    menu_OpenGo_Sub();
                                }
                            }
                        }
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();
                        sBuf = idpReader.ReadLine();             // 会計メッセージ位置
                        if (int.TryParse(sBuf, out int buffMsg2705))
                        {
                            msg2705 = buffMsg2705;
                        }
                    }
                }
                // With nothing selected, for example when there is no ini file or the saved name
                // is gone, SetMode(0) is applied. Any exception above is ignored.
                if (LB0.SelectedIndex == -1)
                {
                    SetMode(0);
                }
            }
            catch
            {
            }
        }

        // =========================================================================
        // 保存情報書出
        // =========================================================================
        private void optionSave()
        {
            // Rewrites the whole file each time in the same 15-line layout: a header, eight
            // blanks, the current file name, four blanks and msg2705. Write errors are ignored.
            string savFilePath = appdataPath + "\\kkai26.ini";
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(savFilePath, false))
                {
                    sw.WriteLine("♪会計設定ファイルVer26");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine(tb_trgFileName.Text);           // 開いていたDB
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine(msg2705.ToString());
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 科目データの場所

        // =========================================================================
        // 科目データの場所を取得
        // =========================================================================
        private string GetdataFolderPath()
        {
            // The default is the first three characters of the executable path, which is its drive
            // root; for example, a program under C:\ gives C:\.
            string RetPath = System.Environment.GetCommandLineArgs()[0].Substring(0, 3);
            string nsSetPath = System.Environment.GetCommandLineArgs()[0].Substring(0, 3) + "\\nspath.txt";
            // If nspath.txt exists at that root, its first line replaces the default and gets a
            // trailing backslash when it lacks one. An empty or missing first line, or any read
            // error, throws and falls back to the drive root.
            if (System.IO.File.Exists(nsSetPath) == true)
            {
                try
                {
                    using (System.IO.StreamReader idpReader = new System.IO.StreamReader(nsSetPath, System.Text.Encoding.GetEncoding("Shift_JIS")))
                    {
                        RetPath = idpReader.ReadLine();
                        if (RetPath.Substring(RetPath.Length - 1) != "\\")
                        {
                            RetPath = RetPath + "\\";
                        }
                    }
                }
                catch
                {
                    RetPath = System.Environment.GetCommandLineArgs()[0].Substring(0, 3);
                }
            }
            return RetPath;
        }
        #endregion

        #region メニュー

        // =========================================================================
        // FAQ、UPDATE HP表示
        // =========================================================================
        private void menu_weldevo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the address through the shell's default handler.
            System.Diagnostics.Process.Start("https://www.weldevo.jp");
        }

        // =========================================================================
        // 説明書表示
        // =========================================================================
        private void menu_Help_Click(object sender, RoutedEventArgs e)
        {
            // The help file is looked up relative to the current working directory; nothing
            // happens when it is absent.
            if (System.IO.File.Exists("cyvolio.htm") == true)
            {
                System.Diagnostics.Process.Start("cyvolio.htm");
            }
        }
        #endregion
    }
}

/*
 * Shows a text file's lines in a read-only, scrollable text box in its own window. The constructor
 * builds the box and loads the file once, and Refresh can be called again later to reload it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace cyvolio.Assets
{
    /// <summary>
    /// 履歴（h.txt）の表示ウィンドウ
    /// </summary>
    public class HistoryWindow : Window
    {
        private readonly string hPath;
        private readonly TextBox tx_History = new TextBox();

        public HistoryWindow(string path)
        {
            hPath = path;
            Title = "履歴";
            Width = 600;
            Height = 500;
            tx_History.IsReadOnly = true;
            tx_History.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            tx_History.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = tx_History;
            Refresh();
        }

        public void Refresh()
        {
            if (File.Exists(hPath))
            {
                tx_History.Text = string.Join(Environment.NewLine, File.ReadAllLines(hPath));
            }
            else
            {
                tx_History.Text = "";
            }
            // Scrolls to the end so the last lines of the file are in view.
            tx_History.ScrollToEnd();
        }
    }
}

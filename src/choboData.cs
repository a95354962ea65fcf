/*
 * Holds rows of eight string cells and an observable list of those rows for display binding.
 */
using System.Collections.ObjectModel;

namespace cyvolio
{
    /// <summary>
    /// 仕訳帳・元帳の1行。d0～d7 は各リストのテンプレートの列に表示される
    /// </summary>
    public class choboData
    {
        public string d0 { get; set; }
        public string d1 { get; set; }
        public string d2 { get; set; }
        public string d3 { get; set; }
        public string d4 { get; set; }
        public string d5 { get; set; }
        public string d6 { get; set; }
        public string d7 { get; set; }
    }

    /// <summary>
    /// Raises events when rows are added, removed or replaced, but editing a row's cells raises
    /// none, since choboData has no change notification.
    /// </summary>
    public class choboDataCollection : ObservableCollection<choboData>
    {
    }
}

// Stand-in for Syncfusion's SfDataGrid: a WPF DataGrid whose View.Records are read live from its ItemsSource,
// so a row deleted from the source is gone from the records at once.
using System.Collections;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    public class SfDataGrid : DataGrid
    {
        public GridRecordsView View
        {
            get { return new GridRecordsView(ItemsSource as IList); }
        }
    }

    public class GridRecordsView
    {
        internal GridRecordsView(IList source)
        {
            Records = new RecordCollection(source);
        }

        public RecordCollection Records { get; }
    }

    public class RecordCollection
    {
        private readonly IList source;

        internal RecordCollection(IList source)
        {
            this.source = source;
        }

        public int Count
        {
            get { return source == null ? 0 : source.Count; }
        }

        public RecordEntry this[int index]
        {
            get { return new RecordEntry { Data = source[index] }; }
        }
    }

    public class RecordEntry
    {
        public object Data { get; internal set; }
    }
}

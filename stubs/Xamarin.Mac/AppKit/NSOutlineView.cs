// Stand-in for Xamarin.Mac's AppKit.NSOutlineView (nothing is drawn): a number of rows and the selected ones.
using System.Collections.Generic;

namespace AppKit
{
    public class NSOutlineView : NSResponder
    {
        private readonly SortedSet<nint> selectedRows = new SortedSet<nint>();

        public nint RowCount { get; set; }

        public NSWindow Window { get; set; }

        public nint SelectedRowCount => selectedRows.Count;

        public nint SelectedRow { get; private set; } = -1;

        public nint VisibleRow { get; private set; }

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            if (!byExtendingSelection)
                selectedRows.Clear();
            selectedRows.Add(row);
            SelectedRow = row;
        }

        public void ScrollRowToVisible(nint row) => VisibleRow = row;
    }
}

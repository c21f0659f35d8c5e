/*
 * Raises RowClicked or RowDoubleClick for the nearest data grid row above the clicked element once
 * the grid has handled the mouse-up. Clicks that land outside every row raise neither event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnderGradFlash
{
    /// <summary>
    /// A data grid that tells when a row is clicked and when one is double-clicked.
    /// </summary>
    public class DoubleClickDataGrid : DataGrid
    {
        public event EventHandler<DataGridRowClickedArgs> RowClicked;

        public event EventHandler<DataGridRowClickedArgs> RowDoubleClick;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The walk follows Parent links up from the clicked element and stops at the grid
            // itself.
            for (var element = e.OriginalSource as FrameworkElement; element != null && element != this; element = element.Parent as FrameworkElement)
            {
                var row = element as DataGridRow;
                if (row == null)
                    continue;
                // The first press of a double click has ClickCount 1 and raises RowClicked; the
                // second raises RowDoubleClick.
                var handler = e.ClickCount >= 2 ? RowDoubleClick : RowClicked;
                if (handler != null)
                    handler(this, new DataGridRowClickedArgs(row));
                return;
            }
        }
    }
}

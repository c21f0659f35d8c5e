using System;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// The row of a data grid that was clicked.
    /// </summary>
    public class DataGridRowClickedArgs : EventArgs
    {
        public DataGridRowClickedArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; private set; }
    }
}

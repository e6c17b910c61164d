using System;
using System.Collections;
using System.Windows.Forms;

namespace WELBETRA.Configurator 
{
    /// <summary>
    /// Sorting class for ListView columns.
    /// </summary>
    public class ListViewColumnSorter : IComparer 
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;

        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;
        
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter() 
        {
            // Initialize the column to '0'
            ColumnToSort = 0;
                
            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;
                
            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  
        /// It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <returns>The result of the comparison. "0"' if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'.</returns>
        public int Compare(Object x, Object y) 
        {
            // With Order left at None every pair compares equal, so sorting leaves the rows in an
            // unspecified order rather than an ascending one.
            int compareResult;
            ListViewItem listviewX, listviewY;
            
            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem)x;
            // Both casts throw InvalidCastException if the list holds anything but ListViewItem
            // objects, and SubItems[ColumnToSort] throws if a row has fewer columns than
            // SortColumn.
            listviewY = (ListViewItem)y;
            
            // Compare the 2 items
            compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
            
            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending) 
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }
        
        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn 
        {
            set 
            {
                // No range check is made here; an index past the last column only fails later,
                // inside Compare.
                ColumnToSort = value;
            }
            get 
            {
                return ColumnToSort;
            }
        }
        
        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order 
        {
            set 
            {
                // Descending is done by negating the comparer's result, which stays correct
                // because a comparer never returns int.MinValue in practice.
                OrderOfSort = value;
            }
            get 
            {
                return OrderOfSort;
            }
        }
        
    }
}

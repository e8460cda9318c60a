/*
 * Static helpers that return the item at a Windows Forms grid's current position by asking the
 * grid's CurrencyManager rather than reading row indices. The CurrencyManager is found in the
 * grid's BindingContext through the same DataSource and DataMember the grid is bound to, and it
 * follows the bound view, so the result is the right item even after the grid is sorted.
 * CurrentRow and CurrentViewRow return the DataRow behind the current DataRowView, and CurrentBid
 * returns the current item cast to Bid.
 */
using System.Windows.Forms;    // added 10MAY06
using System.Data;             // added 08MAY06


namespace GeneralUtilities
{
    /// <summary>
    /// Holds no state; callers use only the static methods.
    /// </summary>
    public class dgAuctionRowFinder
    {
        #region Constructors

        public dgAuctionRowFinder()
        { }
        #endregion

        /// <summary>
        /// This method provides access to the underlying data row associated with a
        /// DataGrid component in a Windows form.  Since DataTable may contain rows that 
        /// are not currently being viewed, the Listview.SelectedIndices method is of
        /// little use for determining the actual data row associated with a row in the 
        /// DataGrid.  For example, dg.Item["column name", DataGrid.CurrentCell.RowNumber] 
        /// works for a DataGrid that is not sortable, however when the DataGrid is sortable 
        /// this method doesn't work.  Therefore, I was obliged to find some other way to
        /// discover a Windows.Data.DataRow that was associated with a Windows.Forms.DataGrid.
        /// The methods contained herein prove very useful for these kinds of tasks.
        /// Reference pgs 395 - 430 of Visual C# for a discourse on the DataGrid sorting bug.
        /// </summary>
        /// <param name="dgAuc"></param>
        /// <returns></returns>
        public static DataRow CurrentRow(DataGrid dgAuc)
        {
            // Note how CurrencyManager provides underlying Cursor to DataRow
            CurrencyManager cm = (CurrencyManager)dgAuc.BindingContext
              [dgAuc.DataSource, dgAuc.DataMember];
            // Cast Data RowView ojbect to a DataRow View 
            DataRowView drview = (DataRowView)cm.Current;
            // And then return the DataRow behind the RowView
            return drview.Row;
        }

        /// <summary>
        /// Added 15MAY06 to support a thinly populated Bid class object
        /// (not a bid view class) used advantageously by the adminMain
        /// btnDelete_Click() method.
        /// </summary>
        /// <param name="dgvAuc"></param>
        /// <returns></returns>
        public static DataRow CurrentViewRow(DataGridView dgvAuc)
        {
            // Note how CurrencyManager provides underlying Cursor to DataRow
            CurrencyManager cm = (CurrencyManager)dgvAuc.BindingContext
              [dgvAuc.DataSource, dgvAuc.DataMember];
            // Cast Data RowView ojbect to a DataRow View 
            DataRowView drview = (DataRowView)cm.Current;
            // And then return the DataRow behind the RowView
            return drview.Row;
        }

        /// <summary>
        /// Requires the grid's data source to hold Bid objects; for a DataTable source the items
        /// are DataRowView, and this cast throws InvalidCastException.
        /// </summary>
        public static Bid CurrentBid(DataGrid dgAuc)
        {
            // Note how CurrencyManager provides underlying Cursor to DataRow
            CurrencyManager cm = (CurrencyManager)dgAuc.BindingContext
              [dgAuc.DataSource, dgAuc.DataMember];
            // Cast the current object to a Bid
            return (Bid)cm.Current;  // ref Zaldaren.Bid class for complete discussion
        }
    }
}

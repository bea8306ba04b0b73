using System;
using System.Windows.Forms;

namespace GalroRa.WinMLib.Controls
{
    /// <summary>
    /// Signatures for list-view sub-item events; the end-editing one also carries the edited text
    /// and a cancel flag.
    /// </summary>
    public delegate void SubItemEventHandler(
        object sender, SubItemEventArgs e);
    public delegate void SubItemEndEditingEventHandler(
        object sender, SubItemEndEditingEventArgs e);
    /// <summary>
    /// Holds the item and index exactly as passed; neither is checked for null or range.
    /// </summary>
    public class SubItemEventArgs : EventArgs
    {
        private ListViewItem _item;
        private int _subItemIndex = -1;

        //------------------------------------------------------------
        public SubItemEventArgs(ListViewItem item, int subItem)
        {
            _subItemIndex = subItem;
            _item = item;
        }

        //------------------------------------------------------------
        /// <summary>
        /// Gets the index of the SubItem  that was clicked.
        /// </summary>
        public int SubItem
        {
            get { return _subItemIndex; }
        }

        //------------------------------------------------------------
        /// <summary>
        /// Gets The Item that contains the sub item that was clicked
        /// </summary>
        public ListViewItem Item
        {
            get { return _item; }
        }
    }
}

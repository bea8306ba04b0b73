/*
 * Event data for when editing of a ListView subitem ends. It adds the displayed text and a Cancel
 * flag to the item and subitem index; both start from the constructor arguments and stay settable
 * by handlers.
 */
using GalroRa.WinMLib.Controls;

namespace GalroRa.WinMLib.Controls
{
    public class SubItemEndEditingEventArgs : SubItemEventArgs
    {        
        //------------------------------------------------------------
        public SubItemEndEditingEventArgs(
            System.Windows.Forms.ListViewItem item, 
            int subItem, 
            string displayText, 
            bool cancel) : base(item, subItem)
        {
            DisplayText = displayText;
            Cancel = cancel;
        }
        //------------------------------------------------------------
        public bool Cancel
        {
            get;set;
        }
        public string DisplayText
        {
            get;
            set;
        }
    }
}

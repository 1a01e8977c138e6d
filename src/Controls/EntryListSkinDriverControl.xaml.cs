/*
 * User control for one entry of the entry list: its save button raises a bubbling SaveDriver
 * routed event for an ancestor to handle, and a DriverModel dropped onto it becomes the driver of
 * the EntryListModel in its DataContext.
 */
using acServerManager.Models;
using System.Windows;
using System.Windows.Controls;

namespace acServerManager.Controls
{
    public partial class EntryListSkinDriverControl : UserControl
    {
        /// <summary>
        /// Bubbling lets one handler on an ancestor serve every such control, with e.Source telling
        /// which one raised it.
        /// </summary>
        public static readonly RoutedEvent SaveDriverEvent = EventManager.RegisterRoutedEvent(
            "SaveDriver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EntryListSkinDriverControl));

        public event RoutedEventHandler SaveDriver
        {
            add { AddHandler(SaveDriverEvent, value); }
            remove { RemoveHandler(SaveDriverEvent, value); }
        }

        public EntryListSkinDriverControl()
        {
            InitializeComponent();
        }

        private void btnSaveDriver_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SaveDriverEvent));
        }

        // a driver dragged from the driver list becomes the entry's driver
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            EntryListModel entry = DataContext as EntryListModel;
            // Other drag payloads, and a DataContext that is not an entry, are ignored.
            if (entry != null && e.Data.GetDataPresent(typeof(DriverModel)))
            {
                entry.Driver = (DriverModel)e.Data.GetData(typeof(DriverModel));
            }
        }
    }
}

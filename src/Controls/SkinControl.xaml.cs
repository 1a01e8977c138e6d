/*
 * Clickable skin tile: releasing the left mouse button over it raises a bubbling Clicked routed
 * event, so a container can handle the clicks of all its tiles in one place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace acServerManager.Controls
{
    public partial class SkinControl : UserControl
    {
        public static readonly RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent(
            "Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SkinControl));

        public event RoutedEventHandler Clicked
        {
            add { AddHandler(ClickedEvent, value); }
            remove { RemoveHandler(ClickedEvent, value); }
        }

        public SkinControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fires on release, not on press.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickedEvent));
        }
    }
}

/*
 * Row for one weather of the server: its remove button raises a bubbling RemoveWeather routed
 * event, and whichever ancestor handles it does the removing.
 */
using System.Windows;
using System.Windows.Controls;

namespace acServerManager.Controls
{
    public partial class WeatherControl : UserControl
    {
        public static readonly RoutedEvent RemoveWeatherEvent = EventManager.RegisterRoutedEvent(
            "RemoveWeather", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WeatherControl));

        public event RoutedEventHandler RemoveWeather
        {
            add { AddHandler(RemoveWeatherEvent, value); }
            remove { RemoveHandler(RemoveWeatherEvent, value); }
        }

        public WeatherControl()
        {
            InitializeComponent();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The event carries nothing beyond its source, this control.
            RaiseEvent(new RoutedEventArgs(RemoveWeatherEvent));
        }
    }
}

/*
 * Code behind a window that loads its markup and closes on OnClose; DialogService pairs it with
 * ConfigurationViewModel by name.
 */
using System.Windows;

namespace Plugin.App.Wpf.Views
{
    public partial class ConfigurationView : Window
    {
        public ConfigurationView()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e) => Close();
    }
}

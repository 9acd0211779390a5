/*
 * Code behind the keypad window that closes on OnClose; DialogService pairs it with TipsViewModel
 * by name.
 */
using System.Windows;

namespace Plugin.App.Wpf.Views
{
    public partial class TipsView : Window
    {
        public TipsView()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e) => Close();
    }
}

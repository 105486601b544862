/*
 * Settings window whose bindings read an ApplicationSettingViewModel built around the main view
 * model passed in.
 */
using IRwin.ViewModel;
using System.Windows;

namespace IRwin.Views
{
    public partial class ApplicationSettingWindow : Window
    {
        internal ApplicationSettingWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();
            DataContext = new ApplicationSettingViewModel(mainViewModel);
        }
    }
}

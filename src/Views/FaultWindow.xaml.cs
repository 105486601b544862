/*
 * Fault window whose bindings read a new FaultViewModel made each time the window is built.
 */
using IRwin.ViewModel;
using System.Windows;

namespace IRwin.Views
{
    public partial class FaultWindow : Window
    {
        public FaultWindow()
        {
            InitializeComponent();
            DataContext = new FaultViewModel();
        }
    }
}

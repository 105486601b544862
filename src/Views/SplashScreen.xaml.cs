using System;
using System.Reflection;
using System.Windows.Input;

namespace IRwin.Views
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen
    {
        public SplashScreen(bool init)
        {
            // InitializeComponent
            InitializeComponent();

            // Get version information
            Assembly asm = Assembly.GetExecutingAssembly();
            Version version = asm.GetName().Version;
            AssemblyTitleAttribute titleDesc = (AssemblyTitleAttribute)asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
            tbVersion.Text = $"Version {Tools.AppUtil.GetVersionString()}";

            AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
            tbCopyright.Text = copyright.Copyright;

            if (init)
            {
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(3)
                };

                timer.Start();
                // Attached right after Start, well inside the three-second interval. Stopping the
                // timer makes it fire only once.
                timer.Tick += (sender, args) =>
                {
                    timer.Stop();
                    Close();
                };

                btClose.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A mouse press anywhere on the window closes it, in both modes.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}

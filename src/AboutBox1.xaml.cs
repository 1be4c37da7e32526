/*
 * Shows the program's name and its assembly version; OK closes the window.
 */
using System.Reflection;
using System.Windows;
namespace SoftwareBox
{
    /// <summary>
    /// Interaction logic for AboutBox1.xaml
    /// </summary>
    public partial class AboutBox1 : Window
    {
        public AboutBox1()
        {
            InitializeComponent();
            labelVersion.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Fills the two text boxes from ImgWidth and ImgHeight when the window loads. On OK, it parses and
 * range-checks both values and stores them, then sets returnValue true only if height is at least
 * width. Callers set the fields before showing the window and read them after it closes.
 */
using System.Windows;
using System.Windows.Controls;
namespace SoftwareBox
{
    /// <summary>
    /// Interaction logic for ImageSizeDlg.xaml
    /// </summary>
    public partial class ImageSizeDlg : Window
    {
        /// <summary>
        /// Default sizes shown when the caller sets nothing before the window loads.
        /// </summary>
        public int ImgWidth = 400;
        public int ImgHeight = 400;
        public bool returnValue;

        public ImageSizeDlg()
        {
            InitializeComponent();
        }
        private void Onload(object sender, RoutedEventArgs e)
        {
            textBoxWidth.Text = ImgWidth.ToString();
            textBoxHeight.Text = ImgHeight.ToString();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            double value;

            // When parsing fails, value becomes 0, which is below 30, so unreadable text gets the
            // range warning.
            double.TryParse(textBoxWidth.Text, out value);
            if (value < 30 || value > 2000)
            {
                MessageBox.Show("The width must be in the range 30 to 2000", "Note", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The cast truncates, so 100.7 becomes 100.
            ImgWidth = (int)value;
            double.TryParse(textBoxHeight.Text, out value);
            if (value < 30 || value > 2000)
            {
                MessageBox.Show("The height must be in the range 30 to 2000", "Note", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ImgHeight = (int)value;
            if (ImgHeight < ImgWidth)
            {
                MessageBox.Show("For best results, please ensure the height is equal or greater than the width.", "Note", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Closing through the title bar skips both handlers and leaves this field unchanged.
            returnValue = true;
            Close();

        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            returnValue = false;
            Close();
        }
    }
}

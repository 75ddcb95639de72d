using System.Windows;

namespace MapRenderer
{
    /// <summary>
    /// About window, showing the program's name and version as the main window's header does
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Initializes the about window
        /// </summary>
        public About()
        {
            InitializeComponent();
            titleLabel.Content = MainWindow.WINDOW_TITLE;
        }

        /// <summary>
        /// Closes the about window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

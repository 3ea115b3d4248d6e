using System.Windows;

namespace EmailValidatorApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The pages use their NavigationService, so they are always hosted by this Frame.
            MainFrame.Navigate(new HomePage());
        }

        // Each button opens a new instance of its page.
        private void Home_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new HomePage());

        private void SingleEmail_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new SingleEmailPage());

        private void BulkEmail_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new BulkEmailPage());

        private void Reports_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new Reports());

        private void Charts_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new Charts());

        private void Settings_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new SettingsPage());

        private void ContactUs_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new ContactUsPage());
    }
}

using System.Windows;
using EmailValidatorApp.DataAccess;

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
            // The pages use their NavigationService, so they are always hosted by this Frame. Every
            // validation needs a stored key, so a new user starts on the API Keys page.
            if (DatabaseHelper.HasApiKeys())
            {
                MainFrame.Navigate(new HomePage());
            }
            else
            {
                MainFrame.Navigate(new ApiKeysPage());
            }
        }

        // Each button opens a new instance of its page.
        private void Home_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new HomePage());

        private void SingleEmail_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new SingleEmailPage());

        private void BulkEmail_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new BulkEmailPage());

        private void Reports_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new Reports());

        private void Charts_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new Charts());

        private void Settings_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new SettingsPage());

        private void ContactUs_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new ContactUsPage());

        private void ApiKeys_Click(object sender, RoutedEventArgs e) => MainFrame.Navigate(new ApiKeysPage());
    }
}

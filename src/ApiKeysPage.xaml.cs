/*
 * Lets the user add, set as default, delete and refresh the stored API keys shown in ApiKeyGrid.
 * Every handler writes through DatabaseHelper first and then calls LoadKeys, which rebinds the
 * grid to a list newly read from the database, so the grid shows what is stored. Adding a key and
 * refreshing balances both ask EmailValidationService for a key's token balance, and a key is
 * stored only when that balance comes back.
 */
using System.Windows;
using System.Windows.Controls;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;

namespace EmailValidatorApp
{
    /// <summary>
    /// Interaction logic for ApiKeysPage.xaml. Every call to the validation service uses the
    /// default key stored here.
    /// </summary>
    public partial class ApiKeysPage : Page
    {
        public ApiKeysPage()
        {
            InitializeComponent();
            LoadKeys();
        }

        private void LoadKeys()
        {
            // The whole item source is replaced with new objects, so any row selected before a
            // reload is no longer selected after it.
            ApiKeyGrid.ItemsSource = DatabaseHelper.GetAllApiKeys();
        }

        private async void AddKey_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed so a pasted key with spaces around it is checked and stored without them;
            // input of spaces alone becomes empty and is refused below.
            string apiKey = txtApiKey.Text.Trim();

            if (string.IsNullOrEmpty(apiKey))
            {
                MessageBox.Show("Please enter an API key.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var service = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));

            // A key whose balance the service will not give is not stored.
            int? balance = await service.GetAvailableTokenBalanceAsync(apiKey);
            if (balance == null)
            {
                MessageBox.Show("This API key is not valid. Please check it and try again.", "Invalid API Key", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The first key becomes the default, so the other pages can use it at once.
            DatabaseHelper.InsertApiKey(apiKey, balance.Value, !DatabaseHelper.HasApiKeys());

            // Cleared only after a successful insert, so a refused key stays in the box to be
            // corrected.
            txtApiKey.Text = string.Empty;
            LoadKeys();
        }

        private void SetDefault_Click(object sender, RoutedEventArgs e)
        {
            // The pattern also fails when nothing is selected, because SelectedItem is then null.
            if (ApiKeyGrid.SelectedItem is not ApiKeyModel selectedKey)
            {
                MessageBox.Show("Please select a key from the list.");
                return;
            }

            // The test of this helper shows the previous default loses its status, so at most one
            // key is marked default afterwards.
            DatabaseHelper.SetDefaultApiKey(selectedKey.Id);
            LoadKeys();
        }

        private void DeleteKey_Click(object sender, RoutedEventArgs e)
        {
            if (ApiKeyGrid.SelectedItem is not ApiKeyModel selectedKey)
            {
                MessageBox.Show("Please select a key from the list.");
                return;
            }

            var confirm = MessageBox.Show(
                $"Are you sure you want to delete the API key {selectedKey.ApiKey}?",
                "Confirm Deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Any answer other than Yes deletes nothing and leaves the grid as it is.
            if (confirm == MessageBoxResult.Yes)
            {
                // Deleting the default key does not make another key the default; the key tests
                // show the provider then returns null until one is set.
                DatabaseHelper.DeleteApiKey(selectedKey.Id);
                LoadKeys();
            }
        }

        /// <summary>
        /// Keys are queried one after another, each request awaited before the next starts, and the
        /// grid is reloaded once after all of them.
        /// </summary>
        private async void RefreshBalances_Click(object sender, RoutedEventArgs e)
        {
            var service = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));

            foreach (var key in DatabaseHelper.GetAllApiKeys())
            {
                // A balance that cannot be fetched leaves the stored one as it is.
                int? balance = await service.GetAvailableTokenBalanceAsync(key.ApiKey);
                if (balance != null)
                {
                    DatabaseHelper.UpdateApiKeyBalance(key.Id, balance.Value);
                }
            }

            LoadKeys();
        }
    }
}

/*
 * Reads and writes page settings through DatabaseHelper's string store: the columns shown in the
 * job grid and the grid refresh time in minutes. It also downloads a CSV template to the Desktop
 * and opens the privacy policy as a modal window. Column names are stored as one comma-joined
 * string, and the same names must be used when saving and loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EmailValidatorApp.DataAccess;

namespace EmailValidatorApp
{
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            // Column Settings
            string columnsToShow = DatabaseHelper.GetSetting("ColumnsToShow");
            // A missing or empty setting leaves every checkbox at the state the XAML gave it.
            if (!string.IsNullOrEmpty(columnsToShow))
            {
                // Trimming lets a stored "Disposable, State" match the same as "Disposable,State".
                var columns = columnsToShow.Split(',').Select(c => c.Trim());
                chkTaggedEmail.IsChecked = columns.Contains("Tagged Email");
                chkDisposable.IsChecked = columns.Contains("Disposable");
                chkFreeEmail.IsChecked = columns.Contains("Free Email");
                chkIsValid.IsChecked = columns.Contains("Is Valid");
                chkMXRecord.IsChecked = columns.Contains("Mx Record");
                chkRoleEmail.IsChecked = columns.Contains("Role Email");
                chkState.IsChecked = columns.Contains("State");
            }

            // Refresh Time
            txtRefreshTime.Text = DatabaseHelper.GetSetting("JobgridRefreshTime");
        }

        private void btnSaveColumns_Click(object sender, RoutedEventArgs e)
        {
            var selectedColumns = new List<string>();
            if (chkDisposable.IsChecked == true) selectedColumns.Add("Disposable");
            if (chkFreeEmail.IsChecked == true) selectedColumns.Add("Free Email");
            if (chkIsValid.IsChecked == true) selectedColumns.Add("Is Valid");
            if (chkMXRecord.IsChecked == true) selectedColumns.Add("Mx Record");
            if (chkRoleEmail.IsChecked == true) selectedColumns.Add("Role Email");
            if (chkState.IsChecked == true) selectedColumns.Add("State");
            if (chkTaggedEmail.IsChecked == true) selectedColumns.Add("Tagged Email");

            // With Disposable and State checked this saves "Disposable,State". With nothing
            // checked it saves an empty string, and on the next load the checkboxes keep their
            // XAML defaults.
            string displayJobsGridColumns = string.Join(",", selectedColumns);
            DatabaseHelper.SaveSetting("ColumnsToShow", displayJobsGridColumns);

            MessageBox.Show("Column settings saved successfully.");
        }

        private void btnSaveRefreshTime_Click(object sender, RoutedEventArgs e)
        {
            // Only whole numbers above zero are saved. "15" is stored as "15", while "0", "-5" and
            // "abc" are rejected.
            if (int.TryParse(txtRefreshTime.Text, out int minutes) && minutes > 0)
            {
                DatabaseHelper.SaveSetting("JobgridRefreshTime", minutes.ToString());
                MessageBox.Show("Refresh time saved successfully.");
            }
            else
            {
                MessageBox.Show("Please enter a valid number of minutes.");
            }
        }

        private async void btnDownloadTemplate_Click(object sender, RoutedEventArgs e)
        {
            string templateUrl = "https://raw.githubusercontent.com/template-owner/Lorralin-Templates/refs/heads/main/Lorralin_BulkEmail_Template.csv";
            // The file goes to the user's Desktop, and File.WriteAllBytes replaces any file of the
            // same name there.
            string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Lorralin_BulkEmail_Template.csv");

            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // The whole file is read into memory before it is written. A network error or
                    // a write error lands in the same catch below.
                    var bytes = await client.GetByteArrayAsync(templateUrl);
                    File.WriteAllBytes(savePath, bytes);
                }

                MessageBox.Show($"Template downloaded to {savePath}");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error downloading template: {ex.Message}");
            }
        }
        
        private void PrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            // With the page's window as Owner, the dialog stays above that window. ShowDialog
            // blocks until the dialog is closed.
            var policyWindow = new PrivacyPolicyWindow
            {
                Owner = Window.GetWindow(this)
            };
            policyWindow.ShowDialog();
        }
    }
}

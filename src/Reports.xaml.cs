/*
 * Exports validation results, chosen either by processed jobs or by a date range, through
 * ExportService using the format, separator, null placeholder and output target set on the page.
 * The constructor fills the job list and shows the job panel. The combo box handler swaps between
 * the job panel and the date panel. For a job with no stored results, the Finish handler fetches
 * them from the API, saves only the emails not already stored, and reloads the job from the
 * database before exporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;

namespace EmailValidatorApp
{
    public partial class Reports : Page
    {
        public Reports()
        {
            InitializeComponent();
            LoadJobs();
            SetupControls();
        }

        private void LoadJobs()
        {
            // Each item must expose Display for its text and a string Id. The Finish handler casts
            // the selected items to JobDisplayItem and reads Id from them.
            var jobs = DatabaseHelper.GetProcessedJobs();
            JobListBox.ItemsSource = jobs;
            JobListBox.DisplayMemberPath = "Display";
            JobListBox.SelectedValuePath = "Id";
        }

        private void ReportByComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run while the XAML is still loading, before the named panels exist,
            // so it does nothing until both are created.
            if (JobSelectionPanel == null || DateSelectionPanel == null)
                return;

            // The item's text picks the panel. "Job" shows the job list, and any other text, or no
            // selection, shows the date pickers.
            var selectedItem = (ReportByComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();

            if (selectedItem == "Job")
            {
                JobSelectionPanel.Visibility = Visibility.Visible;
                DateSelectionPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                JobSelectionPanel.Visibility = Visibility.Collapsed;
                DateSelectionPanel.Visibility = Visibility.Visible;
            }
        }

        private void BrowseFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "All Files|*.*",
                Title = "Select Export File"
            };

            // ShowDialog returns a nullable bool, so a cancelled dialog leaves the path and output
            // choice as they were.
            if (dialog.ShowDialog() == true)
            {
                FilePathTextBox.Text = dialog.FileName;
                // Picking a path also switches output to a file, so the chosen path is used
                // without another click.
                FileRadioButton.IsChecked = true;
                FilePathTextBox.IsEnabled = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // NavigationService is null when the page is not hosted in a navigation frame, and
            // then nothing happens.
            NavigationService?.GoBack();
        }
        private async void Finish_Click(object sender, RoutedEventArgs e)
        {
            List<EmailValidationResponse> dataToExport = new List<EmailValidationResponse> { new EmailValidationResponse() };
            var selectedItem = (ReportByComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();
            List<string> selectedJobIds = new List<string>();
            DateTime? startDate = null;
            DateTime? endDate = null;

            if (selectedItem == "Job")
            {
                // Only the ids are collected here, in the order the list reports its selection.
                selectedJobIds = JobListBox.SelectedItems.Cast<JobDisplayItem>().Select(j => j.Id).ToList();

                if (!selectedJobIds.Any())
                {
                    MessageBox.Show("Please select at least one Job.");
                    return;
                }

                // Every picked job's rows are gathered here, one job after another.
                var exportRows = new List<EmailValidationResponse>();
                foreach (var jobId in selectedJobIds)
                {
                    // A null result means nothing is stored for this job. An empty list is not
                    // null, so it adds no rows and skips the API.
                    dataToExport = DatabaseHelper.LoadValidationResultsFromDb(jobId);
                    if (dataToExport == null)
                    {
                        var apiService = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));
                        List<EmailValidationResponse> apiData;
                        try
                        {
                            apiData = await apiService.FetchJobDataFromApiAsync(jobId);
                        }
                        catch (InvalidOperationException ex)
                        {
                            // No default key is stored, so nothing is fetched or written.
                            MessageBox.Show(ex.Message);
                            // Returning here abandons the whole export, including rows already
                            // gathered for earlier jobs.
                            return;
                        }
                        if (apiData != null && apiData.Any())
                        {
                            // Only emails not yet stored for this job are saved. For example, if
                            // the API returns a, b and c and a is already stored, only b and c are
                            // written.
                            var existingKeys = DatabaseHelper.GetExistingResultEmails(jobId);
                            var newData = apiData.Where(r => !existingKeys.Contains(r.Email)).ToList();
                            if (newData.Any())
                            {
                                DatabaseHelper.SaveValidationResultsToDb(newData, jobId);
                            }
                            // The rows are reloaded from the database so the export uses the
                            // stored rows, not the raw API response.
                            dataToExport = DatabaseHelper.LoadValidationResultsFromDb(jobId);
                        }
                        else
                        {
                            MessageBox.Show("No result data retrieved from API/DB for this job.Something went wrong. Please try again",
                                    "No Data",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                            // Returning here drops the rows gathered for earlier jobs, as the key
                            // error does.
                            return;
                        }
                    }
                    exportRows.AddRange(dataToExport);
                }
                dataToExport = exportRows;
            }
            else if (selectedItem == "Date Range")
            {
                startDate = StartDatePicker.SelectedDate;
                endDate = EndDatePicker.SelectedDate;
                if (startDate == null || endDate == null)
                {
                    MessageBox.Show("Please select both start and end dates.");
                    return;
                }

                DateTime start = startDate.Value;
                // The end date is moved to its last tick. A picked end day at 00:00 becomes
                // 23:59:59.9999999 of that day, so results from any time that day are included.
                DateTime end = endDate.Value.AddDays(1).AddTicks(-1); // includes full end date
                dataToExport = DatabaseHelper.LoadValidationResultsByDateRange(start, end);
            }

            var exportFormat = (ExportFormatComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();
            // The match is case-sensitive. Text containing "comma" gives ",", text containing
            // "semicolon" gives ";", and anything else gives "|".
            var separator = ColumnSeparatorComboBox.Text.Contains("comma") ? "," :
                            ColumnSeparatorComboBox.Text.Contains("semicolon") ? ";" : "|";
            var nullValue = NullValueTextBox.Text;

            // FilePath stays null unless file output is chosen, and clipboard output is set only
            // by its own radio button.
            var options = new ExportOptions
            {
                ReportType = selectedItem,
                JobIds = selectedJobIds,
                StartDate = startDate,
                EndDate = endDate,
                ExportFormat = exportFormat,
                Separator = separator,
                NullValuePlaceholder = nullValue,
                IncludeHeaders = IncludeHeadersCheckBox.IsChecked == true,
                OutputToClipboard = ClipboardRadioButton.IsChecked == true,
                FilePath = FileRadioButton.IsChecked == true ? FilePathTextBox.Text : null
            };

            // With File chosen and no path, nothing would be written.
            if (FileRadioButton.IsChecked == true && string.IsNullOrWhiteSpace(FilePathTextBox.Text))
            {
                MessageBox.Show("Please choose a file to export to.");
                return;
            }

            try
            {
                // The rows and options are exported in one call. Any exception, such as a locked
                // or unreachable file, is caught below.
                ExportService.GenerateReport(options, dataToExport);
            }
            catch (Exception ex)
            {
                // A locked or unreachable file fails here, and nothing is reported as done.
                MessageBox.Show("Export failed: " + ex.Message);
                return;
            }

            MessageBox.Show("Export completed successfully.");
        }


        private void SetupControls()
        {
            // The page starts with the job panel showing, before any combo box change.
            JobSelectionPanel.Visibility = Visibility.Visible;
            DateSelectionPanel.Visibility = Visibility.Collapsed;
        }
    }
}

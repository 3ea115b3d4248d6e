/*
 * Runs a single email check from a WPF page. The Validate button checks the address's syntax
 * locally, confirms the API token balance, fetches the raw validation response and stores it, then
 * fills the status icons, a one-row results grid and a pie chart. ColumnOptions holds the grid
 * columns the user may pick; the constructor seeds it from saved choices, and each successful
 * check rebuilds those columns from it. The CSV export reads back whatever rows and visible
 * columns the grid holds at that moment, so it finds data only after a validation has filled the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;
using EmailValidatorApp.Toast;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EmailValidatorApp
{
    /// <summary>
    /// Interaction logic for SingleEmailPage.xaml
    /// </summary>
    public partial class SingleEmailPage : Page
    {
        /// <summary>
        /// Bound through DataContext, each entry pairs a pickable column header with whether it is
        /// checked. A name produces a grid column only if it matches a case in
        /// ApplyUserSelectedColumns.
        /// </summary>
        public ObservableCollection<ColumnOption> ColumnOptions { get; set; }

        public SingleEmailPage()
        {
            InitializeComponent();

            // The collection must exist before LoadColumns fills it. DataContext is set last so
            // that bindings read the already filled collection.
            ColumnOptions = new ObservableCollection<ColumnOption>();

            LoadColumns();

            DataContext = this;
        }

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            var email = EmailInput.Text.Trim();

            if (string.IsNullOrEmpty(email))
            {

            }
        }

        private async void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so that an early return below leaves no icons from the previous check
            // on screen.
            FormatResultIcon.Text = "";
            MXResultIcon.Text = "";
            ValidResultIcon.Text = "";
            TagResultIcon.Text = "";
            FreeResultIcon.Text = "";
            SupportResultIcon.Text = "";
            DisposableResultIcon.Text = "";


            string email = EmailInput.Text.Trim();

            // 🔍 Check if email is syntactically valid using MailAddress
            try
            {
                // Check syntax via MailAddress only
                var addr = new System.Net.Mail.MailAddress(email);
                if (!addr.Address.Equals(email, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("Invalid email format. Please correct it before validating.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    HideLoader();
                    return;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                // MailAddress throws ArgumentException for an empty address.
                MessageBox.Show("Invalid email format. Please correct it before validating.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                HideLoader();
                return;
            }
            // Show loader until balance check and validation are complete
            ShowLoader();

            // The key is read once here for the balance call, while the service itself receives
            // the provider.
            var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
            string apiKey = apiKeyProvider.GetDefaultApiKeyAsync().Result;
            var service = new EmailValidationService(apiKeyProvider);

            // Check balance
            int? balance = await service.GetAvailableTokenBalanceAsync(apiKey);
            // Null means the balance could not be read at all. It is kept apart from a real
            // balance of zero, which the next check handles.
            if (balance == null)
            {
                MessageBox.Show("Unable to fetch token balance. Please try again or check your API key.", "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
                HideLoader();
                return;
            }

            // At least one token is required, so a balance of 0 or below stops here before any
            // validation request is sent.
            if (balance < 1)
            {
                MessageBox.Show("Insufficient token balance. Please recharge to validate emails.", "Insufficient Balance", MessageBoxButton.OK, MessageBoxImage.Warning);
                HideLoader();
                return;
            }


            // Validate the email

            var responseMessage = await service.GetRawResponseAsync(email);

            // A null response, or any "ERROR::" text from the service, is treated as a failure and
            // shown raw.
            if (responseMessage != null && !responseMessage.StartsWith("ERROR::"))
            {
                // The raw JSON is stored before it is parsed, so it is saved even when it yields
                // no usable response object.
                DatabaseHelper.SaveResult(responseMessage);

                var response = JsonConvert.DeserializeObject<EmailValidationResponse>(responseMessage);

                // Always show the validation panel after a validation attempt
                ValidationStatusPanel.Visibility = Visibility.Visible;

                if (response != null)
                {
                    // Parse properties from the response
                    bool isValid = response.IsValid?.ToLower() == "true";
                    // The flags arrive as strings. Each is true only when it reads "true" (or
                    // "deliverable") in any letter case, and a missing value counts as false.
                    bool isDeliverable = response.State?.ToLower() == "deliverable";
                    bool isFree = response.Free?.ToLower() == "true";
                    bool isRole = response.Role?.ToLower() == "true";
                    bool isDisposable = response.Disposable?.ToLower() == "true";
                    // An empty MXRecord and the literal "NA" both count as having no MX record.
                    bool hasMX = !string.IsNullOrEmpty(response.MXRecord) && response.MXRecord != "NA";
                    bool isTagged = response.Tag?.ToLower() == "true";
                    bool isAcceptAll = response.AcceptAll?.ToLower() == "true";

                    // Risk logic
                    string deliveryRisk = string.Empty;
                    Brush deliveryRiskColor = Brushes.Gray;
                    // A missing or non-numeric score becomes 0, which both the risk label and the
                    // pie chart then treat as the lowest score.
                    int score = int.TryParse(response.Score, out int parsedScore) ? parsedScore : 0;
                    // The risk label is set only for deliverable addresses; otherwise it stays
                    // empty and gray. Scores 0 to 49 give Risky, 50 to 80 give Moderate, and 81 or
                    // more give Good, so 80 is Moderate here but Safe in the pie chart.
                    if (isDeliverable)
                    {
                        if (score < 50)
                        {
                            deliveryRisk = "Risky to send";
                            deliveryRiskColor = Brushes.Red;
                        }
                        else if (score >= 50 && score <= 80)
                        {
                            deliveryRisk = "Moderate risk";
                            deliveryRiskColor = Brushes.Orange;
                        }
                        else if (score > 80)
                        {
                            deliveryRisk = "Good to send";
                            deliveryRiskColor = Brushes.Green;
                        }
                    }

                    // Show status icons
                    FormatResultIcon.Text = isValid ? "✔️" : "❌";
                    FormatResultIcon.Foreground = isValid ? Brushes.Green : Brushes.Red;
                    MXResultIcon.Text = hasMX ? "✔️" : "❌";
                    MXResultIcon.Foreground = hasMX ? Brushes.Green : Brushes.Red;
                    ValidResultIcon.Text = isDeliverable ? "✔️" : "❌";
                    ValidResultIcon.Foreground = isDeliverable ? Brushes.Green : Brushes.Red;
                    TagResultIcon.Text = isTagged ? "✔️" : "❌";
                    TagResultIcon.Foreground = isTagged ? Brushes.Green : Brushes.Red;
                    FreeResultIcon.Text = isFree ? "✔️" : "❌";
                    FreeResultIcon.Foreground = isFree ? Brushes.Green : Brushes.Red;
                    SupportResultIcon.Text = isRole ? "✔️" : "❌";
                    SupportResultIcon.Foreground = isRole ? Brushes.Green : Brushes.Red;
                    DisposableResultIcon.Text = isDisposable ? "✔️" : "❌";
                    DisposableResultIcon.Foreground = isDisposable ? Brushes.Green : Brushes.Red;
                    DeliveryRiskIcon.Text = deliveryRisk;
                    DeliveryRiskIcon.Foreground = deliveryRiskColor;

                    // Display the result in the DataGrid
                    var resultList = new List<EmailValidationResponse>();
                    // The grid gets a one-row list, and ExportToCSV_Click reads ItemsSource back
                    // as this exact list type. CreatedOn is stamped with the local time at which
                    // the result is shown.
                    resultList.Add(response); // Create a list with the result
                    resultList[0].CreatedOn = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    ResultDataGrid.ItemsSource = resultList; // Set the ItemsSource to the list

                    // Checked options keep their ColumnOptions order, and that order becomes the
                    // order in which the columns are appended.
                    var SelectedColumns = ColumnOptions.Where(x => x.IsChecked).Select(x => x.Name).ToList();

                    ApplyUserSelectedColumns(SelectedColumns);

                    // The validity and score read above are used, as in the risk logic.
                    UpdatePieChart(isValid, score); // Update the pie chart

                    // Hide loader after all logic and UI updates are done
                    HideLoader();
                }
                else
                {
                    // Reached when the body deserializes to null, for example when the JSON text
                    // is literally null.
                    MessageBox.Show("Something went wrong. Please contact your admin", "API call failed");
                    HideLoader();
                }
            }
            else
            {
                // Handle failed validation response

                MessageBox.Show($"Request Failed: {responseMessage}", "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
                HideLoader();
            }
        }

        /// <summary>
        /// Shows the top-line loader and starts the storyboard stored under SpinStoryboard in its
        /// resources. If that resource is missing or is not a Storyboard, the null check skips
        /// starting it.
        /// </summary>
        private void ShowLoader()
        {
            TopLineLoader.Visibility = Visibility.Visible;
            var storyboard = TopLineLoader.Resources["SpinStoryboard"] as Storyboard;
            storyboard?.Begin();
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the loader's layout space, so the page does not shift.
        /// The validation error paths call this before ShowLoader; there it only re-hides the
        /// loader and stops an idle storyboard.
        /// </summary>
        private void HideLoader()
        {
            TopLineLoader.Visibility = Visibility.Hidden;
            var storyboard = TopLineLoader.Resources["SpinStoryboard"] as Storyboard;
            storyboard?.Stop();
        }

        /// <summary>
        /// Writes the grid's rows to a chosen CSV file. Only visible columns are written, in the
        /// order of the Columns collection, with each header taken from the column header.
        /// </summary>
        private void ExportToCSV_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null unless ItemsSource is a List of responses, as the validate
            // handler sets it. An unfilled grid therefore ends here.
            var dataList = ResultDataGrid.ItemsSource as List<EmailValidationResponse>;
            if (dataList == null || dataList.Count == 0)
            {
                MessageBox.Show("No data to export.");
                return;
            }

            var saveFileDialog = new SaveFileDialog
            {
                FileName = $"EmailValidationResult_{DateTime.Now:yyyyMMdd_HHmmss}", // Default file name
                DefaultExt = ".csv",
                Filter = "CSV files (*.csv)|*.csv"
            };

            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The writer is disposed at the end of this block, which closes the file. The
                    // Cast below requires every visible column to be a DataGridTextColumn, as are
                    // all the columns that ApplyUserSelectedColumns adds.
                    using (var writer = new StreamWriter(saveFileDialog.FileName))
                    {
                        // Get only visible columns
                        var visibleColumns = ResultDataGrid.Columns
                            .Where(c => c.Visibility == Visibility.Visible)
                            .Cast<DataGridTextColumn>()
                            .ToList();

                        // Write headers (only for visible columns)
                        writer.WriteLine(string.Join(",", visibleColumns.Select(c => c.Header?.ToString())));

                        // Write data rows (only for visible columns)
                        foreach (var row in dataList)
                        {
                            var rowValues = new List<string>();
                            foreach (var column in visibleColumns)
                            {
                                var binding = column.Binding as System.Windows.Data.Binding;
                                if (binding?.Path != null)
                                {
                                    var propertyPath = binding.Path.Path;
                                    // The value is read by reflection, using the binding path as a
                                    // property name, so only single-property paths such as
                                    // "MXRecord" resolve. An unmatched name gives null, which is
                                    // written as an empty quoted field.
                                    var value = row?.GetType().GetProperty(propertyPath)?.GetValue(row, null);
                                    rowValues.Add($"\"{value}\""); // Wrap value in quotes to handle commas
                                }
                            }
                            writer.WriteLine(string.Join(",", rowValues));
                        }

                        MessageBox.Show("CSV exported successfully.");
                    }
                }
            }
            catch (IOException ex)
            {
                // Any IOException, such as a target file locked by another program, ends here and
                // shows the file-in-use message.
                MessageBox.Show("The file is already open. Please close it and try again.", "File In Use", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Rebuilds the chart as two slices summing to 100: the status slice holds 100 - score and
        /// the green slice holds score. For example, a valid address with score 70 gives an orange
        /// Moderate slice of 30 and a green slice of 70. An invalid address with the same score
        /// keeps those sizes, but its status slice is red.
        /// </summary>
        private void UpdatePieChart(bool isValid, int score)
        {
            ValidationPieChart.Series.Clear();

            string statusText;
            Brush statusColor;

            if (!isValid)
            {
                statusText = "Invalid Email";
                statusColor = Brushes.Red;
            }
            else if (score < 50)
            {
                statusText = "Risky";
                statusColor = Brushes.OrangeRed;
            }
            else if (score < 80)
            {
                statusText = "Moderate";
                statusColor = Brushes.Orange;
            }
            else
            {
                statusText = "Safe";
                statusColor = Brushes.Green;
            }

            ValidationPieChart.Series = new SeriesCollection
            {
                        new PieSeries
                        {
                            Title = statusText,
                            Values = new ChartValues<int>{100 - score},
                            Fill = statusColor,
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "Safe",
                            Values = new ChartValues<int>{score},
                            Fill = Brushes.Green,
                            DataLabels = true
                        }
                    };
        }

        /// <summary>
        /// Seeds ColumnOptions from the fixed list of pickable headers and checks each one found in
        /// the saved selection. A saved name that is not in this list is ignored.
        /// </summary>
        private void LoadColumns()
        {
            var savedColumns = DatabaseHelper.GetSelectedColumns();
            // Fetch column names from the DataGrid
            var columnNames = new List<string> { "State", "Free Email", "Role Email", "Disposable", "Tagged Email", "Is Valid", "Mx Record" };

            foreach (var columnName in columnNames)
            {
                ColumnOptions.Add(new ColumnOption
                {
                    Name = columnName,
                    IsChecked = savedColumns.Contains(columnName)
                });
            }
        }

        /// <summary>
        /// Removes every pickable column from the grid, then appends one column for each selected
        /// name. A name without a matching case adds nothing. Columns that cannot be picked keep
        /// their place ahead of the appended ones.
        /// </summary>
        private void ApplyUserSelectedColumns(List<string> selectedColumns)
        {
            // Walks backward so that RemoveAt does not shift the indices still to be visited.
            for (int i = ResultDataGrid.Columns.Count - 1; i >= 0; i--)
            {
                var column = ResultDataGrid.Columns[i];
                string headerName = column.Header.ToString();

                // Every column the user can choose is removed, whether or not it was saved when
                // the page was built. Any other column stays.
                if (ColumnOptions.Any(option => option.Name == headerName))
                {
                    ResultDataGrid.Columns.RemoveAt(i); // Remove user-selected column
                }
            }

            // Add selected columns dynamically
            foreach (var columnName in selectedColumns)
            {
                // Each header must equal its ColumnOption name so that the removal pass finds the
                // column on the next call. Each binding path names a response property that the
                // CSV export reads.
                switch (columnName)
                {
                    case "State":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "State",
                            Binding = new System.Windows.Data.Binding("State")
                        });
                        break;
                    case "Is Valid":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Is Valid",
                            Binding = new System.Windows.Data.Binding("IsValid")
                        });
                        break;
                    case "Free Email":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Free Email",
                            Binding = new System.Windows.Data.Binding("Free")
                        });
                        break;
                    case "Role Email":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Role Email",
                            Binding = new System.Windows.Data.Binding("Role")
                        });
                        break;
                    case "Disposable":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Disposable",
                            Binding = new System.Windows.Data.Binding("Disposable")
                        });
                        break;
                    case "Tagged Email":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Tagged Email",
                            Binding = new System.Windows.Data.Binding("Tag")
                        });
                        break;
                    case "Mx Record":
                        ResultDataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = "Mx Record",
                            Binding = new System.Windows.Data.Binding("MXRecord")
                        });
                        break;
                }
            }

        }
    }
}

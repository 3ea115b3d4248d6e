/*
 * Lets the user pick a .csv or .xlsx file of addresses, checks each address locally with
 * MailAddress, and splits them into a valid list and an invalid list with reasons. On request, it
 * sends the valid list as a bulk job through EmailValidationService, after checking the token
 * balance, and records the job through DatabaseHelper. A DispatcherTimer polls the API for jobs
 * not yet marked with the completed message, writes their status to the database, pulls stored
 * results for them, and reloads the job grid. The timer stops when a pass sees no polled job
 * report another status. Submit_Click must run before ProceedValidation_Click or the invalid-email
 * export, because it fills validEmails and invalidEmails, which those handlers read. The jobs list
 * backs the grid and the search filter, and several handlers replace or refill it.
 */
using ExcelDataReader;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;
using static EmailValidatorApp.Services.EmailValidationService;

namespace EmailValidatorApp
{
    /// <summary>
    /// Interaction logic for BulkEmailPage.xaml
    /// </summary>
    public partial class BulkEmailPage : Page, INotifyPropertyChanged
    {

        /// <summary>
        /// Raised for JobListView and RefreshIntervalLabel, so bindings that go through DataContext
        /// = this see their new values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Addresses that passed ValidateEmailWithReason in the last Submit_Click.
        /// ProcessUploadedFile may cut it down to the token balance. Submit_Click and
        /// ClearBulkFields_Click empty it.
        /// </summary>
        private List<string> validEmails = new List<string>();
        /// <summary>
        /// Pairs of address and reason text for the export. It is a list rather than a dictionary,
        /// so a repeated bad address appears once per occurrence.
        /// </summary>
        private List<KeyValuePair<string, string>> invalidEmails = new List<KeyValuePair<string, string>>();
        private string uploadedFilePath = string.Empty;
        /// <summary>
        /// Collection view over the jobs list that carries the search filter. It is rebuilt
        /// whenever the search text changes.
        /// </summary>
        private ICollectionView _jobListView;
        /// <summary>
        /// The setter raises PropertyChanged only when a different view instance is assigned.
        /// </summary>
        public ICollectionView JobListView
        {
            get => _jobListView;
            set
            {
                if (_jobListView != value)
                {
                    _jobListView = value;
                    OnPropertyChanged(nameof(JobListView));
                }
            }
        }
        /// <summary>
        /// Lower-cased search text. An empty value lets every job through FilterJob.
        /// </summary>
        private string _currentFilter = string.Empty;

        /// <summary>
        /// Polls job status. The constructor builds one from the database interval,
        /// BulkEmailPage_Loaded replaces it with a one-minute timer, and ProcessUploadedFile
        /// restarts it after each submit.
        /// </summary>
        DispatcherTimer _refreshTimer;
        /// <summary>
        /// Jobs read from the database. RefreshJobGrid and ProcessUploadedFile replace it, and
        /// DeleteBulkList_Click refills the same instance in place.
        /// </summary>
        private List<BulkJobModel> jobs;
        /// <summary>
        /// The minute value the current interval was built from. CheckAndUpdateRefreshInterval
        /// compares the stored setting against it.
        /// </summary>
        int _currentRefreshMinutes;
        private string _refreshIntervalLabel;
        
        /// <summary>
        /// Compared by ordinal, case-sensitive equality. Jobs whose status equals it are skipped by
        /// the pollers and are the only ones LoadBulkData_Click will load.
        /// </summary>
        private const string CompletedStatus = "Your batch has been processed successfully.";
        private bool _internalChange = false;

        /// <summary>
        /// InitializeComponent has to run first, because the named controls used below, such as
        /// JobGrid, exist only after it.
        /// </summary>
        public BulkEmailPage()
        {
            InitializeComponent();
            DataContext = this;

            // Loading into the field before taking the default view makes the view wrap this exact
            // list instance.
            jobs = DatabaseHelper.LoadBulkJobsFromDatabase();
            _jobListView = CollectionViewSource.GetDefaultView(jobs);
            JobGrid.ItemsSource = _jobListView;

            _currentRefreshMinutes = DatabaseHelper.GetJobGridRefreshTime();
            
            RefreshIntervalLabel = $"⏰ Data refreshes every {_currentRefreshMinutes} min!";

            // This timer runs until the Loaded handler stops it and installs its own.
            _refreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(_currentRefreshMinutes)
            };

            // Attach the timer tick event
            _refreshTimer.Tick += async (s, e) =>
            {
                // The interval check runs after the status pass finishes, so a changed setting
                // takes effect for later ticks.
                await RefreshBulkJobStatusAsync();

                // ✅ Check if interval changed and update timer
                CheckAndUpdateRefreshInterval();
            };

            // Start the timer
            _refreshTimer.Start();
        }

        /// <summary>
        /// Re-reads the stored interval and changes the timer and label only when it differs. For
        /// example, a setting changed from 5 to 10 makes the timer fire every 10 minutes, and the
        /// label then reads 10 min.
        /// </summary>
        private void CheckAndUpdateRefreshInterval()
        {
            int newRefreshMinutes = DatabaseHelper.GetJobGridRefreshTime();

            if (newRefreshMinutes != _currentRefreshMinutes)
            {
                _refreshTimer.Interval = TimeSpan.FromMinutes(newRefreshMinutes);
                _currentRefreshMinutes = newRefreshMinutes;

                // Update the label
                RefreshIntervalLabel = $"⏰ Data refreshes every {newRefreshMinutes} min!";
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the text is the same.
        /// </summary>
        public string RefreshIntervalLabel
        {
            get => _refreshIntervalLabel;
            set
            {
                _refreshIntervalLabel = value;
                OnPropertyChanged(nameof(RefreshIntervalLabel));
            }
        }
        /// <summary>
        /// The dialog filter only offers .csv and .xlsx, but a typed file name can bypass it, so
        /// the extension is checked again. ToLower lets ".CSV" or ".XLSX" through.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv|Excel Files (*.xlsx)|*.xlsx"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                string selectedFile = openFileDialog.FileName;
                string extension = Path.GetExtension(selectedFile).ToLower();

                if (extension == ".csv" || extension == ".xlsx")
                {
                    FilePathBox.Text = selectedFile;
                    uploadedFilePath = selectedFile;
                }
                else
                {
                    MessageBox.Show("Invalid file type. Please select a .csv or .xlsx file.", "Invalid File", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Works on the validEmails built by an earlier Submit_Click. It checks the token balance,
        /// may shorten the list, submits the job, stores it, restarts polling, rebuilds the grid
        /// and resets the form. Being async void, it handles its own exceptions, because callers
        /// cannot observe them.
        /// </summary>
        private async void ProcessUploadedFile(string filePath, string listName)
        {

            try
            {
                ShowLoader();
                // An empty list ends here, and the finally block still hides the loader.
                if (validEmails.Count == 0)
                {
                    // No emails pass preliminary filter, handle as needed
                    System.Windows.MessageBox.Show("No valid email addresses found in the file.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
                // The default key is read before the service is built and is passed only to the
                // balance query.
                string apiKey = apiKeyProvider.GetDefaultApiKeyAsync().Result;
                var service = new EmailValidationService(apiKeyProvider);


                // 🔹 Fetch available tokens
                int? availableTokens = await service.GetAvailableTokenBalanceAsync(apiKey);

                // A null balance means the balance could not be read, so nothing is submitted.
                if (availableTokens == null)
                {
                    MessageBox.Show("Unable to fetch token balance. Please try again or check your API key.", "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // 🔹 Limit emails if needed
                if (validEmails.Count > availableTokens)
                {
                    // Example: with 1200 addresses and 1000 tokens, Yes keeps the first 1000 in
                    // file order and No ends without submitting.
                    var result = MessageBox.Show(
                        $"You have {availableTokens} tokens available, but {validEmails.Count} emails. " +
                        $"Only the first {availableTokens} emails will be processed. Do you wish to continue?",
                        "Token Limit Exceeded", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // The trimmed list replaces the field, so the count saved below and later
                        // uses see 1000 rather than 1200.
                        validEmails = validEmails.Take(availableTokens.Value).ToList();
                    }
                    else
                    {
                        HideLoader();
                        return;
                    }
                }
                // The response and the count actually sent are stored together, so the database
                // count matches what the API received.
                BulkEmailResponse response = await service.SubmitBulkEmailJobAsync(listName, validEmails);
                // Save the job to the database
                DatabaseHelper.SaveBulkJobToDatabase(listName, response, validEmails.Count);
                // The timer stops once every job is done, so it starts again for the new one.
                _refreshTimer.Start();

                // After the success message, the jobs field is reloaded and the grid shows a fresh
                // ObservableCollection copy of it.
                System.Windows.MessageBox.Show("Bulk validation job submitted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // Refresh the JobStatus DataGrid
                JobGrid.ItemsSource = null; // Clear the binding
                // Items.Clear is only allowed while ItemsSource is null; with a source bound it
                // throws. The jobs are loaded into the field, so the search filters this list.
                JobGrid.Items.Clear(); // Clear any items in the grid
                                       // Force DataGrid refresh by resetting the ItemsSource
                jobs = DatabaseHelper.LoadBulkJobsFromDatabase();

                // Convert the list to an ObservableCollection<BulkJobModel>
                JobGrid.ItemsSource = new ObservableCollection<BulkJobModel>(jobs);

                // Reset form
                txtBulkListName.Text = string.Empty;
                // The file box and count labels are cleared, but the address lists themselves stay
                // as they were.
                FilePathBox.Text = string.Empty;
                txtValidCount.Text = $"✔ Valid Emails for Processing: ";
                txtInvalidCount.Text = $"❌ Invalid Emails Detected: ";
            }
            catch (Exception ex)
            {
                // Any failure, from the API, the database or key lookup, ends up here, and the
                // finally block hides the loader.
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                HideLoader();
            }
        }
        bool IsValidEmailPreSummery(string email)
        {
            try
            {
                var mailAddress = new MailAddress(email);
                return mailAddress.Address == email; // Ensures no invalid characters
            }
            catch
            {
                return false;
            }
        }
        private EmailValidationResult ValidateEmailWithReason(string email)
        {
            // Blank CSV rows reach here as an empty string after trimming, so they count as
            // invalid entries.
            if (string.IsNullOrWhiteSpace(email))
            {
                return new EmailValidationResult
                {
                    Email = email,
                    IsValid = false,
                    Reason = "Email is empty or whitespace"
                };
            }

            try
            {
                var mailAddress = new MailAddress(email);

                // Validate against trimmed source to ensure no invalid chars like spaces
                bool isSimpleValid = mailAddress.Address.Equals(email, StringComparison.OrdinalIgnoreCase);

                return new EmailValidationResult
                {
                    Email = email,
                    IsValid = isSimpleValid,
                    Reason = isSimpleValid
                        ? string.Empty
                        : "Email contains invalid characters or format mismatch"
                };
            }
            catch (FormatException)
            {
                return new EmailValidationResult
                {
                    Email = email,
                    IsValid = false,
                    Reason = "Invalid email format"
                };
            }
            catch (Exception ex)
            {
                // Any other exception's message becomes the reason text. It may contain commas,
                // which the export later quotes.
                return new EmailValidationResult
                {
                    Email = email,
                    IsValid = false,
                    Reason = $"Unexpected error: {ex.Message}"
                };
            }
        }


        /// <summary>
        /// Reads a .csv as plain text lines with the address in each line's first field, after
        /// trimming, and an .xlsx through LoadEmailsFromFile. Both lists are cleared first so
        /// repeated submits don't accumulate.
        /// </summary>
        private async void Submit_Click(object sender, RoutedEventArgs e)
        {
            // Both inputs are trimmed, so a name of only spaces counts as missing.
            string listName = txtBulkListName.Text.Trim();
            string filePath = FilePathBox.Text.Trim();

            var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
            var service = new EmailValidationService(apiKeyProvider);

            // The list name is checked before the file, so its message shows first when both are
            // empty.
            if (string.IsNullOrEmpty(listName))
            {
                System.Windows.MessageBox.Show("Bulk List Name is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                System.Windows.MessageBox.Show("Please select a file to upload.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                ShowLoader();
                // Both lists are cleared before reading, so a file that fails partway leaves only
                // the rows read so far.
                validEmails.Clear();
                invalidEmails.Clear();

                // LoadEmailsFromFile has dropped a workbook's header cell already.
                bool isWorkbook = Path.GetExtension(filePath).ToLower() == ".xlsx";
                // File.ReadLines is lazy, so the CSV is actually read inside the foreach, within
                // the try, and read errors are caught there. For a workbook, LoadEmailsFromFile
                // has already kept only cells that pass IsValidEmail, so invalid workbook cells
                // are counted in neither list.
                var lines = isWorkbook ? LoadEmailsFromFile(filePath) : File.ReadLines(filePath);
                // The first line of a .csv is always treated as a header and skipped, even if it
                // holds an address, so a one-line file yields no addresses.
                bool firstLineSkipped = isWorkbook;

                foreach (var line in lines)
                {
                    if (!firstLineSkipped)
                    {
                        firstLineSkipped = true;
                        continue; // Skip the first line
                    }

                    // A .csv row may hold more columns, and the address is its first field.
                    string email = line.Split(',')[0].Trim();
                    var validation = ValidateEmailWithReason(email);
                    

                    if (!validation.IsValid)
                    {
                        invalidEmails.Add(new KeyValuePair<string, string>(email, validation.Reason));
                    }
                    else
                    {
                        validEmails.Add(email);
                    }
                }

                // Example: a CSV with a header and three rows, one of them "bob@", shows 2 valid
                // and 1 invalid.
                txtValidCount.Text = $"✔ Valid Emails for Processing: {validEmails.Count}";
                txtInvalidCount.Text = $"❌ Invalid Emails Detected: {invalidEmails.Count}";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                HideLoader();
            }
        }

        /// <summary>
        /// Empties both lists, so ProceedValidation_Click and the export have nothing to use until
        /// the next Submit_Click.
        /// </summary>
        private void ClearBulkFields_Click(object sender, RoutedEventArgs e)
        {
            txtBulkListName.Text = string.Empty;
            FilePathBox.Text = string.Empty;
            txtBulkListName.Focus();
            txtValidCount.Text = $"✔ Valid Emails for Processing: ";
            txtInvalidCount.Text = $"❌ Invalid Emails Detected: ";
            validEmails.Clear();
            invalidEmails.Clear();
        }
        /// <summary>
        /// Deletes the rows whose checkbox is ticked together with the rows highlighted in the grid.
        /// </summary>
        private async void DeleteBulkList_Click(object sender, RoutedEventArgs e)
        {
            // Union merges ticked and highlighted rows and drops a job that appears in both, using
            // the type's default equality.
            var selectedJobs = JobGrid.SelectedItems.Cast<BulkJobModel>()
                .Union(JobGrid.Items.OfType<BulkJobModel>().Where(j => j.IsSelected))
                .ToList();

            if (!selectedJobs.Any())
            {
                System.Windows.MessageBox.Show("Please select at least one list to delete.");
                return;
            }

            // Build confirmation message with list names
            var jobNames = string.Join("\n  - ", selectedJobs.Select(j => j.BulkListName));

            // Example: jobs named A and B produce the text "…list(s)?\n  - A\n  - B".
            var confirm = System.Windows.MessageBox.Show(
                "Are you sure you want to delete the following list(s)?\n  - " + jobNames,
                "Confirm Deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (confirm == MessageBoxResult.Yes)
            {
                // The delete is awaited before the reload, so the deleted rows do not come back
                // from the database.
                await DatabaseHelper.DeleteBulkJobsAsync(selectedJobs.Select(j => j.JobId).ToList());


                //// 🔹 Reset all toggle button states before checkbox deletion
                foreach (var j in jobs) { j.IsSelected = false; }


                // Refresh DataGrid
                var updatedJobs = DatabaseHelper.LoadBulkJobsFromDatabase();
                // The list is refilled in place rather than replaced, so the default view built
                // over it in the constructor still refers to the same instance.
                jobs.Clear();
                jobs.AddRange(updatedJobs);

                // List<T> raises no change notifications, so setting ItemsSource to null and back
                // makes the grid read the list again.
                JobGrid.ItemsSource = null;
                JobGrid.ItemsSource = jobs;
            }
        }
        private async void LoadBulkData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern also rejects a null SelectedItem. Only the single highlighted row is
                // used, not ticked rows.
                if (JobGrid.SelectedItem is not BulkJobModel selectedJob)
                {
                    System.Windows.MessageBox.Show("Please select a job from the list.");
                    return;
                }

                // The status must equal the completed message exactly; any other text, including a
                // null status, counts as in progress.
                if (selectedJob.Status != CompletedStatus)
                {
                    System.Windows.MessageBox.Show("The selected batch is currently in progress. Please wait until the batch processing completes before loading data.", "Batch In Progress", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ShowLoader(); // Show your loading indicator

                string jobId = selectedJob.JobId;

                // Check if all results processed already
                int batchCnt = DatabaseHelper.GetTotalRecordsCount(jobId);
                // These two counts decide between reading stored results and asking the API, as
                // the comment below explains.
                int resultCnt = DatabaseHelper.GetValidationResultCountForJob(jobId);

                List<EmailValidationResponse> results;

                // Cached path: when stored results equal the job's total record count and that
                // count is above zero, no API call is made. For example, 500 of 500 stored reads
                // from the database, 320 of 500 fetches from the API and tops up, and 0 of 0 also
                // goes to the API.
                if (resultCnt == batchCnt && resultCnt > 0)
                {
                    results = DatabaseHelper.LoadValidationResultsFromDb(jobId);
                }
                else
                {
                    var service = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));
                    var apiResults = await service.FetchJobDataFromApiAsync(jobId);
                    // No API data clears the result grid. The finally block still hides the
                    // loader.
                    if (apiResults == null || !apiResults.Any())
                    {
                        MessageBox.Show("No result data retrieved from API for this job.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information);
                        BulkResultGrid.ItemsSource = null;
                        return;
                    }

                    // Only addresses not already stored are saved, so repeated loads don't store
                    // duplicates. Example: 500 from the API with 320 already stored saves only the
                    // 180 that are missing.
                    var existingKeys = DatabaseHelper.GetExistingResultEmails(jobId);
                    var newResults = apiResults.Where(r => !existingKeys.Contains(r.Email)).ToList();

                    if (newResults.Any())
                    {
                        DatabaseHelper.SaveValidationResultsToDb(newResults, jobId);
                    }

                    // The grid always shows rows read back from the database, never the raw API
                    // list.
                    results = DatabaseHelper.LoadValidationResultsFromDb(jobId);
                }

                BulkResultGrid.ItemsSource = results;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error while loading the data. " + ex.Message);
            }
            finally
            {
                HideLoader(); // Hide loader even if exception
            }
        }

        /// <summary>
        /// The same top-up as in LoadBulkData_Click, but it leaves the result grid alone unless no
        /// data comes back. As async void, it is started without being awaited, so callers go on at
        /// once, and its errors surface only through its own message box.
        /// </summary>
        private async void LoadBulkData_RefreshAutomatically(string jobId)
        {
            try
            {
                // Check if all results processed already
                int batchCnt = DatabaseHelper.GetTotalRecordsCount(jobId);
                int resultCnt = DatabaseHelper.GetValidationResultCountForJob(jobId);

                // This is the opposite of the cached test in LoadBulkData_Click. For example, 500
                // of 500 stored skips the API call, while 0 of 0 makes it.
                if (resultCnt != batchCnt || resultCnt <= 0)
                {
                    var service = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));
                    var apiResults = await service.FetchJobDataFromApiAsync(jobId);
                    if (apiResults == null || !apiResults.Any())
                    {
                        MessageBox.Show("No result data retrieved from API for this job.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information);
                        BulkResultGrid.ItemsSource = null;
                        return;
                    }

                    var existingKeys = DatabaseHelper.GetExistingResultEmails(jobId);
                    var newResults = apiResults.Where(r => !existingKeys.Contains(r.Email)).ToList();

                    if (newResults.Any())
                    {
                        DatabaseHelper.SaveValidationResultsToDb(newResults, jobId);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error while loading the data. " + ex.Message);
            }
            
        }
        /// <summary>
        /// RefreshBulkJobStatus is async void and returns at its first await, so RefreshJobGrid may
        /// reload before any new status is written. That pass reloads the grid again when it
        /// finishes.
        /// </summary>
        private void RefreshJobs_Click(object sender, RoutedEventArgs e)
        {
            RefreshBulkJobStatus(sender, e);
            RefreshJobGrid();            
        }
        /// <summary>
        /// If the resource key is absent, the as-cast gives null and the ?. skips starting the
        /// animation.
        /// </summary>
        private void ShowLoader()
        {
            BulkMainProgressBar.Visibility = Visibility.Visible;
            (BulkMainProgressBar.Resources["SpinStoryboard"] as Storyboard)?.Begin();
        }

        private void HideLoader()
        {
            BulkMainProgressBar.Visibility = Visibility.Hidden;
            (BulkMainProgressBar.Resources["SpinStoryboard"] as Storyboard)?.Stop();
        }
        /// <summary>
        /// Returns only first-column values that pass IsValidEmail, so header text and bad rows are
        /// dropped without any message. For .xlsx, only the first sheet is read, and every row,
        /// including the first, goes through that check.
        /// </summary>
        public List<string> LoadEmailsFromFile(string filePath)
        {
            var emails = new List<string>();
            string ext = Path.GetExtension(filePath).ToLower();

            if (ext == ".csv")
            {
                foreach (var line in File.ReadLines(filePath))
                {
                    var parts = line.Split(',');
                    if (parts.Length > 0 && IsValidEmail(parts[0]))
                        emails.Add(parts[0].Trim());
                }
            }
            else if (ext == ".xlsx")
            {
                // IMPORTANT: Register providers before using ExcelDataReader
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // The file is opened read-only, and both the stream and the reader are disposed
                // when the block ends.
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    // AsDataSet loads the whole workbook into memory. Tables[0] is the first
                    // sheet.
                    var result = reader.AsDataSet();
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        // An empty cell comes back as DBNull, whose ToString is an empty string,
                        // so IsNullOrEmpty rejects it.
                        string email = row[0]?.ToString();
                        if (!string.IsNullOrEmpty(email) && IsValidEmail(email))
                            emails.Add(email.Trim());
                    }
                }
            }
            else
            {
                // Other extensions show this message and return an empty list rather than
                // throwing.
                System.Windows.MessageBox.Show("Unsupported file format. Only .csv and .xlsx are supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return emails;
        }
        /// <summary>
        /// Same rule as IsValidEmailPreSummery: an exact, case-sensitive match between the parsed
        /// Address and the input.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var mailAddress = new MailAddress(email);
                return mailAddress.Address == email;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// RefreshJobGrid and ProcessUploadedFile bind the grid to other objects, so each keystroke
        /// first rebinds it to the default view of the current jobs list. That call filters with
        /// the previous text, and the lines below set the new text and refresh again.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshJobListView(jobs);
            _currentFilter = txtSearch.Text?.ToLower() ?? string.Empty;

            // Attach filter to view
            _jobListView.Filter = FilterJob;

            // Refresh view
            _jobListView.Refresh();
        }
        /// <summary>
        /// Case-insensitive substring match on list name, job id or status. A null field never
        /// matches. Example: the filter "abc" matches a list named "ABC leads". Items that are not
        /// jobs are hidden.
        /// </summary>
        private bool FilterJob(object obj)
        {
            if (!(obj is BulkJobModel job)) return false;
            if (string.IsNullOrEmpty(_currentFilter)) return true;

            return (job.BulkListName?.ToLower().Contains(_currentFilter) ?? false) ||
                   (job.JobId?.ToLower().Contains(_currentFilter) ?? false) ||
                   (job.Status?.ToLower().Contains(_currentFilter) ?? false);
        }
        /// <summary>
        /// The parameter hides the field of the same name. GetDefaultView returns the same view for
        /// the same list instance, so the filter stays attached to that list.
        /// </summary>
        private void RefreshJobListView(List<BulkJobModel> jobs)
        {
            _jobListView = CollectionViewSource.GetDefaultView(jobs);
            JobGrid.ItemsSource = _jobListView;
            _jobListView.Filter = FilterJob;
            _jobListView.Refresh();
        }
        /// <summary>
        /// Writes the invalidEmails pairs from the last Submit_Click as a two-column CSV with a
        /// header row.
        /// </summary>
        private void DownloadInvalidEmails_Click(object sender, RoutedEventArgs e)
        {
            if (invalidEmails.Count == 0)
            {
                System.Windows.MessageBox.Show("No invalid emails to export.");
                return;
            }

            var outputLines = new List<string>();
            outputLines.Add("Email,Reason");  // CSV header

            // Values containing a comma are wrapped in quotes so the two-column layout holds, and
            // quotes inside them are doubled. For example, a reason "Unexpected error: a, b" is
            // written as "\"Unexpected error: a, b\"".
            string Escape(string value) => value.Contains(",") ? $"\"{value.Replace("\"", "\"\"")}\"" : value;

            foreach (var pair in invalidEmails)
            {
                // Escape commas and quotes if needed
                string emailEscaped = Escape(pair.Key);
                string reasonEscaped = Escape(pair.Value);

                outputLines.Add($"{emailEscaped},{reasonEscaped}");
            }

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv",
                FileName = "InvalidEmails.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // WriteAllLines replaces any existing file at the chosen path.
                File.WriteAllLines(saveFileDialog.FileName, outputLines);
                System.Windows.MessageBox.Show("Invalid emails exported successfully.");
            }
        }
        /// <summary>
        /// Needs a prior Submit_Click, since validEmails is filled only there.
        /// </summary>
        private async void ProceedValidation_Click(object sender, RoutedEventArgs e)
        {
            if (validEmails.Count == 0)
            {
                System.Windows.MessageBox.Show("No valid emails to process.");
                return;
            }
            // SubmitBulkValidation is async void and is not awaited, so this handler returns right
            // away.
            SubmitBulkValidation(validEmails);
        }
        /// <summary>
        /// The count in the confirmation is taken before any token trimming. For example, it shows
        /// 1200, and ProcessUploadedFile may then offer to cut that to the token balance.
        /// </summary>
        private async void SubmitBulkValidation(List<string> emailsToValidate)
        {
            string listName = txtBulkListName.Text.Trim();
            string filePath = FilePathBox.Text.Trim();

            var confirm = System.Windows.MessageBox.Show(
                $"Proceeding with {emailsToValidate.Count} valid emails.\nDo you want to continue?",
                "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (confirm == MessageBoxResult.Yes)
            {
                ProcessUploadedFile(filePath, listName);
            }
        }
        /// <summary>
        /// The manual, sequential status pass, shown with the loader. The local jobs hides the
        /// field, and the field is updated only through RefreshJobGrid. allCompleted starts true
        /// and turns false only for a job whose new status is not the completed message.
        /// </summary>
        private async void RefreshBulkJobStatus(object sender, EventArgs e)
        {
            ShowLoader();
            try
            {
                //// Get the latest batches from your DB or API
                var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
                var service = new EmailValidationService(apiKeyProvider);
                var jobs = DatabaseHelper.LoadBulkJobsFromDatabase();

                bool allCompleted = true;

                foreach (var job in jobs)
                {
                    if (job.Status != CompletedStatus)
                    {
                        var jobStatus = await service.GetJobStatusFromApi(job.JobId);
                        if (jobStatus != null)
                        {
                            DatabaseHelper.UpdateJobStatusInDatabase(job.JobId, jobStatus.Message, jobStatus.Processed, jobStatus.Total);
                            // Started, not awaited, for every job whose status came back, finished
                            // or not, so result fetching runs alongside the rest of the loop.
                            LoadBulkData_RefreshAutomatically(job.JobId);
                            if (jobStatus.Message != CompletedStatus)
                            {
                                allCompleted = false;
                            }
                        }
                    }
                }
                // Refresh the DataGrid
                RefreshJobGrid();

                // Stop the dispatcher timer if all jobs are finished
                if (allCompleted)
                {
                    // A stopped timer runs again only when ProcessUploadedFile or
                    // InitializeAutoRefresh starts it.
                    _refreshTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                HideLoader();
            }
        }
        /// <summary>
        /// The timer's status pass. It polls unfinished jobs concurrently, shows no loader, and
        /// writes errors to standard error instead of dialogs, so a failing tick does not pop up a
        /// box. A job that throws sets allCompleted to false, which keeps the timer running.
        /// </summary>
        private async Task RefreshBulkJobStatusAsync()
        {
            try
            {
                var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
                var service = new EmailValidationService(apiKeyProvider);
                var jobs = DatabaseHelper.LoadBulkJobsFromDatabase();
                bool allCompleted = true;

                // Several iterations can run at once, so allCompleted is written from several
                // worker threads.
                await Parallel.ForEachAsync(jobs, async (job, ct) =>
                {
                    if (job.Status != CompletedStatus)
                    {
                        try
                        {
                            var jobStatus = await service.GetJobStatusFromApi(job.JobId);
                            if (jobStatus != null)
                            {
                                // The status is written to the database before the completed
                                // check, so the reload below sees the new value.
                                DatabaseHelper.UpdateJobStatusInDatabase(job.JobId, jobStatus.Message, jobStatus.Processed, jobStatus.Total);

                                if (jobStatus.Message != CompletedStatus)
                                {
                                    allCompleted = false;
                                }

                                if (jobStatus.Message == CompletedStatus)
                                {
                                    // This body runs on worker threads, so the result grid, the
                                    // message boxes and the toast are reached on the UI thread.
                                    Dispatcher.Invoke(() =>
                                    {
                                        LoadBulkData_RefreshAutomatically(job.JobId);
                                        Toast.NotificationManager.ShowToast("Emailyze", $"Your batch '{job.BulkListName}' has been processed successfully.");
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine($"Error updating job {job.JobId}: {ex.Message}");
                            allCompleted = false;
                        }
                    }
                });

                // Update UI
                RefreshJobGrid();

                // Resuming after the await returns to the calling context, the UI thread when a
                // tick starts it, so RefreshJobGrid can set the grid. When no unfinished job
                // reported, allCompleted is still true and the timer stops.
                if (allCompleted)
                {
                    _refreshTimer?.Stop();
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error in RefreshBulkJobStatusAsync: {ex}");
            }
        }
        /// <summary>
        /// A variant that maps each job to a bool: true for jobs already completed or newly
        /// reported complete, false for ones still running or throwing. A null status reply throws
        /// on .Message, and the catch turns that into false.
        /// </summary>
        private async Task RefreshBulkJobStatusAsync1()
        {
            try
            {
                var apiKeyProvider = new ApiKeyProvider(AppStorage.ConnectionString);
                var service = new EmailValidationService(apiKeyProvider);

                // Each lambda starts on the calling thread and the jobs interleave at their
                // awaits, while Task.WhenAll collects one bool per job in order.
                var results = await Task.WhenAll(DatabaseHelper.LoadBulkJobsFromDatabase().Select(async job =>
                {
                    if (job.Status != CompletedStatus)
                    {
                        try
                        {
                            var jobStatus = await service.GetJobStatusFromApi(job.JobId);
                            DatabaseHelper.UpdateJobStatusInDatabase(job.JobId, jobStatus.Message, jobStatus.Processed, jobStatus.Total);
                            return jobStatus.Message == CompletedStatus;
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine($"Job {job.JobId} error: {ex.Message}");
                            return false;
                        }
                    }
                    return true;
                }));

                // All over an empty result set is true, so with no jobs the timer stops.
                bool allCompleted = results.All(x => x);

                RefreshJobGrid();

                if (allCompleted)
                {
                    _refreshTimer?.Stop();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error in RefreshBulkJobStatusAsync: {ex}");
            }
        }
        /// <summary>
        /// Binds the freshly loaded plain list, whose default view has no filter, so search
        /// filtering is lost until the next keystroke in the search box.
        /// </summary>
        private void RefreshJobGrid()
        {
            jobs = DatabaseHelper.LoadBulkJobsFromDatabase();
            JobGrid.ItemsSource = jobs;
        }
        /// <summary>
        /// Loaded can fire again whenever the page is shown again, and each time this stops the
        /// timer before it and builds a new one. From here on, _refreshTimer refers to this fixed
        /// one-minute timer, so Stop calls and interval updates elsewhere act on it.
        /// </summary>
        private void InitializeAutoRefresh()
        {
            // The interval here is fixed and ignores the stored refresh setting that the
            // constructor used.
            int refreshMinutes = 1; //// DON't CHNAGE 
            // Stopping the earlier timer keeps two timers from polling at once when Loaded fires
            // again.
            _refreshTimer?.Stop();

            _refreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(refreshMinutes)
            };

            // This tick only runs the status pass and does not call CheckAndUpdateRefreshInterval.
            _refreshTimer.Tick += async (s, e) => await RefreshBulkJobStatusAsync();
            _refreshTimer.Start();
        }
        /// <summary>
        /// Every Loaded event replaces the timer, so the interval returns to one minute each time
        /// the page is shown.
        /// </summary>
        private void BulkEmailPage_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeAutoRefresh();
        }
    }

}

using System;
using System.Windows.Controls;
using LiveCharts;
using System.Linq;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
using System.Threading.Tasks; 
using EmailValidatorApp.Models;
using EmailValidatorApp.DataAccess;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.IO;







namespace EmailValidatorApp
{
    public partial class Charts : Page
    {
        public SeriesCollection PieSeriesCollection { get; set; }
        public string[] ScoreLabels { get; set; }
        public Func<double, string> CountFormatter { get; set; }
        public List<string> Labels { get; set; }



        public Charts()
        {
            // InitializeComponent must run first because it creates JobIdComboBox, which
            // LoadJobIds fills.
            InitializeComponent();
            LoadJobIds();
            DataContext = this;
        }

        private async void JobIdComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Validate SelectedItem is not null
            if (JobIdComboBox.SelectedItem == null)
                return;

            // Proceed only when an item is selected
            if (JobIdComboBox.SelectedItem != null)
            {
                // SelectedValue holds the item's Id property, not its displayed text, because
                // LoadJobIds sets SelectedValuePath to "Id".
                string selectedJobId = JobIdComboBox.SelectedValue.ToString();

                // Call method to load email validation results from database
                await LoadValidationResults(selectedJobId);

                // Reload results for the selected job from the database
                DatabaseHelper.LoadValidationResultsFromDb(selectedJobId);
            }
        }
        /// <summary>
        /// Loads validation results based on job ID and updates the charts.
        /// </summary>
        private async Task LoadValidationResults(string jobId)
        {
            // Call method to load email validation results from database based on job ID
            var validationResults = DatabaseHelper.LoadValidationResultsFromDb(jobId);
            // Check if results have any items
            if (!validationResults.Any())
            {
                // Try loading the results from the database once more
                validationResults = DatabaseHelper.LoadValidationResultsFromDb(jobId);
            }

            // Charts are rebuilt only when rows exist; otherwise the message is shown and the
            // previous job's charts stay on screen.
            if (validationResults.Any())
            {
                // Update Chart With Fetched Result
                UpdateLineChart(validationResults);
                UpdatePieChart(validationResults);
                UpdateScoreBarChart(validationResults);
                UpdateLollipopChart(validationResults );
            }
            else
            {
                MessageBox.Show("No validation results found for the selected JobId.");
            }
        }

        /// <summary>
        /// If fetching jobs throws, the combo box is left without items and the error is only
        /// reported.
        /// </summary>
        private void LoadJobIds()
        {
            try
            {
                // Call the method to fetch processed job IDs from the DatabaseHelper class.
                var jobList = DatabaseHelper.GetProcessedJobs();
                // DisplayMemberPath and SelectedValuePath name properties on the job items, so
                // renaming those properties silently breaks display and selection.
                JobIdComboBox.ItemsSource = jobList;
                JobIdComboBox.DisplayMemberPath = "Display";
                JobIdComboBox.SelectedValuePath = "Id";
            }
            catch (Exception ex)
            {
                // Display error message in case of exceptions.
                MessageBox.Show("Error loading Job IDs: " + ex.Message);
            }
        }
        /// <summary>
        /// Fills the "True / False by Category" chart. Only the exact strings "True" and "False"
        /// are counted, so null or differently cased values fall in neither series. Both value
        /// lists must keep the order of labels because x positions are indices into it.
        /// </summary>
        private void UpdateLineChart(List<EmailValidationResponse> results)
        {
            // Categories for X-axis
            var labels = new[] { "Free", "Role", "Disposable", "Accept All", "Tag" };

            // Count True values
            var countTrue = new ChartValues<int>
            {
                results.Count(r => r.Free == "True"),
                results.Count(r => r.Role == "True"),
                results.Count(r => r.Disposable == "True"),
                results.Count(r => r.AcceptAll == "True"),
                results.Count(r => r.Tag == "True"),
            };

            // Count False values
            var countFalse = new ChartValues<int>
            {
                results.Count(r => r.Free == "False"),
                results.Count(r => r.Role == "False"),
                results.Count(r => r.Disposable == "False"),
                results.Count(r => r.AcceptAll == "False"),
                results.Count(r => r.Tag == "False"),
            };

            // Assign data to the Line Chart
            LineChartControl.Series = new SeriesCollection
             {
            new LineSeries
            {
                Title = "True",
                Values = countTrue,
                PointGeometry = DefaultGeometries.Circle,
                PointGeometrySize = 10, // Bigger points for visibility
                DataLabels = true,
                LabelPoint = point => point.Y.ToString()
            },
            new LineSeries
            {
                Title = "False",
                Values = countFalse,
                PointGeometry = DefaultGeometries.Square,
                PointGeometrySize = 10,
                DataLabels = true,
                LabelPoint = point => point.Y.ToString()
            }
        };

            // Configure X and Y axes
            LineChartControl.AxisX.Clear();
            LineChartControl.AxisX.Add(new Axis
            {
                Title = "Category",
                Labels = labels
            });

            // Axes are cleared before adding so that picking another job does not stack extra
            // axes.
            LineChartControl.AxisY.Clear();
            LineChartControl.AxisY.Add(new Axis
            {
                Title = "Count",
                LabelFormatter = value => value.ToString("N0")
            });

            // Position the legend on the right
            LineChartControl.LegendLocation = LegendLocation.Right;
        }


        /// <summary>
        /// Unlike SaveChartAsPng, this renders at the chart's exact size. An unsized chart (width
        /// or height 0) makes RenderTargetBitmap throw, which the catch reports.
        /// </summary>
        private void DownloadChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "PNG Image|*.png",
                    FileName = "EmailValidationChart.png"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // At 96 DPI one bitmap pixel equals one device-independent unit, so a 400x300
                    // chart gives a 400x300 image.
                    RenderTargetBitmap rtb = new RenderTargetBitmap(
                        (int)LineChartControl.ActualWidth,
                        (int)LineChartControl.ActualHeight,
                        96, 96, // Set DPI to avoid pixelation
                        PixelFormats.Pbgra32);
                    rtb.Render(LineChartControl);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    // FileMode.Create overwrites an existing file of the same name.
                    using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        encoder.Save(fs);
                    }

                    MessageBox.Show("Chart downloaded successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving chart: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// States are compared exactly and case-sensitively; any other State value is left out of
        /// both slices.
        /// </summary>
        public void UpdatePieChart(List<EmailValidationResponse> results)
        {
            int deliverableCount = results.Count(r => r.State == "Deliverable");
            int notDeliverableCount = results.Count(r => r.State == "Not Deliverable");

            PieChartControl.Series = new SeriesCollection
    {
        new PieSeries
        {
            Title = "Deliverable",
            Values = new ChartValues<int> { deliverableCount },
            DataLabels = true,
            Fill = System.Windows.Media.Brushes.Green
        },
        new PieSeries
        {
            Title = "Not Deliverable",
            Values = new ChartValues<int> { notDeliverableCount },
            DataLabels = true,
            Fill = System.Windows.Media.Brushes.Red
        }
    };

            PieChartTitle.Text = "State-wise Email Validation";
        }

        private void DownloadPieChart_Click(object sender, RoutedEventArgs e)
        {
            string defaultPieTitle = "State-wise Email Validation";
            // The default file name mirrors the pie title, giving "State-wise Email
            // Validation.png".
            string fileName = $"{defaultPieTitle}.png";

            var saveFileDialog = new SaveFileDialog
            {
                FileName = fileName,
                Filter = "PNG Image (*.png)|*.png"
            };

            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    SaveChartAsPng(PieChartControl, saveFileDialog.FileName);
                    MessageBox.Show("Chart saved successfully!", "Download", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving chart: {ex.Message}");
            }
        }
        /// <summary>
        /// Renders only the given chart into a bitmap 100 units taller than the chart, e.g. 400x300
        /// becomes 400x400, and those extra rows below the chart are left transparent. Exceptions
        /// propagate to the caller.
        /// </summary>
        private void SaveChartAsPng(FrameworkElement chart, string filePath)
        {
            PngBitmapEncoder png = new PngBitmapEncoder();
            RenderTargetBitmap screenshot = new RenderTargetBitmap(
                (int)chart.ActualWidth,
                (int)(chart.ActualHeight + 100), // Extra space for text
                96, 96, PixelFormats.Pbgra32);

            screenshot.Render(chart);

            png.Frames.Add(BitmapFrame.Create(screenshot));
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                png.Save(stream);
            }
        }

        public void UpdateScoreBarChart(List<EmailValidationResponse> results)
        {
            // Defend against null input
            if (results == null)
                results = new List<EmailValidationResponse>();

            // Group by validated score (0..100) and order ascending by score
            var scoreGroups = results
                .Where(r => r != null)
                .Select(r =>
                {
                    int parsed;
                    // A null or non-numeric score fails TryParse and is dropped. Out-of-range
                    // values are clamped, so 120 counts as 100 and -5 counts as 0.
                    if (!int.TryParse(r.Score, out parsed))
                        return (int?)null; // invalid score -> exclude
                                           // clamp to 0..100
                    parsed = Math.Max(0, Math.Min(100, parsed));
                    // Only scores that occur get a bar, so the axis is not evenly spaced. For
                    // example, scores 10, 10 and 55 give labels "10" and "55" with counts 2 and 1.
                    return (int?)parsed;
                })
                .Where(s => s.HasValue)
                .Select(s => s.Value)
                .GroupBy(s => s)        // group by score value
                .OrderBy(g => g.Key)    // ascending 0..100
                .Select(g => new { Score = g.Key, Count = g.Count() })
                .ToList();

            // X-axis labels: convert numeric score to string (e.g. "0", "1", ... "100")
            var labels = scoreGroups.Select(s => s.Score.ToString()).ToList();

            // Y-values: counts
            var countValues = new ChartValues<int>(scoreGroups.Select(s => s.Count));

            // Assign data to the bar chart
            BarChartControl.Series = new SeriesCollection
    {
        new ColumnSeries
        {
            Title = "Record Count",
            Values = countValues,
            DataLabels = true,
            LabelPoint = p => p.Y.ToString("0") // integer labels
        }
    };

            // Configure X axis (scores) and Y axis (counts)
            BarChartControl.AxisX.Clear();
            // Labels are matched to bars by position, so labels and countValues must come from the
            // same ordered scoreGroups.
            BarChartControl.AxisX.Add(new Axis
            {
                Title = "Score",
                Labels = labels,
                LabelsRotation = 0
            });

            BarChartControl.AxisY.Clear();
            // MinValue 0 keeps every bar rising from zero rather than from the smallest count.
            BarChartControl.AxisY.Add(new Axis
            {
                Title = "Count",
                LabelFormatter = value => value.ToString("0"),
                MinValue = 0
            });

            // Legend location
            BarChartControl.LegendLocation = LegendLocation.Right;
        }




        private void DownloadBarChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "PNG Image|*.png",
                    FileName = "BarChart.png"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    SaveChartAsPng(BarChartControl, saveFileDialog.FileName);
                    MessageBox.Show("Chart downloaded successfully.", "Download", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving chart: {ex.Message}");
            }
        }


        private void DownloadLollipopChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "PNG Image|*.png",
                    FileName = "EmailStatusReasonChart.png"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    SaveChartAsPng(LollipopChartControl, saveFileDialog.FileName);
                    MessageBox.Show("Chart downloaded successfully.", "Download", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving chart: {ex.Message}");
            }
        }


        public void UpdateLollipopChart(List<EmailValidationResponse> results)
        {
            if (results == null)
                results = new List<EmailValidationResponse>();

            // The index is taken after sorting, so each group's Index is its alphabetical position
            // and doubles as its x coordinate and label index. Rows with a null Reason are
            // excluded.
            var groups = results
                .Where(r => r != null && r.Reason != null)
                .GroupBy(r => r.Reason)
                .OrderBy(g => g.Key) // sort by reason alphabetically
                .Select((g, idx) => new
                {
                    Index = idx,
                    Reason = g.Key,
                    Count = g.Count()
                })
                .ToList();

            // Build point collections:
            // one stem line for each reason, of two points (baseline 0 then actual count)
            var stemPoints = new List<ChartValues<ObservablePoint>>();
            // one series for the markers at count
            var markerPoints = new ChartValues<ObservablePoint>();

            var xLabels = new List<string>();

            // Each reason adds a stem of its own (zero, then the count) and one marker at the
            // count, so no line joins one stem's top to the next stem's base.
            foreach (var g in groups)
            {
                // baseline point (0), then actual value (top of stem)
                stemPoints.Add(new ChartValues<ObservablePoint> { new ObservablePoint(g.Index, 0), new ObservablePoint(g.Index, g.Count) });

                // marker point
                markerPoints.Add(new ObservablePoint(g.Index, g.Count));

                // xLabels is appended in the same order as Index, so label i sits at x = i.
                xLabels.Add(g.Reason);
            }

            // Assign series to the chart
            LollipopChartControl.Series = new SeriesCollection();
            foreach (var stem in stemPoints)
            {
                // LineSeries used as stem (no markers), one for each reason
                LollipopChartControl.Series.Add(new LineSeries
                {
                    // PointGeometry null hides dots on the stem. Equal min and max diameters on
                    // the scatter series give every marker the same size regardless of value.
                    Title = "Count Stem",
                    Values = stem,
                    PointGeometry = null,             // no markers for the stem line
                    StrokeThickness = 3,
                    Fill = System.Windows.Media.Brushes.Transparent,
                    LineSmoothness = 0                 // straight lines
                });
            }

            // ScatterSeries used for markers
            LollipopChartControl.Series.Add(new ScatterSeries
            {
                Title = "Count",
                Values = markerPoints,
                MinPointShapeDiameter = 14,
                MaxPointShapeDiameter = 14,
                Fill = System.Windows.Media.Brushes.DeepSkyBlue
            });

            // X-axis configuration (categories)
            LollipopChartControl.AxisX.Clear();
            LollipopChartControl.AxisX.Add(new Axis
            {
                Title = "Reason",
                Labels = xLabels
            });

            // Y-axis configuration (baseline at 0)
            LollipopChartControl.AxisY.Clear();
            // MinValue 0 anchors the stems' baseline points at the bottom of the axis.
            LollipopChartControl.AxisY.Add(new Axis
            {
                Title = "Count",
                MinValue = 0
            });

            // Where to show legend
            LollipopChartControl.LegendLocation = LegendLocation.Right;
        }

    }
}

/*
 * Checks how ExportService.GenerateReport turns EmailValidationResponse rows into CSV text,
 * written either to a file or to the clipboard. The options set the separator, whether a header
 * row comes first, and what is written for missing values.
 */
using System.Collections.Generic;
using System.IO;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;
using Xunit;

namespace EmailValidatorApp.Tests
{
    public class ExportServiceTests
    {
        private static readonly List<EmailValidationResponse> Rows = new List<EmailValidationResponse>
        {
            new EmailValidationResponse { IsValid = "True", Score = "95", Email = "ann@gmail.com", State = "Deliverable", JobId = "job-1" }
        };

        /// <summary>
        /// The fifteen columns give the order in which each row's values are written.
        /// </summary>
        private const string Header = "IsValid;Score;Email;State;Reason;Domain;Free;Role;Disposable;AcceptAll;Tag;MXRecord;CreatedOn;JobId;EmailAdditionalInfo";

        [Fact]
        public void CsvReportIsWrittenToFileWithSeparatorAndHeaders()
        {
            string path = Path.GetTempFileName();
            // As Reports builds the options for a file.
            ExportService.GenerateReport(new ExportOptions
            {
                ReportType = "Job",
                JobIds = new List<string> { "job-1" },
                ExportFormat = "CSV",
                Separator = ";",
                IncludeHeaders = true,
                NullValuePlaceholder = string.Empty,
                FilePath = path
            }, Rows);

            var lines = File.ReadAllLines(path);
            File.Delete(path);
            // With an empty placeholder, unset fields leave nothing between separators, so the row
            // ends with a semicolon after job-1 for the empty last column.
            Assert.Equal(new[] { Header, "True;95;ann@gmail.com;Deliverable;;;;;;;;;;job-1;" }, lines);
        }

        [Fact]
        public void NullAndEmptyValuesComeOutAsTheNullValuePlaceholder()
        {
            ExportService.GenerateReport(new ExportOptions
            {
                ExportFormat = "CSV",
                Separator = ",",
                NullValuePlaceholder = "NULL",
                OutputToClipboard = true
            }, new List<EmailValidationResponse> { new EmailValidationResponse { Email = "ann@gmail.com", Reason = "", Score = "0" } });

            // Empty strings are written as the placeholder just like nulls, while "0" is kept. No
            // header row appears when IncludeHeaders is not set, and the clipboard text ends with
            // a newline.
            Assert.Equal("NULL,0,ann@gmail.com,NULL,NULL,NULL,NULL,NULL,NULL,NULL,NULL,NULL,NULL,NULL,NULL" + System.Environment.NewLine, System.Windows.Clipboard.Text);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using Xunit;

namespace EmailValidatorApp.Tests
{
    public class DatabaseHelperTests : DatabaseTest
    {
        private const string CompletedStatus = "Your batch has been processed successfully.";

        [Fact]
        public void NewDatabaseHoldsDefaultSettingsAndSettingsSaveAndReadBack()
        {
            Assert.Equal("Format,Host,SMTP,MX,Free,Support,Disposable", DatabaseHelper.GetSetting("ColumnsToShow"));
            // A new database's refresh time reads back as 1.
            Assert.Equal(1, DatabaseHelper.GetJobGridRefreshTime());

            // As SettingsPage saves them.
            DatabaseHelper.SaveSetting("ColumnsToShow", "State,Mx Record");
            // Saved as text under the key spelled JobgridRefreshTime, which GetJobGridRefreshTime
            // reads back as the number 5.
            DatabaseHelper.SaveSetting("JobgridRefreshTime", "5");

            Assert.Equal(new[] { "State", "Mx Record" }, DatabaseHelper.GetSelectedColumns());
            Assert.Equal("5", DatabaseHelper.GetSetting("JobgridRefreshTime"));
            Assert.Equal(5, DatabaseHelper.GetJobGridRefreshTime());
            // An unknown key gives an empty string, not null.
            Assert.Equal(string.Empty, DatabaseHelper.GetSetting("NoSuchSetting"));
        }

        [Fact]
        public void SelectedColumnsDropEmptyEntriesAndRefreshTimeFallsBackToOne()
        {
            // Spaces around names are trimmed and the empty entry between the two commas is
            // dropped, so " State, Is Valid,,Disposable " gives three names.
            DatabaseHelper.SaveSetting("ColumnsToShow", " State, Is Valid,,Disposable ");
            // A value that is not a number makes GetJobGridRefreshTime return 1, the same as on a
            // new database.
            DatabaseHelper.SaveSetting("JobgridRefreshTime", "soon");

            Assert.Equal(new[] { "State", "Is Valid", "Disposable" }, DatabaseHelper.GetSelectedColumns());
            Assert.Equal(1, DatabaseHelper.GetJobGridRefreshTime());
        }

        [Fact]
        public async Task BulkJobIsListedCompletedFirstUpdatedAndDeleted()
        {
            DatabaseHelper.SaveBulkJobToDatabase("Customers", new BulkEmailResponse { Id = "job-1", Message = "Queued" }, 3);
            // The pause gives the two jobs different creation times, which the newest-first order
            // checked below depends on.
            await Task.Delay(20);
            DatabaseHelper.SaveBulkJobToDatabase("Leads", new BulkEmailResponse { Id = "job-2", Message = "Queued" }, 2);

            // The newest job comes first while neither is completed.
            Assert.Equal(new[] { "job-2", "job-1" }, DatabaseHelper.LoadBulkJobsFromDatabase().Select(j => j.JobId));

            // Marking job-1 completed moves it ahead of the newer job-2.
            DatabaseHelper.UpdateJobStatusInDatabase("job-1", CompletedStatus, 3, 3);

            var jobs = DatabaseHelper.LoadBulkJobsFromDatabase();
            Assert.Equal(new[] { "job-1", "job-2" }, jobs.Select(j => j.JobId));
            Assert.Equal("Customers", jobs[0].BulkListName);
            Assert.Equal(CompletedStatus, jobs[0].Status);
            Assert.Equal(3, jobs[0].ProcessedRecords);
            Assert.Equal(3, jobs[0].TotalRecords);
            // A job not yet updated keeps 0 processed records and the total it was saved with.
            Assert.Equal(0, jobs[1].ProcessedRecords);
            Assert.Equal(2, jobs[1].TotalRecords);
            Assert.Equal((3, 3), DatabaseHelper.GetProcessedAndTotalRecordsCount("job-1"));

            await DatabaseHelper.DeleteBulkJobsAsync(new List<string> { "job-1" });

            Assert.Equal("job-2", Assert.Single(DatabaseHelper.LoadBulkJobsFromDatabase()).JobId);
        }

        [Fact]
        public void ResultsReadBackByJobAndDateRangeAndListTheCompletedJob()
        {
            DatabaseHelper.SaveBulkJobToDatabase("Customers", new BulkEmailResponse { Id = "job-1", Message = "Queued" }, 3);
            DatabaseHelper.SaveBulkJobToDatabase("Leads", new BulkEmailResponse { Id = "job-2", Message = "Queued" }, 1);
            DatabaseHelper.UpdateJobStatusInDatabase("job-1", CompletedStatus, 3, 3);
            // job-2 is given a status other than the completed text, so GetProcessedJobs leaves it
            // out below even though it gets a result.
            DatabaseHelper.UpdateJobStatusInDatabase("job-2", "Processing", 0, 1);
            // The scores read the same where the decimal sign is a comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DatabaseHelper.SaveValidationResultsToDb(new List<EmailValidationResponse>
                {
                    new EmailValidationResponse { Email = "ann@gmail.com", Score = "80", State = "Deliverable", IsValid = "False" },
                    new EmailValidationResponse { Email = "bob@gmail.com", Score = "79.9", State = "Deliverable", IsValid = "True" },
                    new EmailValidationResponse { Email = "cy@nowhere.invalid", Score = null, Reason = "no_mx_record" }
                }, "job-1");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Saved under job-2 so the date-range read below, which takes rows of every job, finds
            // four rows against job-1's three.
            DatabaseHelper.SaveValidationResultsToDb(new List<EmailValidationResponse>
            {
                new EmailValidationResponse { Email = "dee@gmail.com", Score = "95" }
            }, "job-2");

            // IsValid follows the score rule, not the value sent: 80 or more is valid.
            var results = DatabaseHelper.LoadValidationResultsFromDb("job-1");
            Assert.Equal(new[] { "True", "False", "False" }, results.Select(r => r.IsValid));
            // A null score reads back as an empty string, and 79.9 keeps its decimal point
            // although it was saved under de-DE.
            Assert.Equal(new[] { "80", "79.9", "" }, results.Select(r => r.Score));
            Assert.Equal("no_mx_record", results[2].Reason);
            Assert.Equal(3, DatabaseHelper.GetValidationResultCountForJob("job-1"));
            // The emails come back in the order they were saved.
            Assert.Equal(new[] { "ann@gmail.com", "bob@gmail.com", "cy@nowhere.invalid" }, DatabaseHelper.GetExistingResultEmails("job-1"));

            // A range that starts and ends on the stored times themselves includes every row.
            var times = results.Select(r => DateTime.Parse(r.CreatedOn)).ToList();
            var inRange = DatabaseHelper.LoadValidationResultsByDateRange(times.Min(), times.Max());
            Assert.Equal(4, inRange.Count);
            // A range that starts one second after the newest stored time finds nothing.
            Assert.Empty(DatabaseHelper.LoadValidationResultsByDateRange(times.Max().AddSeconds(1), times.Max().AddDays(1)));

            // Only the completed job that has results is offered to Reports and Charts.
            var job = Assert.Single(DatabaseHelper.GetProcessedJobs());
            Assert.Equal("job-1", job.Id);
            // Display joins the list name and the job id with " - ".
            Assert.Equal("Customers - job-1", job.Display);
        }
    }
}

/*
 * Drives EmailValidationService against the validation server that the base class starts, and
 * checks what DatabaseHelper stores from its answers. Each test but the missing-key one builds its
 * service through ServiceWithDefaultKey, which first saves the given key as the default. Service
 * and store are called in the same order as the app's pages use them. A single result is saved
 * from the raw JSON text, and a bulk job is saved before its status is updated and its rows are
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Models;
using EmailValidatorApp.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EmailValidatorApp.Tests
{
    public class EmailValidationServiceTests : ValidationApiTest
    {
        [Fact]
        public async Task OneAddressIsCheckedAndItsResultSaved()
        {
            var service = ServiceWithDefaultKey("test-key");

            // As SingleEmailPage: the balance first, then the raw answer, which SaveResult keeps.
            int? balance = await service.GetAvailableTokenBalanceAsync("test-key");
            string raw = await service.GetRawResponseAsync("sales+promo@gmail.com");
            DatabaseHelper.SaveResult(raw);

            var json = JObject.Parse(raw);
            Assert.True((bool)json["IsValid"]);
            Assert.Equal(70, (int)json["Score"]);
            Assert.Equal("Deliverable", (string)json["State"]);
            Assert.Equal("gmail.com", (string)json["Domain"]);
            Assert.True((bool)json["Free"] && (bool)json["Role"] && (bool)json["Tag"]);
            Assert.False((bool)json["Disposable"] || (bool)json["AcceptAll"]);
            Assert.Equal("mx.gmail.com", (string)json["MXRecord"]);
            // One raw check costs exactly one credit, while the balance reads around it cost none,
            // so the later read must be one below the earlier one.
            Assert.Equal(balance - 1, await service.GetAvailableTokenBalanceAsync("test-key"));

            // Assert.Single needs the result table to hold only this row here, and the widest date
            // range keeps the date filter from dropping it.
            var saved = Assert.Single(DatabaseHelper.LoadValidationResultsByDateRange(DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal("sales+promo@gmail.com", saved.Email);
            // Stored fields are text: the JSON true is kept as "True" and the number 70 as "70".
            Assert.Equal("True", saved.IsValid);
            Assert.Equal("70", saved.Score);
            Assert.Equal("True", saved.Tag);

            // An answer that lacks members is still stored, with those columns empty.
            DatabaseHelper.SaveResult("{\"Email\":\"ann@example.com\"}");
            // Last relies on the loader returning rows in the order they were saved.
            var partial = DatabaseHelper.LoadValidationResultsByDateRange(DateTime.MinValue, DateTime.MaxValue).Last();
            Assert.Equal("ann@example.com", partial.Email);
            Assert.Equal("", partial.Score);

            // ValidateEmailAsync returns a typed response rather than raw text, and its flags keep
            // the lowercase "true" seen here, unlike the "True" of stored rows.
            var response = await service.ValidateEmailAsync(new EmailValidationRequest { Email = "x@mailinator.com" });
            Assert.Equal("Not Deliverable", response.State);
            Assert.Equal("disposable_email", response.Reason);
            Assert.Equal("true", response.Disposable);
        }

        [Fact]
        public async Task WithNoDefaultKeyTheCallsSaySoAndReturnNull()
        {
            // No key has been inserted in this test, so the provider finds no default key.
            var service = new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));

            Assert.Null(await service.GetRawResponseAsync("ann@example.com"));
            Assert.Null(await service.SubmitBulkEmailJobAsync("Customers", new List<string> { "ann@example.com" }));
            // Each call shows the message once before returning null, so the two calls leave two
            // entries in call order.
            Assert.Equal(new[] { "Default API key not found.", "Default API key not found." }, System.Windows.MessageBox.Shown);
        }

        [Fact]
        public async Task ErrorAnswersComeBackAsErrorText()
        {
            // Error text joins ERROR, the status name, its reason phrase and the server's message
            // with double colons, and a key the server does not know gives Unauthorized.
            Assert.Equal("ERROR::Unauthorized::Unauthorized::Invalid key",
                await ServiceWithDefaultKey("unknown-key").GetRawResponseAsync("ann@example.com"));

            var service = ServiceWithDefaultKey("empty-key");
            // empty-key was registered with zero credits, so its check is refused with
            // PaymentRequired.
            Assert.Equal("ERROR::PaymentRequired::Payment Required::No credits available! Need more credits? Reach out to us through support@mailcheck.example",
                await service.GetRawResponseAsync("ann@example.com"));
            // On the same refusal, a bulk submit throws instead of returning error text, and the
            // exception carries the server's message.
            var error = await Assert.ThrowsAsync<Exception>(() => service.SubmitBulkEmailJobAsync("Customers", new List<string> { "ann@example.com" }));
            Assert.Contains("No credits available", error.Message);
            // A known key with no credits reads as 0, while an unknown key reads as null.
            Assert.Equal(0, await service.GetAvailableTokenBalanceAsync("empty-key"));
            Assert.Null(await service.GetAvailableTokenBalanceAsync("unknown-key"));
        }

        [Fact]
        public async Task BulkListIsSubmittedFollowedAndItsResultsStored()
        {
            var service = ServiceWithDefaultKey("test-key");
            var emails = new List<string> { "ann@example.com", "info@yahoo.com", "cy@nowhere.invalid" };

            // As BulkEmailPage: submit and save, follow the status, then fetch and keep the results.
            var submitted = await service.SubmitBulkEmailJobAsync("Customers", emails);
            // The job row must exist before the status update below, which changes that stored
            // row.
            DatabaseHelper.SaveBulkJobToDatabase("Customers", submitted, emails.Count);
            Assert.Equal(3, submitted.TotalRecords);

            var status = await service.GetJobStatusFromApi(submitted.Id);
            DatabaseHelper.UpdateJobStatusInDatabase(submitted.Id, status.Message, status.Processed, status.Total);
            Assert.Equal("Your batch has been processed successfully.", Assert.Single(DatabaseHelper.LoadBulkJobsFromDatabase()).Status);
            // An unknown job id gives null rather than an exception.
            Assert.Null(await service.GetJobStatusFromApi("no-such-job"));

            var results = await service.FetchJobDataFromApiAsync(submitted.Id);
            // Results come back in the order the addresses were submitted.
            Assert.Equal(emails, results.Select(r => r.Email));
            Assert.Equal(new[] { "100", "45", "10" }, results.Select(r => r.Score));
            Assert.Equal(new[] { "Deliverable", "Deliverable", "Not Deliverable" }, results.Select(r => r.State));
            Assert.Equal(new[] { "False", "True", "False" }, results.Select(r => r.AcceptAll));
            // An address with no mail server gets "NA" rather than an empty value.
            Assert.Equal(new[] { "mx.example.com", "mx.yahoo.com", "NA" }, results.Select(r => r.MXRecord));

            DatabaseHelper.SaveValidationResultsToDb(results, submitted.Id);
            Assert.Equal(new[] { "True", "False", "False" }, DatabaseHelper.LoadValidationResultsFromDb(submitted.Id).Select(r => r.IsValid));
            // After its status update and result save, this one job is listed as processed.
            Assert.Equal(submitted.Id, Assert.Single(DatabaseHelper.GetProcessedJobs()).Id);
        }
    }
}

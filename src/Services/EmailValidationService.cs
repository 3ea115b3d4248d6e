/*
 * Wraps the email validation web API: single-address checks, bulk job submission, job status, CSV
 * result download and key balance. Every call except the balance check first reads the default key
 * from ApiKeyProvider, so a key must be marked default before any of them runs. Each call creates
 * and disposes its own HttpClient. The methods report failure in different ways: some throw, some
 * return null, one returns an ERROR:: string, and some also show a message box, so each caller
 * must handle its method's style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.Sqlite;
using EmailValidatorApp.Models;
using Newtonsoft.Json;

namespace EmailValidatorApp.Services
{
    public class EmailValidationService
    {
        /// <summary>
        /// Queried again on every call, so a change to the default key in the database applies to
        /// the next request.
        /// </summary>
        private readonly ApiKeyProvider _apiKeyProvider;

        // Base URL for the email validation API. EMAIL_API_BASE_URL, when set, points every call
        // elsewhere, such as the stand-in in stubs/ValidationApi.
        private readonly string _apiBaseUrl = Environment.GetEnvironmentVariable("EMAIL_API_BASE_URL") ?? "https://api.ValidEmail.net";

        public EmailValidationService(ApiKeyProvider apiKeyProvider)
        {
            _apiKeyProvider = apiKeyProvider;
        }

        /// <summary>
        /// Sends a GET to the base URL itself with the address and the default key as query
        /// parameters. A missing key throws InvalidOperationException before any request is made,
        /// and a non-success status throws HttpRequestException. Otherwise the JSON body is
        /// deserialized, and fields absent from it stay null.
        /// </summary>
        public async Task<EmailValidationResponse> ValidateEmailAsync(EmailValidationRequest request)
        {
            // Obtain the latest API key from the provider.
            string apiKey = await _apiKeyProvider.GetDefaultApiKeyAsync()
                ?? throw new InvalidOperationException("Default API key not found.");

            using var httpClient = new HttpClient();

            // Build the API request URL
            string apiUrl = $"{_apiBaseUrl}?email={Uri.EscapeDataString(request.Email ?? string.Empty)}&token={apiKey}";

            // The address is escaped, so a + in it is sent as %2B and @ as %40. A null address is
            // sent as an empty value.
            var response = await httpClient.GetAsync(apiUrl);

            if (response.IsSuccessStatusCode)
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<EmailValidationResponse>(jsonString);
            }
            else
            {
                throw new HttpRequestException($"API call failed: {response.StatusCode}");
            }
        }

        /// <summary>
        /// Makes the same GET as ValidateEmailAsync but returns the body unparsed. A non-success
        /// status returns "ERROR::status::reason phrase::message" instead of throwing. A missing
        /// key shows a message box and returns null. Network exceptions still propagate to the
        /// caller.
        /// </summary>
        public async Task<string> GetRawResponseAsync(string email)
        {
            try
            {
                // Obtain the latest API key from the provider.
                string apiKey = await _apiKeyProvider.GetDefaultApiKeyAsync()
                    ?? throw new InvalidOperationException("Default API key not found.");

                using (var httpClient = new HttpClient())
                {
                    // Build the API request URL
                    string apiUrl = $"{_apiBaseUrl}?email={Uri.EscapeDataString(email ?? string.Empty)}&token={apiKey}";

                    // Send the GET request
                    var response = await httpClient.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        // ensure success
                        response.EnsureSuccessStatusCode();

                        // Return the raw JSON
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // read the API’s error body:
                        var apiErrorBody = await response.Content.ReadAsStringAsync();
                        // The fallback text, such as "Error Unauthorized" for a 401, is kept when
                        // the body offers nothing better.
                        string apiAuthError = $"Error {response.StatusCode}";

                        // This step reads a Message property from a JSON error body. A non-JSON
                        // body, an empty body or one without Message leaves the fallback in place,
                        // because any failure is swallowed and a null Message falls through ??.
                        try
                        {
                            dynamic j = JsonConvert.DeserializeObject(apiErrorBody);
                            apiAuthError = (string)(j.Message ?? apiAuthError);
                        }
                        catch { }

                        if (apiAuthError.Contains("No credits available"))
                        {
                            apiAuthError = "No credits available! Need more credits? Reach out to us through support@mailcheck.example";
                        }
                        // For example, a 402 reply with Message "Bad key" and reason phrase
                        // "Payment Required" gives "ERROR::PaymentRequired::Payment Required::Bad
                        // key". The status part is the enum name, not the number.
                        return $"ERROR::{response.StatusCode}::{response.ReasonPhrase}::{apiAuthError}";
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Starts a bulk job by POSTing the form fields key, emails and listName to /v1/bulk. The
        /// addresses are comma-joined into one field, so a list of first and second is sent as
        /// "first,second". Success returns the deserialized response. A non-success status throws a
        /// plain Exception, which the catch below does not handle, and a null list throws from
        /// string.Join. A missing key shows a message box and returns null.
        /// </summary>
        public async Task<BulkEmailResponse> SubmitBulkEmailJobAsync(string listName, List<string> emails)
        {
            try
            {
                // Obtain the latest API key from the provider.
                string apiKey = await _apiKeyProvider.GetDefaultApiKeyAsync()
                    ?? throw new InvalidOperationException("Default API key not found.");

                using (var httpClient = new HttpClient())
                {
                    // Prepare the FormUrlEncodedContent with the parameters in a dictionary
                    var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "key", apiKey },
                        { "emails", string.Join(",", emails) },
                        { "listName", listName }
                    });

                    // Send the POST request
                    var response = await httpClient.PostAsync(_apiBaseUrl + "/v1/bulk", formContent);

                    if (response.IsSuccessStatusCode)
                    {
                        // Deserialize the response JSON into the result object
                        var jsonString = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<BulkEmailResponse>(jsonString);
                    }
                    else
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Error: {response.StatusCode}, Details: {errorContent}");
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Downloads a job's results as CSV and parses them. The key lookup sits outside the try,
        /// so a missing key throws to the caller. Any download or parse failure shows a message box
        /// and returns null.
        /// </summary>
        public async Task<List<EmailValidationResponse>> FetchJobDataFromApiAsync(string jobId)
        {
            // Get the API key from the provider
            string apiKey = await _apiKeyProvider.GetDefaultApiKeyAsync()
                ?? throw new InvalidOperationException("Default API key not found.");

            string downloadUrl = $"{_apiBaseUrl}/v1/bulk/downloadcsv?id={jobId}&key={apiKey}";
            var results = new List<EmailValidationResponse>();

            using (var client = new HttpClient())
            {
                try
                {
                    // GetStringAsync throws on a non-success status, so a bad job id or key also
                    // ends in the catch below.
                    var csvResponse = await client.GetStringAsync(downloadUrl);

                    // Parse the CSV response to create EmailValidationResponse objects
                    results = ParseCsv(csvResponse);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error fetching results: " + ex.Message);
                    return null;
                }

                return results;
            }
        }

        /// <summary>
        /// Maps each CSV line to a response by column position. Splitting on both \r and \n and
        /// dropping empty entries stops CRLF endings and blank lines from producing empty rows, and
        /// the first remaining line is skipped as the header. A row needs at least 11 fields: fewer
        /// throws IndexOutOfRangeException, which the caller catches, and any extra fields are
        /// ignored.
        /// </summary>
        private List<EmailValidationResponse> ParseCsv(string csvContent)
        {
            var lines = csvContent.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1); // Skip header line

            var results = new List<EmailValidationResponse>();

            foreach (var line in lines)
            {
                // For example, the line
                // "addr,98,deliverable,accepted_email,dom,false,false,false,false,,mx" gives Score
                // "98", State "deliverable" and an empty Tag. IsValid, CreatedOn and JobId stay
                // null.
                var columns = line.Split(',');
                results.Add(new EmailValidationResponse
                {
                    Email = columns[0],
                    Score = columns[1],
                    State = columns[2],
                    Reason = columns[3],
                    Domain = columns[4],
                    Free = columns[5],
                    Role = columns[6],
                    Disposable = columns[7],
                    AcceptAll = columns[8],
                    Tag = columns[9],
                    MXRecord = columns[10]
                });
            }

            return results;
        }

        /// <summary>
        /// Returns the status reply from /v1/bulk/status. Any request or deserialization failure
        /// returns null, because the catch swallows everything inside the try. A missing key still
        /// throws, since that lookup runs before the try.
        /// </summary>
        public async Task<JobStatusResponse> GetJobStatusFromApi(string jobId)
        {
            // Get the API key from the provider
            string apiKey = await _apiKeyProvider.GetDefaultApiKeyAsync()
                ?? throw new InvalidOperationException("Default API key not found.");

            JobStatusResponse statusResponse = null;

            try
            {
                string statusUrl = _apiBaseUrl + "/v1/bulk/status?id=" + jobId + "&key=" + apiKey;
                using (var client = new HttpClient())
                {
                    var responseContent = await client.GetStringAsync(statusUrl);
                    statusResponse = JsonConvert.DeserializeObject<JobStatusResponse>(responseContent);
                }
            }
            catch { }


            return statusResponse;
        }

        // Method to retrieve the available token balance
        public async Task<int?> GetAvailableTokenBalanceAsync(string apiKey)
        {
            // Checks the key passed in rather than the stored default. It returns null for a
            // non-success status, an "Invalid Api Token" body, a body that is not JSON or has no
            // integer balance, or any other exception. For example, {"balance": 250} yields 250.
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(_apiBaseUrl + "/v1/bulk/balance?key=" + apiKey);
                    if (!response.IsSuccessStatusCode)
                        return null;

                    var responseContent = await response.Content.ReadAsStringAsync();
                    if (responseContent.Contains("Invalid Api Token"))
                        return null;

                    // Parse the JSON response to retrieve the "balance"
                    var jsonDoc = System.Text.Json.JsonDocument.Parse(responseContent);
                    return jsonDoc.RootElement.GetProperty("balance").GetInt32();
                }
            }
            catch
            {
                // If there's an exception, just return null so the app can continue
                return null;
            }
        }

        /// <summary>
        /// Maps the lower-case JSON names message, processed and total. Fields absent from the
        /// reply stay null or 0.
        /// </summary>
        public class JobStatusResponse
        {
            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("processed")]
            public int Processed { get; set; }

            [JsonProperty("total")]
            public int Total { get; set; }
        }
    }
}

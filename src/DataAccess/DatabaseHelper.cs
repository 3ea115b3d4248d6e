/*
 * Persists an email-validation app's data in one SQLite database: single and bulk validation
 * results, bulk job records, personal display settings, and API keys with their token balances.
 * Every public method opens its own short-lived connection from AppStorage.ConnectionString and
 * disposes it before returning, so calls share no connection or transaction. InitializeDatabase
 * creates the results, jobs and settings tables, and CreateDbIfNotExists creates the API key
 * table; each must run before the reads and writes on its tables. Bulk jobs and their results are
 * linked only through the JobId text, which the save, update, load, count and delete methods
 * filter on.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using Dapper;
using System.Threading.Tasks;
using System.Windows;
using EmailValidatorApp.Models;

namespace EmailValidatorApp.DataAccess
{


    public static class DatabaseHelper
    {
        /// <summary>
        /// Read once when the class is first used. It only decides which folder InitializeDatabase
        /// creates; every connection is opened from AppStorage.ConnectionString instead.
        /// </summary>
        public static string dbPath = AppStorage.DbPath;
        public static void InitializeDatabase()
        {
          
                // SQLite creates a missing database file when it opens it, but not the parent
                // folders, so the folder has to exist first. CreateDirectory does nothing when the
                // folder is already there.
                Directory.CreateDirectory(Path.GetDirectoryName(dbPath)!);


            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();

                // The three creators share this open connection and each uses CREATE TABLE IF NOT
                // EXISTS, so calling InitializeDatabase on every start leaves existing tables and
                // rows untouched. ApiKeys is not among them; only CreateDbIfNotExists builds it.
                CreateValidationResultDB(connection);
                CreateBulkJobDB(connection);
                CreatePersonalSettingsDB(connection);
            }
        }
        private static void CreateValidationResultDB(SqliteConnection connection)
        {
            var createCmd = connection.CreateCommand();
            // Every column except Id is TEXT, so scores and flags are stored as the strings
            // callers pass, for example Score "87.5" and IsValid "True". CreatedOn holds
            // "yyyy-MM-dd HH:mm:ss", whose text order matches time order, which the date-range
            // query depends on.
            createCmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS ValidationResult (
            Id INTEGER PRIMARY KEY AUTOINCREMENT,
            IsValid TEXT,
            Score TEXT,
            Email TEXT,
            State TEXT,
            Reason TEXT,
            Domain TEXT,
            Free TEXT,
            Role TEXT,
            Disposable TEXT,
            AcceptAll TEXT,
            Tag TEXT,
            MXRecord TEXT,
            EmailAdditionalInfo TEXT,
            JobId TEXT,
            CreatedOn TEXT
            );";
            createCmd.ExecuteNonQuery();
        }

        private static void CreateBulkJobDB(SqliteConnection connection)
        {
            // Create BulkJobs table with Status, ProcessedRecords, TotalRecords
            var createCmd = connection.CreateCommand();
            // JobId links these rows to ValidationResult.JobId. It has no unique constraint, so
            // the update and delete act on every row with that JobId, and the single-row lookups
            // take whichever matching row comes first.
            createCmd.CommandText = @"CREATE TABLE IF NOT EXISTS BulkJobs (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                BulkListName TEXT,
                JobId TEXT,
                SubmittedDate DATETIME,
                CompletedDate DATETIME,
                Status TEXT,
                ProcessedRecords INTEGER,
                TotalRecords INTEGER
            );";
            createCmd.ExecuteNonQuery();

        }

      
        /// <summary>
        /// Stores one validation result given as a JSON object whose property names match the
        /// columns. JobId is not written, so these rows keep a NULL JobId. They never appear in the
        /// per-job loads, the counts or the processed-jobs list; only the date-range load returns
        /// them.
        /// </summary>
        public static void SaveResult(string json)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                // Deserializing without a target type gives a dynamic JSON object. A property
                // missing from the JSON reads as null, and the ?. calls below turn it into a null
                // parameter value instead of throwing.
                dynamic data = JsonConvert.DeserializeObject(json);

                var cmd = connection.CreateCommand();
                cmd.CommandText = @"
            INSERT INTO ValidationResult 
            (IsValid, Score, Email, State, Reason, Domain, Free, Role, Disposable, AcceptAll, Tag, MXRecord, EmailAdditionalInfo, CreatedOn)
            VALUES 
            (@IsValid, @Score, @Email, @State, @Reason, @Domain, @Free, @Role, @Disposable, @AcceptAll, @Tag, @MXRecord, @EmailAdditionalInfo, @CreatedOn)";

                cmd.Parameters.AddWithValue("@IsValid", data.IsValid?.ToString());
                cmd.Parameters.AddWithValue("@Score", data.Score?.ToString());
                cmd.Parameters.AddWithValue("@Email", data.Email?.ToString());
                cmd.Parameters.AddWithValue("@State", data.State?.ToString());
                cmd.Parameters.AddWithValue("@Reason", data.Reason?.ToString());
                cmd.Parameters.AddWithValue("@Domain", data.Domain?.ToString());
                cmd.Parameters.AddWithValue("@Free", data.Free?.ToString());
                cmd.Parameters.AddWithValue("@Role", data.Role?.ToString());
                cmd.Parameters.AddWithValue("@Disposable", data.Disposable?.ToString());
                cmd.Parameters.AddWithValue("@AcceptAll", data.AcceptAll?.ToString());
                cmd.Parameters.AddWithValue("@Tag", data.Tag?.ToString());
                cmd.Parameters.AddWithValue("@MXRecord", data.MXRecord?.ToString());
                // The nested object is written back out as JSON text so the whole structure fits
                // in one column. When it is absent, the column gets an empty string rather than
                // NULL.
                string additionalInfoJson = data.EmailAdditionalInfo != null
                   ? JsonConvert.SerializeObject(data.EmailAdditionalInfo)
                   : string.Empty;

                cmd.Parameters.AddWithValue("@EmailAdditionalInfo", additionalInfoJson);
                // Local time in sortable text form. The bulk save uses the same format, so rows
                // from both paths compare correctly by CreatedOn.
                cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // The provider rejects a null value, so the nulls above are stored as NULL.
                foreach (SqliteParameter parameter in cmd.Parameters)
                {
                    parameter.Value ??= DBNull.Value;
                }

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Records a newly submitted bulk job. Status starts as the service's response message and
        /// is later overwritten by UpdateJobStatusInDatabase. CompletedDate is stored as NULL, and
        /// none of the methods in this class set it. TotalRecords comes from count, the number the
        /// caller submitted, not from the response.
        /// </summary>
        public static void SaveBulkJobToDatabase(string listName, BulkEmailResponse? response, int count)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                var cmd = connection.CreateCommand();

                cmd.CommandText = @"
            INSERT INTO BulkJobs (BulkListName, JobId, SubmittedDate, CompletedDate, Status, ProcessedRecords, TotalRecords)
            VALUES (@BulkListName, @JobId, @SubmittedDate, @CompletedDate, @Status, @ProcessedRecords, @TotalRecords)";

                cmd.Parameters.AddWithValue("@BulkListName", listName);
                cmd.Parameters.AddWithValue("@JobId", response.Id);
                // The DateTime is bound directly and the provider stores it as text.
                // LoadBulkJobsFromDatabase parses it back with Convert.ToDateTime.
                cmd.Parameters.AddWithValue("@SubmittedDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@CompletedDate", DBNull.Value);
                cmd.Parameters.AddWithValue("@Status", response.Message);
                cmd.Parameters.AddWithValue("@ProcessedRecords", response.ProcessedRecords);
                cmd.Parameters.AddWithValue("@TotalRecords", count);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns every bulk job, reading the whole table into memory before sorting it. Jobs
        /// whose Status is exactly the success message come first, and each group is ordered newest
        /// SubmittedDate first. A null date sorts after every dated job in its group. For example,
        /// a finished job from last week comes before a running job submitted an hour ago.
        /// </summary>
        public static List<BulkJobModel> LoadBulkJobsFromDatabase()
        {
            var jobs = new List<BulkJobModel>();

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                string query = "SELECT * FROM BulkJobs";

                using (var command = new SqliteCommand(query, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var job = new BulkJobModel
                        {
                            BulkListName = reader["BulkListName"]?.ToString(),
                            JobId = reader["JobId"] != DBNull.Value ? reader["JobId"].ToString() : string.Empty,
                            Status = reader["Status"]?.ToString(),
                            ProcessedRecords = Convert.ToInt32(reader["ProcessedRecords"]),
                            TotalRecords = Convert.ToInt32(reader["TotalRecords"]),
                            SubmittedDate = reader["SubmittedDate"] != DBNull.Value
        ? Convert.ToDateTime(reader["SubmittedDate"])
        : (DateTime?)null
                        };

                        Console.WriteLine($"Loaded job: {job.JobId}, {job.BulkListName}, {job.Status}");
                        jobs.Add(job);
                    }
                    connection.Close();
                    // Sorting descending on a bool puts true first, because false orders before
                    // true.
                    return jobs
     .OrderByDescending(job => job.Status == "Your batch has been processed successfully.")
     .ThenByDescending(job => job.SubmittedDate)
     .ToList();
                }
            }
        }
        /// <summary>
        /// Writes a bulk job's results in transactions of at most TransactionSize rows. For
        /// example, 25,000 results make three transactions of 10,000, 10,000 and 5,000 rows. An
        /// empty list opens the connection but inserts nothing. If an insert throws, the current
        /// transaction is disposed uncommitted and rolled back, while earlier batches stay
        /// committed, so calling again inserts their rows a second time. EmailAdditionalInfo is not
        /// written on this path.
        /// </summary>
        public static void SaveValidationResultsToDb(List<EmailValidationResponse> results, string jobId)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                const int TransactionSize = 10000;

                for (int batchStart = 0; batchStart < results.Count; batchStart += TransactionSize)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        // Each batch builds and prepares its own command. Within the batch the one
                        // prepared statement is reused and only parameter values change per row,
                        // so the SQL is compiled once per batch rather than once per row.
                        var cmd = connection.CreateCommand();
                        cmd.CommandText = @"
                    INSERT INTO ValidationResult (JobId, Email, IsValid, Reason, Domain, State,Score,Free,Role,Disposable,AcceptAll,Tag,MXRecord,CreatedOn)
                    VALUES ($jobId, $email, $isValid, $reason, $domain, $state,$score,$free,$role,$disposable,$acceptAll,$tag,$mxRecord,$createdOn)";

                        // Explicitly define SqliteTypes
                        cmd.Parameters.Add("$jobId", SqliteType.Text);
                        cmd.Parameters.Add("$email", SqliteType.Text);
                        cmd.Parameters.Add("$isValid", SqliteType.Text);
                        cmd.Parameters.Add("$reason", SqliteType.Text);
                        cmd.Parameters.Add("$domain", SqliteType.Text);
                        cmd.Parameters.Add("$state", SqliteType.Text);
                        cmd.Parameters.Add("$score", SqliteType.Text);
                        cmd.Parameters.Add("$free", SqliteType.Text);
                        cmd.Parameters.Add("$role", SqliteType.Text);
                        cmd.Parameters.Add("$disposable", SqliteType.Text);
                        cmd.Parameters.Add("$acceptAll", SqliteType.Text);
                        cmd.Parameters.Add("$tag", SqliteType.Text);
                        cmd.Parameters.Add("$mxRecord", SqliteType.Text);
                        cmd.Parameters.Add("$createdOn", SqliteType.Text);

                        cmd.Prepare();

                        int batchCount = 0;
                        // The loop stops at the end of the list or after TransactionSize rows.
                        // Because the outer loop steps by the same amount, the second limit lands
                        // exactly on the next batchStart, so no row is skipped or written twice.
                        for (int i = batchStart; i < results.Count && batchCount < TransactionSize; i++, batchCount++)
                        {
                            var result = results[i];

                            // IsValid is recomputed from Score rather than taken from the
                            // response: a score of 80 or more gives "True", so "80" is True and
                            // "79.9" is False. A null or unparsable score counts as 0 and gives
                            // "False". Parsing uses the invariant culture, as the service writes
                            // scores with a decimal point.
                            double scoreValue = 0;
                            // NumberStyles.Float accepts a sign, a decimal point, an exponent and
                            // surrounding spaces, but no thousands separator. So " 85.0 " parses
                            // to 85, while "1,000" fails and gives 0. The return value can be
                            // ignored because a failed parse already sets scoreValue to 0.
                            double.TryParse(result.Score, NumberStyles.Float, CultureInfo.InvariantCulture, out scoreValue);
                            string calculatedIsValid = scoreValue >= 80.0 ? "True" : "False";

                            // Set params
                            cmd.Parameters["$jobId"].Value = jobId;
                            cmd.Parameters["$email"].Value = result.Email;
                            cmd.Parameters["$isValid"].Value = calculatedIsValid;
                            // A null from the model becomes DBNull, so the column is stored as
                            // NULL.
                            cmd.Parameters["$reason"].Value = result.Reason ?? (object)DBNull.Value;
                            cmd.Parameters["$domain"].Value = result.Domain ?? (object)DBNull.Value;
                            cmd.Parameters["$state"].Value = result.State ?? (object)DBNull.Value;
                            // The original score text is stored, not scoreValue. An unparsable
                            // score therefore keeps its text, while IsValid for that row is
                            // "False".
                            cmd.Parameters["$score"].Value = result.Score ?? (object)DBNull.Value;
                            cmd.Parameters["$free"].Value = result.Free ?? (object)DBNull.Value;
                            cmd.Parameters["$role"].Value = result.Role ?? (object)DBNull.Value;
                            cmd.Parameters["$disposable"].Value = result.Disposable ?? (object)DBNull.Value;
                            cmd.Parameters["$acceptAll"].Value = result.AcceptAll ?? (object)DBNull.Value;
                            cmd.Parameters["$tag"].Value = result.Tag ?? (object)DBNull.Value;
                            cmd.Parameters["$mxRecord"].Value = result.MXRecord ?? (object)DBNull.Value;
                            // The time is read per row, so rows in one batch can carry different
                            // seconds.
                            cmd.Parameters["$createdOn"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            cmd.ExecuteNonQuery();
                        }

                        // Committing per batch makes all rows of that batch visible to other
                        // connections at once.
                        transaction.Commit();
                    }
                }
            }
        }


       
        /// <summary>
        /// Overwrites Status and both counters on every BulkJobs row with this JobId; an unknown
        /// JobId updates nothing and raises no error. SubmittedDate and CompletedDate are left as
        /// they are. Once Status equals the success message, LoadBulkJobsFromDatabase sorts the job
        /// first, and GetProcessedJobs can list it.
        /// </summary>
        public static void UpdateJobStatusInDatabase(string jobId, string newStatus, int processedRecords, int totalRecords)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = @"
                UPDATE BulkJobs
                SET Status = $status,
                ProcessedRecords = $processedRecords,
                TotalRecords = $totalRecords
                WHERE JobId = $jobId;
                ";

                cmd.Parameters.AddWithValue("$status", newStatus);
                cmd.Parameters.AddWithValue("$jobId", jobId);
                cmd.Parameters.AddWithValue("$processedRecords", processedRecords);
                cmd.Parameters.AddWithValue("$totalRecords", totalRecords);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// A null or empty sequence returns before any connection is opened. Each id is deleted by
        /// its own statement with no transaction, so a failure partway keeps the deletes already
        /// done. Only BulkJobs rows are removed. ValidationResult rows with the same JobId stay and
        /// still appear in the date-range load.
        /// </summary>
        public static async Task DeleteBulkJobsAsync(IEnumerable<string> jobIds)
        {
            if (jobIds == null || !jobIds.Any())
                return;

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                await connection.OpenAsync();

                foreach (var jobId in jobIds)
                {
                    using (var command = new SqliteCommand("DELETE FROM BulkJobs WHERE JobId = @JobId", connection))
                    {
                        command.Parameters.AddWithValue("@JobId", jobId);
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the two counters from the first BulkJobs row with this JobId. When no row exists
        /// the result is (0, 0), the same as a job with zero records of which none are processed.
        /// </summary>
        public static (int processed, int total) GetProcessedAndTotalRecordsCount(string jobId)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT ProcessedRecords, TotalRecords FROM BulkJobs WHERE JobId = @jobId", connection))
                {
                    command.Parameters.AddWithValue("@jobId", jobId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int processed = reader.GetInt32(0);
                            int total = reader.GetInt32(1);
                            return (processed, total);
                        }
                    }
                }
            }

            return (0, 0);
        }
        /// <summary>
        /// Loads every result of one job; there is no ORDER BY, so rows come in whatever order
        /// SQLite returns. Each column goes through ToString, and a NULL column reads as DBNull,
        /// whose text is empty. Missing values therefore come back as "" rather than null: a row
        /// saved with a null Reason returns Reason "". EmailAdditionalInfo is not read.
        /// </summary>
        public static List<EmailValidationResponse> LoadValidationResultsFromDb(string jobId)
        {
            var results = new List<EmailValidationResponse>();

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT * FROM ValidationResult WHERE JobId = @jobId", connection))
                {
                    command.Parameters.AddWithValue("@jobId", jobId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            results.Add(new EmailValidationResponse
                            {
                                JobId = reader["JobId"].ToString(),
                                Email = reader["Email"].ToString(),
                                State = reader["State"].ToString(),
                                Score = reader["Score"].ToString(),
                                IsValid = reader["IsValid"].ToString(),
                                Reason = reader["Reason"].ToString(),
                                Domain = reader["Domain"].ToString(),
                                Free = reader["Free"].ToString(),
                                Role = reader["Role"].ToString(),
                                Disposable = reader["Disposable"].ToString(),
                                AcceptAll = reader["AcceptAll"].ToString(),
                                Tag = reader["Tag"].ToString(),
                                MXRecord = reader["MXRecord"].ToString(),
                                CreatedOn = reader["CreatedOn"].ToString()
                            });
                        }
                    }
                }
            }

            return results;
        }
        /// <summary>
        /// Nothing stops duplicates, since the table has no unique constraint on Email per job.
        /// </summary>
        public static List<string> GetExistingResultEmails(string jobId)
        {
            var emails = new List<string>();

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                // Returns one entry per stored row of the job, in no set order. An unknown JobId
                // gives an empty list.
                using (var command = new SqliteCommand("SELECT Email FROM ValidationResult WHERE JobId = @jobId", connection))
                {
                    command.Parameters.AddWithValue("@jobId", jobId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            emails.Add(reader.GetString(0));
                        }
                    }
                }
            }

            return emails;
        }
        /// <summary>
        /// COUNT(*) always returns exactly one row, so an unknown JobId gives 0.
        /// </summary>
        public static int GetValidationResultCountForJob(string jobId)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM ValidationResult WHERE JobId = @jobId", connection))
                {
                    command.Parameters.AddWithValue("@jobId", jobId);
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// When no job row exists, ExecuteScalar returns null and the result is 0.
        /// </summary>
        public static int GetTotalRecordsCount(string jobId)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT TotalRecords FROM BulkJobs WHERE JobId = @jobId", connection))
                {
                    command.Parameters.AddWithValue("@jobId", jobId);

                    var result = command.ExecuteScalar();
                    return result == null ? 0 : Convert.ToInt32(result);
                }
            }
        }
        public static void CreateDbIfNotExists()
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();

                // Create ApiKeys table if not exists
                var createApiKeysTable = @"CREATE TABLE IF NOT EXISTS ApiKeys (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        ApiKey TEXT NOT NULL,
                        IsDefault BOOLEAN DEFAULT 0
                    );";

                new SqliteCommand(createApiKeysTable, connection).ExecuteNonQuery();

                // RemainingTokens is not in the table above, so it is added when missing, which
                // also brings an existing database up to date.
                var findColumn = new SqliteCommand("SELECT COUNT(*) FROM pragma_table_info(@table) WHERE name = @column", connection);
                findColumn.Parameters.AddWithValue("@table", "ApiKeys");
                findColumn.Parameters.AddWithValue("@column", "RemainingTokens");
                if (Convert.ToInt32(findColumn.ExecuteScalar()) == 0)
                {
                    // SQLite accepts ADD COLUMN with NOT NULL only when a non-null default is
                    // given. Keys that already exist get RemainingTokens 0 until
                    // UpdateApiKeyBalance sets them.
                    new SqliteCommand("ALTER TABLE ApiKeys ADD COLUMN RemainingTokens INTEGER NOT NULL DEFAULT 0", connection).ExecuteNonQuery();
                }

            }
        }
        /// <summary>
        /// Lists jobs that have the success Status and at least one stored result; the inner join
        /// drops jobs with no ValidationResult rows. DISTINCT collapses the many result rows per
        /// job into one row per JobId and display text. For list "Leads" and JobId "abc", Display
        /// is "Leads - abc". A NULL BulkListName makes the whole concatenation NULL, which reads
        /// back as an empty Display.
        /// </summary>
        public static List<JobDisplayItem> GetProcessedJobs()
        {
            var jobs = new List<JobDisplayItem>();

            string query = @"
            SELECT DISTINCT
            v.JobId,
            b.BulkListName || ' - ' || v.JobId AS Display
            FROM ValidationResult v
            INNER JOIN BulkJobs b ON v.JobId = b.JobId
            WHERE b.Status = @Status
            ";

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            using (var command = new SqliteCommand(query, connection))
            {
                // The status must match this text exactly, including case and the final period. It
                // is the same string LoadBulkJobsFromDatabase sorts on, so any other wording is
                // not treated as processed.
                command.Parameters.AddWithValue("@Status", "Your batch has been processed successfully.");
                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        jobs.Add(new JobDisplayItem
                        {
                            Display = reader["Display"].ToString(),  // "BulkList - JobId"
                            Id = reader["JobId"].ToString()          // "JobId"
                        });
                    }
                }
            }

            return jobs;
        }


        /// <summary>
        /// Returns results from all jobs whose CreatedOn falls in the range, both ends included,
        /// oldest first. This includes single results with no JobId. CreatedOn is text, so the
        /// comparison is between strings. It follows time order because the stored format starts
        /// with the year and pads every field.
        /// </summary>
        public static List<EmailValidationResponse> LoadValidationResultsByDateRange(DateTime startDate, DateTime endDate)
        {
            List<EmailValidationResponse> results = new();

            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();

                var cmd = new SqliteCommand(@"SELECT * FROM ValidationResult 
              WHERE CreatedOn >= @start AND CreatedOn <= @end
              ORDER BY CreatedOn ASC", con);

                cmd.Parameters.AddWithValue("@start", startDate);
                cmd.Parameters.AddWithValue("@end", endDate);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        results.Add(new EmailValidationResponse
                        {
                            JobId = reader["JobId"].ToString(),
                            Email = reader["Email"].ToString(),
                            State = reader["State"].ToString(),
                            Score = reader["Score"].ToString(),
                            IsValid = reader["IsValid"].ToString(),
                            Reason = reader["Reason"].ToString(),
                            Domain = reader["Domain"].ToString(),
                            Free = reader["Free"].ToString(),
                            Role = reader["Role"].ToString(),
                            Disposable = reader["Disposable"].ToString(),
                            AcceptAll = reader["AcceptAll"].ToString(),
                            Tag = reader["Tag"].ToString(),
                            MXRecord = reader["MXRecord"].ToString(),
                            CreatedOn = reader["CreatedOn"].ToString()
                        });
                    }
                }
            }

            return results;
        }
        /// <summary>
        /// Runs on the connection opened by InitializeDatabase and reuses one command for both
        /// statements by swapping its text. Name is UNIQUE, so INSERT OR IGNORE adds each default
        /// only when that name is missing and keeps any value already saved.
        /// </summary>
        private static void CreatePersonalSettingsDB(SqliteConnection connection)
        {
            var createCmd = connection.CreateCommand();
            createCmd.CommandText = @"
        CREATE TABLE IF NOT EXISTS PersonalSettings (
            ID INTEGER PRIMARY KEY AUTOINCREMENT,
            Name TEXT UNIQUE,
            Value TEXT
        );
    ";
            createCmd.ExecuteNonQuery();

            // Insert defaults with comma separated string
            createCmd.CommandText = @"
        INSERT OR IGNORE INTO PersonalSettings (Name, Value) VALUES
        ('ColumnsToShow', 'Format,Host,SMTP,MX,Free,Support,Disposable'),
        ('JobgridRefreshTime', '1');
    ";
            createCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns the stored value, or an empty string when the name is absent. A stored NULL
        /// Value comes back as DBNull, whose text is also empty.
        /// </summary>
        public static string GetSetting(string name)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT Value FROM PersonalSettings WHERE Name = @name LIMIT 1";
                cmd.Parameters.AddWithValue("@name", name);

                var result = cmd.ExecuteScalar();
                return result?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// An upsert keyed on the UNIQUE Name column. A new name inserts a row; an existing name
        /// has only its Value replaced, so the row keeps its ID.
        /// </summary>
        public static void SaveSetting(string name, string value)
        {
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = @"
                INSERT INTO PersonalSettings (Name, Value)
                VALUES (@name, @value)
                ON CONFLICT(Name) DO UPDATE SET Value=@value;
            ";
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Turns the ColumnsToShow setting into a list. For example, "Format, Host,,SMTP" gives
        /// "Format", "Host" and "SMTP". An entry made only of spaces survives the split and becomes
        /// an empty string after trimming. A missing setting gives an empty list.
        /// </summary>
        public static List<string> GetSelectedColumns()
        {
            var columns = new List<string>();

            string query = "SELECT Value FROM PersonalSettings WHERE Name = 'ColumnsToShow'";

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();

                using (var command = new SqliteCommand(query, connection))
                {
                    var result = command.ExecuteScalar();

                    if (result != null)
                    {
                        // split by comma, removing empty entries
                        string csv = result.ToString();
                        columns.AddRange(csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }

                // Trim whitespaces if any
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i] = columns[i].Trim();
                }
            }

            return columns;
        }
        /// <summary>
        /// Sets the balance of the key with this Id; an unknown Id changes nothing.
        /// </summary>
        public static void UpdateApiKeyBalance(int apiKeyId, int newBalance)
        {
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                var cmd = new SqliteCommand("UPDATE ApiKeys SET RemainingTokens = @balance WHERE Id = @id", con);
                cmd.Parameters.AddWithValue("@balance", newBalance);
                cmd.Parameters.AddWithValue("@id", apiKeyId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the key whatever its IsDefault flag. If it was the default, no key is marked
        /// default afterwards.
        /// </summary>
        public static void DeleteApiKey(int apiKeyId)
        {
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                var cmd = new SqliteCommand("DELETE FROM ApiKeys WHERE Id = @id", con);
                cmd.Parameters.AddWithValue("@id", apiKeyId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clearing every flag first leaves at most one default, since Id is the primary key. The
        /// two updates run without a transaction. If apiKeyId matches no row, every key ends up
        /// with IsDefault 0.
        /// </summary>
        public static void SetDefaultApiKey(int apiKeyId)
        {
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                // Set all to 0 first
                new SqliteCommand("UPDATE ApiKeys SET IsDefault = 0", con).ExecuteNonQuery();
                // Set selected to 1
                var cmd = new SqliteCommand("UPDATE ApiKeys SET IsDefault = 1 WHERE Id = @id", con);
                cmd.Parameters.AddWithValue("@id", apiKeyId);
                cmd.ExecuteNonQuery();
            }
        }

        public static bool HasApiKeys()
        {
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                var count = Convert.ToInt32(new SqliteCommand("SELECT COUNT(*) FROM ApiKeys", con).ExecuteScalar());
                return count > 0;
            }
        }

        /// <summary>
        /// Sets IsDefault only on the new row and does not change other keys; SetDefaultApiKey is
        /// what clears the others.
        /// </summary>
        public static void InsertApiKey(string apiKey, int balance, bool isDefault)
        {
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                var cmd = new SqliteCommand("INSERT INTO ApiKeys (ApiKey, IsDefault) VALUES (@key, @isDefault)", con);
                cmd.Parameters.AddWithValue("@key", apiKey);
                cmd.Parameters.AddWithValue("@isDefault", isDefault ? 1 : 0);
                cmd.ExecuteNonQuery();

                // The balance goes onto the row just inserted.
                var balanceCmd = new SqliteCommand("UPDATE ApiKeys SET RemainingTokens = @balance WHERE Id = last_insert_rowid()", con);
                balanceCmd.Parameters.AddWithValue("@balance", balance);
                balanceCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads columns by position, so it depends on the table's column order. IsDefault holds 0
        /// or 1, and GetBoolean turns any nonzero value into true.
        /// </summary>
        public static List<ApiKeyModel> GetAllApiKeys()
        {
            var list = new List<ApiKeyModel>();
            using (var con = new SqliteConnection(AppStorage.ConnectionString))
            {
                con.Open();
                var cmd = new SqliteCommand("SELECT * FROM ApiKeys", con);
                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    list.Add(new ApiKeyModel
                    {
                        Id = reader.GetInt32(0),
                        ApiKey = reader.GetString(1),
                        // RemainingTokens was added after IsDefault, so it is the last column.
                        RemainingTokens = reader.GetInt32(3),
                        IsDefault = reader.GetBoolean(2)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Returns JobgridRefreshTime as a whole number. It falls back to 1 when the row is missing
        /// or its text does not parse: "5" gives 5, while "1.5" or "" gives 1. Zero and negative
        /// values parse and are returned unchanged.
        /// </summary>
        public static int GetJobGridRefreshTime()
        {
            int defaultTime = 1; // default

            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                using (var command = new SqliteCommand("SELECT Value FROM PersonalSettings WHERE Name='JobgridRefreshTime'", connection))
                {
                    var result = command.ExecuteScalar();
                    if (result != null && int.TryParse(result.ToString(), out int dbTime))
                    {
                        defaultTime = dbTime; // override default with DB value
                    }
                }
            }

            return defaultTime; // always returns default or DB value
        }

    }
}

// Stand-in for the email validation web service (https://api.ValidEmail.net), which cannot be
// reached from here and needs a paid key. It serves the calls that EmailValidationService makes, on
// the address given by --urls, and works each answer out from what it is sent. Keys and their
// credits come from the command line (--key NAME=CREDITS, more than once) and live in memory. It
// cannot ask DNS, so a domain has an MX record when it is in its own list of known mail domains.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ValidationApi
{
    public static class ValidationServer
    {
        private const string CompletedMessage = "Your batch has been processed successfully.";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var credits = new Dictionary<string, int>();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--key")
                {
                    var parts = args[i + 1].Split('=', 2);
                    credits[parts[0]] = parts.Length > 1 ? int.Parse(parts[1]) : 0;
                }
            }
            // Each checked batch by its id, with the key that sent it.
            var batches = new Dictionary<string, (string Key, List<EmailCheck> Checks)>();
            var gate = new object();

            var builder = WebApplication.CreateBuilder(args);
            // Names go out as they are written below: the single check answers in PascalCase, the
            // bulk calls in camelCase.
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            // One address, for one credit.
            app.MapGet("/", (string email, string token) =>
            {
                lock (gate)
                {
                    if (token == null || !credits.ContainsKey(token))
                        return Results.Json(new { Message = "Invalid key" }, statusCode: 401);

                    var check = new EmailCheck(email ?? string.Empty);
                    if (!check.WellFormed)
                        return Results.Json(new { Message = "Invalid email format" }, statusCode: 400);
                    if (credits[token] < 1)
                        return Results.Json(new { Message = "No credits available" }, statusCode: 402);

                    credits[token]--;
                    return Results.Json(new
                    {
                        check.IsValid,
                        check.Score,
                        check.Email,
                        check.State,
                        check.Reason,
                        check.Domain,
                        check.Free,
                        check.Role,
                        check.Disposable,
                        check.AcceptAll,
                        check.Tag,
                        check.MXRecord,
                        check.EmailAdditionalInfo
                    });
                }
            });

            app.MapGet("/v1/bulk/balance", (string key) =>
            {
                lock (gate)
                {
                    if (key == null || !credits.ContainsKey(key))
                        return Results.Json(new { message = "Invalid Api Token" }, statusCode: 401);
                    return Results.Json(new { balance = credits[key] });
                }
            });

            // A whole list, for one credit an address. It is checked at once, so its status is
            // done from the first request on.
            app.MapPost("/v1/bulk", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string key = form["key"];
                var emails = form["emails"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);

                lock (gate)
                {
                    if (key == null || !credits.ContainsKey(key))
                        return Results.Json(new { Message = "Invalid key" }, statusCode: 401);
                    if (emails.Length == 0)
                        return Results.Json(new { Message = "No emails given" }, statusCode: 400);
                    if (credits[key] < emails.Length)
                        return Results.Json(new { Message = "No credits available" }, statusCode: 402);

                    credits[key] -= emails.Length;
                    string id = Guid.NewGuid().ToString("N");
                    batches[id] = (key, emails.Select(e => new EmailCheck(e)).ToList());
                    return Results.Json(new
                    {
                        id,
                        message = $"Your batch '{form["listName"]}' has been received.",
                        processedRecords = 0,
                        totalRecords = emails.Length
                    });
                }
            });

            app.MapGet("/v1/bulk/status", (string id, string key) =>
            {
                lock (gate)
                {
                    if (!FindBatch(batches, id, key, out var checks))
                        return Results.Json(new { message = "Batch not found" }, statusCode: 404);
                    return Results.Json(new { message = CompletedMessage, processed = checks.Count, total = checks.Count });
                }
            });

            app.MapGet("/v1/bulk/downloadcsv", (string id, string key) =>
            {
                lock (gate)
                {
                    if (!FindBatch(batches, id, key, out var checks))
                        return Results.Json(new { message = "Batch not found" }, statusCode: 404);

                    var csv = new StringBuilder("Email,Score,State,Reason,Domain,Free,Role,Disposable,AcceptAll,Tag,MXRecord\n");
                    foreach (var c in checks)
                    {
                        csv.Append(string.Join(",", c.Email, c.Score, c.State, c.Reason, c.Domain, c.Free, c.Role, c.Disposable, c.AcceptAll, c.Tag, c.MXRecord)).Append('\n');
                    }
                    return Results.Text(csv.ToString(), "text/csv");
                }
            });

            return app;
        }

        private static bool FindBatch(Dictionary<string, (string Key, List<EmailCheck> Checks)> batches, string id, string key, out List<EmailCheck> checks)
        {
            checks = null;
            if (id == null || !batches.TryGetValue(id, out var batch) || batch.Key != key)
                return false;
            checks = batch.Checks;
            return true;
        }
    }

    /// <summary>
    /// What the service finds about one address, worked out from the address itself.
    /// </summary>
    public class EmailCheck
    {
        private static readonly HashSet<string> FreeDomains = new HashSet<string>
        {
            "gmail.com", "yahoo.com", "outlook.com", "hotmail.com", "aol.com", "icloud.com", "gmx.com", "mail.com", "proton.me", "yandex.com"
        };

        private static readonly HashSet<string> DisposableDomains = new HashSet<string>
        {
            "mailinator.com", "guerrillamail.com", "10minutemail.com", "yopmail.com", "trashmail.com", "tempmail.com"
        };

        private static readonly HashSet<string> CatchAllDomains = new HashSet<string>
        {
            "yahoo.com", "aol.com", "catchall.example.com"
        };

        private static readonly HashSet<string> RoleNames = new HashSet<string>
        {
            "admin", "info", "support", "sales", "contact", "noreply", "no-reply", "help", "office", "billing", "marketing", "webmaster", "postmaster", "abuse"
        };

        // The domains that have an MX record here, since DNS cannot be asked.
        private static readonly HashSet<string> MailDomains = new HashSet<string>(FreeDomains.Concat(DisposableDomains).Concat(CatchAllDomains))
        {
            "example.com", "example.org", "microsoft.com", "apple.com", "amazon.com", "ibm.com"
        };

        public EmailCheck(string email)
        {
            Email = email;
            int at = email.LastIndexOf('@');
            Domain = at >= 0 ? email.Substring(at + 1).ToLowerInvariant() : string.Empty;
            try
            {
                WellFormed = new MailAddress(email).Address == email;
            }
            catch
            {
                WellFormed = false;
            }

            if (WellFormed)
            {
                string local = email.Substring(0, at).ToLowerInvariant();
                Tag = local.Contains('+');
                Role = RoleNames.Contains(local.Split('+')[0]);
                Free = FreeDomains.Contains(Domain);
                Disposable = DisposableDomains.Contains(Domain);
                AcceptAll = CatchAllDomains.Contains(Domain);
            }
            bool hasMx = WellFormed && MailDomains.Contains(Domain);
            MXRecord = hasMx ? "mx." + Domain : "NA";

            IsValid = hasMx;
            Score = !WellFormed ? 0
                : !hasMx ? 10
                : Disposable ? 20
                : 100 - (AcceptAll ? 30 : 0) - (Role ? 20 : 0) - (Free ? 5 : 0) - (Tag ? 5 : 0);
            State = hasMx && !Disposable ? "Deliverable" : "Not Deliverable";
            Reason = !WellFormed ? "invalid_format"
                : !hasMx ? "no_mx_record"
                : Disposable ? "disposable_email"
                : "accepted_email";

            if (!hasMx) EmailAdditionalInfo.Add("No mail server found for the domain");
            if (Free) EmailAdditionalInfo.Add("Free email provider");
            if (Role) EmailAdditionalInfo.Add("Role address");
            if (Disposable) EmailAdditionalInfo.Add("Disposable email domain");
            if (AcceptAll) EmailAdditionalInfo.Add("Domain accepts all addresses");
            if (Tag) EmailAdditionalInfo.Add("Tagged address");
        }

        public bool WellFormed { get; }
        public bool IsValid { get; }
        public int Score { get; }
        public string Email { get; }
        public string State { get; }
        public string Reason { get; }
        public string Domain { get; }
        public bool Free { get; }
        public bool Role { get; }
        public bool Disposable { get; }
        public bool AcceptAll { get; }
        public bool Tag { get; }
        public string MXRecord { get; }
        public List<string> EmailAdditionalInfo { get; } = new List<string>();
    }
}

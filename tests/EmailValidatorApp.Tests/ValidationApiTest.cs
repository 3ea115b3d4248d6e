using System;
using System.Linq;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Services;
using Microsoft.AspNetCore.Builder;
using ValidationApi;

namespace EmailValidatorApp.Tests
{
    /// <summary>
    /// Starts the validation service's stand-in once for the test run, on a free loopback port, and
    /// points the program at it through EMAIL_API_BASE_URL, as the README does.
    /// </summary>
    public abstract class ValidationApiTest : DatabaseTest
    {
        private static readonly Lazy<WebApplication> Server = new Lazy<WebApplication>(() =>
        {
            var app = ValidationServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--key", "test-key=1000", "--key", "empty-key=0" });
            app.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("EMAIL_API_BASE_URL", app.Urls.Single());
            return app;
        });

        protected ValidationApiTest()
        {
            _ = Server.Value;
        }

        /// <summary>
        /// Stores the key as the default, as the API Keys page does for the first key.
        /// </summary>
        protected static EmailValidationService ServiceWithDefaultKey(string apiKey)
        {
            DatabaseHelper.InsertApiKey(apiKey, 0, true);
            return new EmailValidationService(new ApiKeyProvider(AppStorage.ConnectionString));
        }
    }
}

/*
 * Tests key storage in DatabaseHelper and the default key read by ApiKeyProvider, on the fresh
 * database the base class sets up. The first test follows the API Keys page's add path, with a
 * balance asked of the validation service, then changes the default and a balance and deletes both
 * keys, checking each step through GetAllApiKeys and the provider. The second builds an ApiKeys
 * table without the balance column and checks that CreateDbIfNotExists, run twice, adds that
 * column once and keeps the row already there.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmailValidatorApp.DataAccess;
using EmailValidatorApp.Services;
using Microsoft.Data.Sqlite;
using Xunit;

namespace EmailValidatorApp.Tests
{
    public class ApiKeyTests : ValidationApiTest
    {
        [Fact]
        public async Task KeysAreStoredWithTheirBalanceAndOneIsTheDefault()
        {
            var provider = new ApiKeyProvider(AppStorage.ConnectionString);
            var service = new EmailValidationService(provider);
            // Starts from an empty key table, so the first insert below is made default and the
            // second is not.
            Assert.False(DatabaseHelper.HasApiKeys());

            // As the API Keys page adds a key: its balance from the service, the first one default.
            int? balance = await service.GetAvailableTokenBalanceAsync("test-key");
            DatabaseHelper.InsertApiKey("test-key", balance.Value, !DatabaseHelper.HasApiKeys());
            DatabaseHelper.InsertApiKey("empty-key", 0, !DatabaseHelper.HasApiKeys());

            var keys = DatabaseHelper.GetAllApiKeys();
            // GetAllApiKeys returns the keys in the order they were inserted, which the
            // index-based steps below rely on.
            Assert.Equal(new[] { "test-key", "empty-key" }, keys.Select(k => k.ApiKey));
            Assert.Equal(new[] { balance.Value, 0 }, keys.Select(k => k.RemainingTokens));
            Assert.Equal(new[] { true, false }, keys.Select(k => k.IsDefault));
            Assert.Equal("test-key", await provider.GetDefaultApiKeyAsync());

            // Moving the default to keys[1] must clear it on keys[0], and the balance update must
            // change only keys[0].
            DatabaseHelper.SetDefaultApiKey(keys[1].Id);
            DatabaseHelper.UpdateApiKeyBalance(keys[0].Id, 7);

            keys = DatabaseHelper.GetAllApiKeys();
            Assert.Equal(new[] { false, true }, keys.Select(k => k.IsDefault));
            Assert.Equal(new[] { 7, 0 }, keys.Select(k => k.RemainingTokens));
            Assert.Equal("empty-key", await provider.GetDefaultApiKeyAsync());

            // Removing the default key leaves test-key stored but not default, so the provider
            // reports no default (null) rather than choosing another key.
            DatabaseHelper.DeleteApiKey(keys[1].Id);
            Assert.Null(await provider.GetDefaultApiKeyAsync());
            DatabaseHelper.DeleteApiKey(keys[0].Id);
            Assert.False(DatabaseHelper.HasApiKeys());
        }

        [Fact]
        public void AnOlderKeysTableGainsTheBalanceColumnOnce()
        {
            // Closes pooled connections so the database file opened by the base constructor can be
            // deleted and rebuilt with the older schema.
            SqliteConnection.ClearAllPools();
            File.Delete(AppStorage.DbPath);
            using (var connection = new SqliteConnection(AppStorage.ConnectionString))
            {
                connection.Open();
                new SqliteCommand("CREATE TABLE ApiKeys (Id INTEGER PRIMARY KEY AUTOINCREMENT, ApiKey TEXT NOT NULL, IsDefault BOOLEAN DEFAULT 0); " +
                    "INSERT INTO ApiKeys (ApiKey, IsDefault) VALUES ('old-key', 1);", connection).ExecuteNonQuery();
            }

            // Run twice: the second call must find the balance column already there and neither
            // fail nor add it again.
            DatabaseHelper.CreateDbIfNotExists();
            DatabaseHelper.CreateDbIfNotExists();

            var key = Assert.Single(DatabaseHelper.GetAllApiKeys());
            Assert.Equal("old-key", key.ApiKey);
            // The added column gives the existing row 0 tokens, and its IsDefault value is kept.
            Assert.Equal(0, key.RemainingTokens);
            Assert.True(key.IsDefault);
        }
    }
}

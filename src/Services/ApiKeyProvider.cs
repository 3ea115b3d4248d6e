/*
 * Reads the current default API key from the ApiKeys table in SQLite. Each call opens its own
 * connection, and await using disposes it when the method returns. The query takes the default row
 * with the highest Id, so a newer default wins over older ones. LIMIT 1 means at most one value
 * comes back, and when no row is marked default the result is null.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System.Threading;
using System.Threading.Tasks;
namespace EmailValidatorApp.Services
{
    /// <summary>
    /// Provides latest API key from the SQLite table ApiKeys.
    /// </summary>
    public sealed class ApiKeyProvider
    {
        private readonly string _connString;

        public ApiKeyProvider(string connString)   // connection where the table lives
            => _connString = connString;

        public async Task<string> GetDefaultApiKeyAsync(CancellationToken ct = default)
        {
            await using var connection =
                new SqliteConnection(AppStorage.ConnectionString);
            await connection.OpenAsync(ct);

            string sql = "SELECT ApiKey FROM ApiKeys WHERE IsDefault = 1 ORDER BY Id DESC LIMIT 1";

            return await connection.QuerySingleOrDefaultAsync<string>(sql);
        }
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;
using EmailValidatorApp.DataAccess;
using Microsoft.Data.Sqlite;
using Xunit;

// The tests share one database file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmailValidatorApp.Tests
{
    /// <summary>
    /// Each test starts on a new database of its own, created as App creates it on start-up, and
    /// never on the user's.
    /// </summary>
    public abstract class DatabaseTest
    {
        /// <summary>
        /// AppStorage keeps the database under the local application data, which on this platform
        /// is XDG_DATA_HOME. It is pointed at a folder of the test run's before AppStorage is read.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), $"EmailValidatorApp.Tests-{Environment.ProcessId}");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        protected DatabaseTest()
        {
            // Pooled connections would keep the old file open.
            SqliteConnection.ClearAllPools();
            if (File.Exists(AppStorage.DbPath))
            {
                File.Delete(AppStorage.DbPath);
            }
            DatabaseHelper.InitializeDatabase();
            DatabaseHelper.CreateDbIfNotExists();
            System.Windows.MessageBox.Shown.Clear();
        }
    }
}

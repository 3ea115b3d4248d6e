using System;
using System.IO;

namespace EmailValidatorApp
{
    /// <summary>
    /// Where the program keeps its SQLite database: a file in a folder of its own under the user's
    /// local application data. DatabaseHelper.InitializeDatabase creates that folder.
    /// </summary>
    public static class AppStorage
    {
        public static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EmailValidatorApp",
            "EmailValidator.db");

        public static readonly string ConnectionString = $"Data Source={DbPath}";
    }
}

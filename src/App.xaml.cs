using System.Windows;
using EmailValidatorApp.DataAccess;

namespace EmailValidatorApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The database and its tables must exist before MainWindow opens its first page.
            DatabaseHelper.InitializeDatabase();
            DatabaseHelper.CreateDbIfNotExists();

            base.OnStartup(e);
        }
    }
}

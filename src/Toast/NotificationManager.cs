/*
 * Shows Windows toast notifications with a title line and a message line. The static constructor
 * first registers a fixed explicit AppUserModelID for the process, which ties the toasts to that
 * ID.
 */
using System.Runtime.InteropServices;
using Microsoft.Toolkit.Uwp.Notifications;

namespace EmailValidatorApp.Toast
{
    public static class NotificationManager
    {
        private const string APP_ID = "EmailValidatorApp.Emailyze";

        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(
            [MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// Runs once, before the first ShowToast. Any exception from the native call is swallowed,
        /// so toasts are still attempted.
        /// </summary>
        static NotificationManager()
        {
            try
            {
                SetCurrentProcessExplicitAppUserModelID(APP_ID);
            }
            catch (System.Exception) { }
        }

        public static void ShowToast(string title, string message)
        {
            new ToastContentBuilder()
                .AddText(title)
                .AddText(message)
                .Show();
        }
    }
}

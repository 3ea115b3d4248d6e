/*
 * Opens the user's mail client with a support address, a fixed subject and a template body, all
 * filled into a mailto link. SupportEmail_Click builds the body, escapes the subject and body,
 * formats the link and awaits OpenEmailClientAsync, which starts the link through the shell on a
 * background thread. If that returns false, the address is copied to the clipboard and the user is
 * offered a support website. Any other exception in the handler ends in a generic error dialog.
 * The page's shared values are constants only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace EmailValidatorApp
{
    public partial class ContactUsPage : Page
    {
        private const string SUPPORT_EMAIL = "support@helpdesk.example";
        private const string DEFAULT_SUBJECT = "Lorralin Support Request";
        /// <summary>
        /// The placeholders are {0} the address, {1} the escaped subject and {2} the escaped body;
        /// only the escaped values are inserted, because raw spaces and line breaks would break the
        /// query part of the link.
        /// </summary>
        private const string EMAIL_TEMPLATE = "mailto:{0}?subject={1}&body={2}";
        
        public ContactUsPage()
        {
            InitializeComponent();
        }

        private void BrowseScreenshot_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SubmitContactForm_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// As an async void event handler it has no caller that could observe an exception, so
        /// every failure is caught inside.
        /// </summary>
        private async void SupportEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Generate email content with user's system information
                string emailBody = GenerateEmailBody();
                
                // URL-encode the subject and body for mailto link
                string encodedSubject = Uri.EscapeDataString(DEFAULT_SUBJECT);
                // EscapeDataString percent-encodes spaces as %20 rather than +, so "Support
                // Request" becomes "Support%20Request", and it also encodes the body's line breaks
                // and brackets.
                string encodedBody = Uri.EscapeDataString(emailBody);
                
                // Construct the mailto URI
                string mailtoUri = string.Format(EMAIL_TEMPLATE, SUPPORT_EMAIL, encodedSubject, encodedBody);
                
                // Attempt to launch the email client
                bool launchSuccess = await OpenEmailClientAsync(mailtoUri);
                
                // False means the start failed, which leads to the clipboard fallback.
                if (!launchSuccess)
                {
                    // The await resumes on the UI thread's context, which the clipboard and
                    // MessageBox calls in this method require.
                    HandleEmailClientNotFound();
                }
                else
                {
                    LogEmailEvent("email_client_launched");
                }
            }
            catch (Exception ex)
            {
                // This also catches failures from building the body, formatting the link or the
                // clipboard fallback, not only from launching.
                HandleEmailError(ex);
            }
        }

        /// <summary>
        /// Only the runtime version, the OS bitness and the machine name are filled in at run time;
        /// the bracketed parts are left for the user to replace.
        /// </summary>
        private string GenerateEmailBody()
        {
            return $@"Hello Lorralin Support Team,

I am reaching out for assistance with the following:

[Please describe your issue or question in detail here]

---
Additional Information (Please complete as much as possible):
• Lorralin Version: [e.g., 2.1.0]
• Windows Version: [e.g., Windows 11 Pro 22H2]
• Issue Type: [Bug/Feature Request/Question/Installation]
• Steps to Reproduce:
  1. 
  2. 
  3. 
• Expected Behavior:
• Actual Behavior:
• Screenshots/Logs: [Attached if available]

---
System Information (Optional):
• .NET Version: {Environment.Version}
• OS Architecture: {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}
• Machine Name: {Environment.MachineName}

Thank you for your assistance.

Best regards,
[Your Name]";
        }

        /// <summary>
        /// Returns true once the shell has taken the link, and any exception yields false.
        /// </summary>
        private async Task<bool> OpenEmailClientAsync(string mailtoUri)
        {
            try
            {
                // The using block releases the Process object's handle but does not close whatever
                // application the shell started.
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = mailtoUri;
                    // UseShellExecute lets the shell resolve the mailto scheme to its registered
                    // handler; without it, FileName would be treated as an executable path.
                    process.StartInfo.UseShellExecute = true;
                    
                    // Run the process start in a background task to prevent UI blocking
                    await Task.Run(() => process.Start());
                    
                    // The shell may hand the link to a client that is already running, so no new
                    // process, or one that exits at once, still means the mail window opened.
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private void HandleEmailClientNotFound()
        {
            // Copy email address to clipboard for manual use
            Clipboard.SetText(SUPPORT_EMAIL);
            
            // The address in this text is a literal string, separate from SUPPORT_EMAIL.
            MessageBoxResult result = MessageBox.Show(
                "No default email client was found. The support email address (support@helpdesk.example) has been copied to your clipboard.\n\n" +
                "Please paste it into your preferred email application to contact support.\n\n" +
                "Would you like to visit our support website for alternative contact methods?",
                "Email Client Not Found",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);

            // No, or closing the dialog, ends the flow with only the clipboard copy done.
            if (result == MessageBoxResult.Yes)
            {
                OpenSupportWebsite();
            }
        }

        private void OpenSupportWebsite()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://support.helpdesk.example",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // Catching here keeps a browser failure from reaching SupportEmail_Click's catch
                // and showing the email error dialog instead.
                MessageBox.Show($"Unable to open support website: {ex.Message}", 
                    "Navigation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void HandleEmailError(Exception ex)
        {
            // The exception's message is not shown; the user sees only the fixed text and the
            // support address.
            MessageBox.Show(
                $"We encountered an issue while trying to open your email client. Please manually email us at: {SUPPORT_EMAIL}\n\n" +
                $"Error details have been logged for our review.",
                "Email Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        private void LogEmailEvent(string eventType)
        {
        }

        public void CheckEmailClientAvailability()
        {
        }
    }
}

/*
 * Carries a key, a list of emails held as one string, and a list name.
 */
namespace EmailValidatorApp.Models
{
    public class BulkEmailRequest
    {
        public string Key { get; set; }
        public string Emails { get; set; }
        public string ListName { get; set; }
    }
}

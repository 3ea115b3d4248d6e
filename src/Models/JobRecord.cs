/*
 * Holds a bulk job's list name, job id and status text.
 */
namespace EmailValidatorApp.Models
{
    public class JobRecord
    {
        public string ListName { get; set; }
        public string JobId { get; set; }
        public string Status { get; set; }  // e.g. "pending", "deliverable", etc.
    }
}

/*
 * Holds a bulk job's id, its message, and its processed and total record counts.
 */
namespace EmailValidatorApp.Models
{
    public class BulkEmailResponse
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public int ProcessedRecords { get; set; }
        public int TotalRecords { get; set; }
    }
}

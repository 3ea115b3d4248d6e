/*
 * Holds one validation result. It is filled either by deserializing the single-address API JSON or
 * from one row of a bulk job's CSV download. Every field except the list is a string, so the score
 * and the flags arrive as text, such as "98" rather than a number.
 */
using System.Collections.Generic;

namespace EmailValidatorApp.Models
{
    public class EmailValidationResponse
    {
        public string IsValid { get; set; }
        public string Score { get; set; }
        public string Email { get; set; }

        // Status fields from your Bulk API
        public string State { get; set; }    // 'deliverable', 'undeliverable', etc.
        public string Reason { get; set; }   // 'accepted_email', 'technical_error', etc.
        public string Domain { get; set; }
        public string Free { get; set; }
        public string Role { get; set; }
        public string Disposable { get; set; }
        public string AcceptAll { get; set; }
        public string Tag { get; set; }
        public string MXRecord { get; set; }
        public string CreatedOn { get; set; }
        public string JobId { get; set; }
        public List<string> EmailAdditionalInfo { get; set; }
    }
}

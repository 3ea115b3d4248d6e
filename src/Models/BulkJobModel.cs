using System;

namespace EmailValidatorApp.Models
{
    public class BulkJobModel
    {
        public string BulkListName { get; set; } // Name of the email list
        public string JobId { get; set; }        // Job ID for tracking
        public string Status { get; set; }       // Job status (e.g., pending, processing, completed)
        public DateTime? SubmittedDate { get; set; } // When the bulk email job was submitted
        public DateTime? CompletedDate { get; set; } // When the bulk email job was completed
        /// <summary>
        /// These are nullable so an unknown count or date stays distinct from zero. Nothing here
        /// keeps ProcessedRecords at or below TotalRecords.
        /// </summary>
        public int? TotalRecords { get; set; }  // total email records
        public int? ProcessedRecords { get; set; }  // total processed email records
        public bool IsSelected { get; set; } // for check box selection
    }
}

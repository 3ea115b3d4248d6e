using System;
using System.Collections.Generic;

namespace EmailValidatorApp.Models
{
    /// <summary>
    /// Holds all user-selected settings for exporting domain validation reports.
    /// </summary>
    public class ExportOptions
    {
        /// <summary>
        /// Defines the report type.
        /// Possible values:
        ///   - "Individual" (data from one or more JobIds)
        ///   - "Consolidated" (data across all Jobs, with a date range)
        /// </summary>
        public string ReportType { get; set; }

        /// <summary>
        /// For "Individual" reports, this list of JobIds is used to fetch data.
        /// Not used for a "Consolidated" report if that’s always across all jobs.
        /// </summary>
        public List<string> JobIds { get; set; }

        /// <summary>
        /// For CONSOLIDATED reports only, this defines the start date to filter any data.
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// For CONSOLIDATED reports only, this defines the end date to filter any data.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// The desired file extension or format type.
        /// Examples: "xlsx", "html", "csv", "json", "pdf", "txt", "xml"
        /// </summary>
        public string ExportFormat { get; set; }

        /// <summary>
        /// The delimiter/separator to use for CSV/TXT formats.
        /// Default can be ",".
        /// </summary>
        public string Separator { get; set; }

        /// <summary>
        /// Whether the file should include headers (e.g., column names).
        /// </summary>
        public bool IncludeHeaders { get; set; }

        /// <summary>
        /// Placeholder for null/missing values, e.g. "NULL", "", "[Empty]", etc.
        /// </summary>
        public string NullValuePlaceholder { get; set; }

        /// <summary>
        /// If true, the report data will be exported to the clipboard.
        /// </summary>
        public bool OutputToClipboard { get; set; }

        /// <summary>
        /// If exporting to a file, the target file path on disk.
        /// </summary>
        public string FilePath { get; set; }
    }
}

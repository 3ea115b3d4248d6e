/*
 * Exports validation results. Each item's public properties are read by reflection into a
 * name-to-text dictionary, the rows are rendered as text in the chosen format, and that text goes
 * to the clipboard or to a file. GenerateReport drives these steps in that order. Every row is
 * built from the same property list, so all rows share the same keys in the same order, which lets
 * the CSV and HTML output take their headers from the first row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xaml;
using EmailValidatorApp.Models;

namespace EmailValidatorApp.Services
{
    public static class ExportService
    {
        /// <summary>
        /// Only the list passed in is exported; ReportType, JobIds and the dates are not read here.
        /// </summary>
        public static void GenerateReport(ExportOptions options, List<EmailValidationResponse> validationResult)
        {
            // 1. Dynamically fetch data based on user’s ReportType
            var dataList = FetchDataDynamic(options, validationResult);

            // 2. Convert data to the requested file format
            string fileContent = string.Empty;
            // The format is matched case-insensitively, so "csv" selects CSV, and a null format
            // throws. A format with no case here, such as xlsx or txt, leaves the content empty,
            // and that empty text is still output.
            switch (options.ExportFormat.ToUpper())
            {
                case "CSV":
                    fileContent = ConvertToCSV(dataList, options);
                    break;
                case "JSON":
                    fileContent = ConvertToJSON(dataList);
                    break;
                case "HTML":
                    fileContent = ConvertToHTML(dataList);
                    break;
                case "XML":
                    fileContent = ConvertToXML(dataList);
                    break;
                case "PDF":
                    fileContent = "[PDF content would be generated here]"; 
                    break;
            }

            // 3. Handle output
            if (options.OutputToClipboard)
            {
                // Clipboard output takes precedence, so FilePath is ignored when both are set. The
                // WPF clipboard requires an STA thread.
                System.Windows.Clipboard.SetText(fileContent);
            }
            else if (!string.IsNullOrEmpty(options.FilePath))
            {
                // This overwrites any existing file. When the clipboard flag is off and no path is
                // given, nothing is written.
                File.WriteAllText(options.FilePath, fileContent);
            }
        }

        // ------------------
        //   Dynamic Fetch
        // ------------------
        private static List<Dictionary<string, string>> FetchDataDynamic<T>(ExportOptions options, List<T> dataList)
        {
            // Builds one dictionary per item, keyed by public property name. Null and empty values
            // become the options' NullValuePlaceholder (empty when it is null), and a List
            // property exports as its type name through ToString.
            var result = new List<Dictionary<string, string>>();

            // T is an email job based model, like EmailValidationResponse.

            foreach (var item in dataList)
            {
                var dict = new Dictionary<string, string>();
                // Reflection uses the declared type T, so properties that exist only on a derived
                // runtime type are left out.
                PropertyInfo[] properties = typeof(T).GetProperties();
                foreach (var prop in properties)
                {
                    string value = prop.GetValue(item)?.ToString();
                    // For example, with placeholder "NULL" an empty Tag exports as "NULL". No
                    // value is ever null, so the converters never receive null.
                    dict[prop.Name] = string.IsNullOrEmpty(value) ? options.NullValuePlaceholder ?? string.Empty : value;
                }

                result.Add(dict);
            }

            return result;
        }

        // ------------------
        //  Format Converters
        // ------------------
        private static string ConvertToCSV(List<Dictionary<string, string>> data, ExportOptions options)
        {
            var sb = new StringBuilder();
            // A null separator joins fields with nothing between them. Empty data returns empty
            // text even when headers are requested.
            string separator = options.Separator;

            // If no data, return empty
            if (data.Count == 0) return string.Empty;

            // Include headers if set
            if (options.IncludeHeaders)
            {
                // First item's keys are the columns
                sb.AppendLine(string.Join(separator, data[0].Keys));
            }

            // Data rows
            foreach (var row in data)
            {
                sb.AppendLine(string.Join(separator, row.Values));
            }

            return sb.ToString();
        }

        private static string ConvertToJSON(List<Dictionary<string, string>> data)
        {
            // The output is an indented array with one object per row, every value a string. An
            // empty list gives [].
            var options = new JsonSerializerOptions { WriteIndented = true };
            return JsonSerializer.Serialize(data, options);
        }

        private static string ConvertToHTML(List<Dictionary<string, string>> data)
        {
            // Header and cell text are HTML-encoded, so a value of <b> is shown as text rather
            // than treated as markup.
            if (data.Count == 0) return "<p>No data</p>";

            // Basic <table> from the first row’s keys
            var sb = new StringBuilder();
            sb.Append("<table border='1'><tr>");
            foreach (var header in data[0].Keys)
            {
                sb.Append($"<th>{System.Net.WebUtility.HtmlEncode(header)}</th>");
            }
            sb.Append("</tr>");

            // Data rows
            foreach (var row in data)
            {
                sb.Append("<tr>");
                foreach (var cell in row.Values)
                {
                    sb.Append($"<td>{System.Net.WebUtility.HtmlEncode(cell)}</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");

            return sb.ToString();
        }

        private static string ConvertToXML(List<Dictionary<string, string>> data)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<Records>");

            foreach (var row in data)
            {
                sb.AppendLine("  <Record>");
                foreach (var kvp in row)
                {
                    // Property names become element names as they are, while values are escaped,
                    // so & becomes &amp;. An empty list yields only the Records root.
                    sb.AppendLine($"    <{kvp.Key}>{System.Security.SecurityElement.Escape(kvp.Value)}</{kvp.Key}>");
                }
                sb.AppendLine("  </Record>");
            }

            sb.AppendLine("</Records>");
            return sb.ToString();
        }
    }
}

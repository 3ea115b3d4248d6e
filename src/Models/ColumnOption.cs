namespace EmailValidatorApp.Models
{
    public class ColumnOption
    {
        // e.g. "Score", "Status", "Reason", etc.
        public string Name { get; set; }
        // Is this column checked for export?
        public bool IsChecked { get; set; }
    }
}

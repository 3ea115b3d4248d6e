/*
 * Pairs a job id with the text shown for it.
 */
namespace EmailValidatorApp.Models
{
    public class JobDisplayItem
    {
        public string Id { get; set; }
        public string Display { get; set; }
    }
}

/*
 * Holds a validation outcome as a true/false flag, a reason text and the address that was checked.
 */
using System.Runtime.CompilerServices;


namespace EmailValidatorApp.Models
{
    /*Result Model*/
    public class EmailValidationResult
    {
        public bool IsValid { get; set; }
        public string Reason { get; set; }
        public string Email { get; set; }
    }
}

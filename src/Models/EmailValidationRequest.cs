/*
 * Carries the single email address that is sent for validation.
 */
using System.Runtime.CompilerServices;

namespace EmailValidatorApp.Models
{
    /*Request Model*/
    public class EmailValidationRequest
    {
        public string Email { get; set; }
    }
}

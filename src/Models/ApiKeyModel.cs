/*
 * Holds one stored API key with its id, remaining token count, default flag and masked flag.
 */
namespace EmailValidatorApp.Models
{
    public class ApiKeyModel
    {
        public int Id { get; set; }
        public string ApiKey { get; set; }

        public int RemainingTokens { get; set; }

        public bool IsDefault { get; set; }

        public bool IsMasked { get; internal set; }
    }
}

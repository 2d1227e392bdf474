/*
 * Carries the outcome of a validation: a validity flag, the property it concerns and a message.
 */
namespace BraviDor.Data.Validation
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string PropertyName { get; set; }
        public string ValidationMessage { get; set; }

        public ValidationResult()
        {
            // IsValid is left false and the message empty; the bool constructor chains here to get
            // the empty message.
            ValidationMessage = "";
        }

        public ValidationResult(string message, string propertyName)
        {
            ValidationMessage = message;
            PropertyName = propertyName;
        }

        public ValidationResult(bool isValid)
            : this()
        {
            IsValid = isValid;
        }

        public ValidationResult(string message)
        {
            ValidationMessage = message;
        }
    }
}

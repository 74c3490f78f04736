/*
 * WPF validation rule that fails a bound value whose text is empty, with the message "Required
 * field".
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Null becomes an empty string so ToString cannot throw, and null fails.
            if (value == null)
            {
                value = string.Empty;
            }

            // Only length is checked, so a single space passes.
            if (value.ToString().Length < 1)
            {
                result = new ValidationResult(false, "Required field");
            }

            return result;
        }
    }
}

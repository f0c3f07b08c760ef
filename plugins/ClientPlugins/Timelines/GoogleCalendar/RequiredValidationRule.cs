/*
 * Fails validation with "Required." for null or empty text; any other value passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar {
	public class RequiredValidationRule : ValidationRule {
		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			var result = new ValidationResult(true, null);

			if (value == null)
				value = string.Empty;

			// Whitespace-only text has a length above zero, so it passes.
			if (value.ToString().Length <= 0)
				return new ValidationResult(false, "Required.");

			return result;
		}
	}
}

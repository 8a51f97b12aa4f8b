/*
 * Two WPF validation rules accept input only if its text parses as a number within the inclusive
 * range Minimum to Maximum. Any other input gets an invalid result with no error content. Parsing
 * uses the current thread's culture, not the cultureInfo argument.
 */
using System.Globalization;
using System.Windows.Controls;

namespace CircuitTools
{
    public class GridSizeValidationRule : ValidationRule
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public string Parameter { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value's ToString text is parsed. With Minimum 1 and Maximum 10, "10" passes,
            // while "11" and "2.5" fail, the last because it is not an integer.
            if (int.TryParse(value.ToString(), out int val))
            {
                if (val < Minimum || val > Maximum)
                    return new ValidationResult(false, null);
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, null);
            }
        }
    }

    public class OpacityValidationRule : ValidationRule
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // With Minimum 0 and Maximum 1, "0.5" passes, while "1.5" and non-numeric text fail.
            if (double.TryParse(value.ToString(), out double val))
            {
                if (val < Minimum || val > Maximum)
                    return new ValidationResult(false, null);
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, null);
            }
        }
    }
}

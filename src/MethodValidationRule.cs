/*
 * Checks text entered as a component's decimal places. The text must parse as an integer from 0 to
 * 3, the same range ValidateChemoMethod enforces. Anything else, including null or non-numeric
 * input, fails with the decimal points warning.
 */
using System.Globalization;
using System.Windows.Controls;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Modules.ChemometricMethod
{
  public class MethodValidationRule : ValidationRule
  {
    public override ValidationResult Validate
        (object value, CultureInfo cultureInfo)
    {
        var decimalPoints = 0;
        bool validDecimalPoints = int.TryParse(value as string, out decimalPoints);
        if (validDecimalPoints)
        {
            if (decimalPoints < 0 || decimalPoints > 3)
            {
                return new ValidationResult(false, Strings.DecimalPointsWarning);
            }

            return ValidationResult.ValidResult;
        }
        else
        {
            return new ValidationResult(false, Strings.DecimalPointsWarning);
        }
    }
  }
}

/*
 * Field rules for Radzen forms, each returning a ValidationResult keyed by its L text; a missing
 * or non-string value counts as empty.
 */
using System.Text.RegularExpressions;
using Radzen;

namespace Common.Shared.Auth;

public static class AuthValidator
{
    public static ValidationResult EmailValidator(IRadzenFormComponent component)
    {
        var res = ValidationResult.New("cmn_invalid_email");
        res.InvalidIf(!Regex.IsMatch(component.GetValue() as string ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$"));
        return res;
    }

    public static ValidationResult PwdValidator(IRadzenFormComponent component)
    {
        var res = ValidationResult.New("cmn_invalid_pwd");
        // Seven characters fail, eight pass.
        res.InvalidIf((component.GetValue() as string ?? "").Length < 8);
        return res;
    }
}

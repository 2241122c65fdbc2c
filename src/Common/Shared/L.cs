/*
 * Supplies the English UI texts by key: CommonCustomValidator looks up each validation result's
 * key here, and S fills placeholders from a model when one is given. The table is static, so every
 * instance shares it.
 */
namespace Common.Shared;

public class L
{
    /// <summary>
    /// The tests look for these exact texts in rendered markup, so changing one breaks them.
    /// </summary>
    static readonly Dictionary<string, string> Texts = new()
    {
        ["cmn_confirm_pwd"] = "Confirm password",
        ["cmn_delete_account"] = "Delete account",
        ["cmn_delete_account_success"] = "Your account has been deleted.",
        ["cmn_delete_account_warning"] = "This deletes your account for good. Are you sure?",
        ["cmn_deleting"] = "Deleting...",
        ["cmn_email"] = "Email",
        ["cmn_error"] = "Something went wrong.",
        ["cmn_invalid_email"] = "Enter a valid email address.",
        ["cmn_invalid_pwd"] = "The password must be at least 8 characters long.",
        ["cmn_magic_link"] = "Magic link",
        ["cmn_magic_link_sign_in"] = "Magic link sign in",
        ["cmn_no"] = "No",
        ["cmn_processing"] = "Processing...",
        ["cmn_pwd"] = "Password",
        ["cmn_pwds_dont_match"] = "The passwords don't match.",
        ["cmn_register"] = "Register",
        ["cmn_register_success"] = "Your account has been registered. You can sign in now.",
        ["cmn_registering"] = "Registering...",
        ["cmn_remember_me"] = "Remember me",
        ["cmn_reset_pwd"] = "Reset password",
        ["cmn_reset_pwd_success"] = "Your password has been reset.",
        ["cmn_resetting"] = "Resetting...",
        ["cmn_send"] = "Send",
        ["cmn_send_magic_link"] = "Send magic link",
        ["cmn_send_magic_link_success"] = "A sign in link has been sent to your email.",
        ["cmn_send_reset_pwd_link"] = "Send reset password link",
        ["cmn_send_reset_pwd_link_success"] = "A reset password link has been sent to your email.",
        ["cmn_sign_in"] = "Sign in",
        ["cmn_sign_out"] = "Sign out",
        ["cmn_signing_in"] = "Signing in...",
        ["cmn_signing_out"] = "Signing out...",
        ["cmn_success"] = "Success",
        ["cmn_yes"] = "Yes",
    };

    // the English text of a key, with each {{Name}} filled from the model's property of that name
    public string S(string key, object? model = null)
    {
        // An unknown key comes back as itself, so a missing text shows its key instead of
        // throwing.
        var text = Texts.GetValueOrDefault(key, key);
        // With no model the loop runs over an empty array and the text returns unchanged.
        foreach (var prop in model?.GetType().GetProperties() ?? [])
            text = text.Replace($"{{{{{prop.Name}}}}}", prop.GetValue(model)?.ToString());
        return text;
    }
}

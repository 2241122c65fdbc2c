/*
 * Checks each Register form rule as it fires: a bad value shows the rule's message and a good one
 * clears it. Pages render through the Site base, which joins the client services to the test
 * server.
 */
using Bunit;
using Common.Client.Auth;

namespace Tests;

public class FormTests : Site
{
    [Theory]
    [InlineData("Email", "not-an-email", "person@example.com", "Enter a valid email address.")]
    [InlineData("Password", "short", "long enough", "The password must be at least 8 characters long.")]
    public void Field_is_checked_by_its_rule(string field, string bad, string good, string message)
    {
        var page = Render<Register>();

        page.Find($"input[name={field}]").Change(bad);
        Assert.Contains(message, page.Markup);

        page.Find($"input[name={field}]").Change(good);
        Assert.DoesNotContain(message, page.Markup);
    }

    [Fact]
    public void Register_refuses_a_confirm_password_that_does_not_match()
    {
        var page = Render<Register>();
        page.Find("input[name=Password]").Change("password1");

        // The match rule compares with the Password value set above, so entering that same value
        // clears the message.
        page.Find("input[name=ConfirmPassword]").Change("password2");
        Assert.Contains("The passwords don't match.", page.Markup);

        page.Find("input[name=ConfirmPassword]").Change("password1");
        Assert.DoesNotContain("The passwords don't match.", page.Markup);
    }
}

/*
 * Starts valid with its text key; one true InvalidIf makes it invalid for good.
 */
namespace Common.Shared;

public class ValidationResult
{
    public string Key { get; private init; } = "";
    public bool Valid { get; private set; } = true;

    public static ValidationResult New(string key) => new() { Key = key };

    public void InvalidIf(bool condition)
    {
        if (condition)
            Valid = false;
    }
}

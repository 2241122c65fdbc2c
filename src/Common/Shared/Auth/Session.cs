namespace Common.Shared.Auth;

public interface ISession
{
    string Email { get; }
    bool IsAuthed { get; }
    bool IsAnon { get; }
}

// Email is the signed-in account's, or "" when signed out
public record Session(string Email) : ISession
{
    public bool IsAuthed => Email != "";
    public bool IsAnon => !IsAuthed;

    /// <summary>
    /// Being records, two defaults compare equal by Email.
    /// </summary>
    public static Session CommonDefault() => new("");
}

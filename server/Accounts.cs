/*
 * Keeps accounts in memory, keyed by email with case ignored, each with a password hash and at
 * most one unspent code per purpose. The server's endpoints register, check passwords, issue and
 * spend codes, set passwords and delete through it, and IMailSender carries the codes out.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;

namespace Server;

// the accounts, kept in the server's memory
public class Accounts
{
    class Account
    {
        public string PwdHash = "";
        public readonly ConcurrentDictionary<string, string> Codes = new(); // one-time code by purpose
    }

    readonly ConcurrentDictionary<string, Account> _accounts = new(StringComparer.OrdinalIgnoreCase);
    readonly PasswordHasher<string> _hasher = new();

    /// <summary>
    /// TryAdd keeps the first account, so registering an email again, even in other case, returns
    /// false.
    /// </summary>
    public bool Register(string email, string pwd) =>
        _accounts.TryAdd(email, new Account { PwdHash = _hasher.HashPassword(email, pwd) });

    /// <summary>
    /// An unknown email is false; a hash that needs rehashing still counts as a match.
    /// </summary>
    public bool PwdMatches(string email, string pwd) =>
        _accounts.TryGetValue(email, out var account)
        && _hasher.VerifyHashedPassword(email, account.PwdHash, pwd) != PasswordVerificationResult.Failed;

    // a fresh one-time code for the purpose, replacing the last one; null for an unknown email
    public string? NewCode(string email, string purpose)
    {
        if (!_accounts.TryGetValue(email, out var account))
            return null;
        // Sixteen random bytes give a 32-character hex code; assigning by purpose discards any
        // earlier unspent code for it.
        return account.Codes[purpose] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    }

    /// <summary>
    /// Removes only an exact purpose and code pair, so a code works once and only for the purpose
    /// it was issued for.
    /// </summary>
    public bool SpendCode(string email, string purpose, string code) =>
        _accounts.TryGetValue(email, out var account)
        && account.Codes.TryRemove(new KeyValuePair<string, string>(purpose, code));

    public void SetPwd(string email, string pwd) => _accounts[email].PwdHash = _hasher.HashPassword(email, pwd);

    public bool Delete(string email) => _accounts.TryRemove(email, out _);
}

public interface IMailSender
{
    Task Send(string to, string subject, string body);
}

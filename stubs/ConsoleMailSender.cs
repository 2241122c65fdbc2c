// Stand-in for a mail service, which can't be reached here: each email is written to the server's console.
namespace Server;

public class ConsoleMailSender : IMailSender
{
    public Task Send(string to, string subject, string body)
    {
        Console.WriteLine($"To: {to}\nSubject: {subject}\n\n{body}\n");
        return Task.CompletedTask;
    }
}

/*
 * Console logger for repository events: Log writes a timestamped line in the requested color and
 * then restores the previous console color, and the count helpers format a row count with a fixed
 * color per operation. Every method returns the logger itself, so calls can be chained.
 */
using IxvoFen.Framework.Repository.Services;

namespace IxvoFen.Framework.Repository.Efc.Provider.Services;

public class RepositoryLogger : IRepositoryLogger
{
    public IRepositoryLogger Log(string message, ConsoleColor color = ConsoleColor.White)
    {
        var currentColor = Console.ForegroundColor;
        // Local time, day first, on a 24-hour clock.
        var date = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

        Console.ForegroundColor = color;
        Console.WriteLine(date + " > " + message);
        Console.ForegroundColor = currentColor;

        return this;
    }
    public IRepositoryLogger LogCreated(int count)
    {
        return Log($"Created: {count} rows", ConsoleColor.DarkGreen);
    }
    public IRepositoryLogger LogUpdated(int count)
    {
        return Log($"Updated: {count} rows", ConsoleColor.DarkBlue);
    }
    public IRepositoryLogger LogDeleted(int count)
    {
        return Log($"Deleted: {count} rows", ConsoleColor.DarkRed);
    }
    public IRepositoryLogger LogQuery(int count)
    {
        return Log($"Queried: {count} rows", ConsoleColor.DarkYellow);
    }
    public IRepositoryLogger LogSaved(int count)
    {
        return Log($"Saved: {count} rows", ConsoleColor.DarkCyan);
    }
}

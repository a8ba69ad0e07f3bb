namespace IxvoFen.Framework.Repository.Services;

/// <summary>
/// Takes the row counts of a repository's writes; each call returns the logger for the next one.
/// </summary>
public interface IRepositoryLogger
{
    IRepositoryLogger Log(string message, ConsoleColor color = ConsoleColor.White);
    IRepositoryLogger LogCreated(int count);
    IRepositoryLogger LogUpdated(int count);
    IRepositoryLogger LogDeleted(int count);
    IRepositoryLogger LogQuery(int count);
    IRepositoryLogger LogSaved(int count);
}

namespace Pegasus.Client.Core.Infrastructure.Services
{
    /// <summary>
    /// The client's file dialog service; the chemometric screens call none of its members.
    /// </summary>
    public interface IFileDialogService
    {
    }

    public class FileDialogService : IFileDialogService
    {
    }

    /// <summary>
    /// The client's dispatcher service; the chemometric screens call none of its members.
    /// </summary>
    public interface IDispatcherService
    {
    }

    public class DispatcherService : IDispatcherService
    {
    }
}

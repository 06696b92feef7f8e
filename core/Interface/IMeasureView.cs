namespace Pegasus.Client.Core.Interface
{
    /// <summary>
    /// Marks a view on which measurements are taken.
    /// </summary>
    public interface IMeasureView
    {
    }
}

using Prism.Events;

namespace Pegasus.Client.Core.Infrastructure
{
    public enum ApplicationViewName
    {
        MethodsView
    }

    public static class Events
    {
        /// <summary>
        /// Published when a screen of an application is shown; the shell shows its name.
        /// </summary>
        public class ApplicationChangeEvent : PubSubEvent<ApplicationViewName>
        {
        }
    }
}

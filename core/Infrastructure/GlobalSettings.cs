using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using NanoDropOne.Clients.Core.Interfaces.Security;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Services that the start sets once for the whole client.
    /// </summary>
    public static class GlobalSettings
    {
        public static ISecurityService SecurityService { get; set; }

        public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;
    }
}

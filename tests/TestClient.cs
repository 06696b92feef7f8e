/*
 * Builds the client's services with AddClientServices and Composition.Start, pointing the data
 * folder and audit log into a unique temporary folder. The method create and delete policies are
 * granted. Dispose deletes that folder, and tests across the assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Pegasus.Client.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pegasus.Client.Tests
{
    /// <summary>
    /// The client's services as App joins them, over a fresh data folder and audit log.
    /// </summary>
    public sealed class TestClient : IDisposable
    {
        public TestClient()
        {
            // The "N" format gives a hyphen-free Guid, so each client gets its own folder.
            Folder = Path.Combine(Path.GetTempPath(), "pegasus-tests", Guid.NewGuid().ToString("N"));
            Settings = new AppSettings
            {
                DataFolder = Path.Combine(Folder, "data"),
                AuditLog = Path.Combine(Folder, "audit.log"),
                GrantedPolicies = new List<string> { "options AllowMethodCreate", "options AllowMethodDelete" },
                InstrumentLocation = "Bench"
            };
            Provider = Composition.Start(new ServiceCollection().AddClientServices(Settings));
        }

        public string Folder { get; }

        public AppSettings Settings { get; }

        public IServiceProvider Provider { get; }

        /// <summary>
        /// GetRequiredService throws when the type is not registered, so a missing service fails
        /// the test at once.
        /// </summary>
        public T Get<T>() => Provider.GetRequiredService<T>();

        public void Dispose()
        {
            // The folder may never have been created, so it is checked first; the delete is
            // recursive.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}

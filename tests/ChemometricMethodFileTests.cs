/*
 * Tests the .Qmethod export and its hash check. The private methods are invoked by name on a
 * ChemometricSetupViewModel whose only set field is the data server taken from the test client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Modules.ChemometricMethod;
using Pegasus.Common.Contracts.DataEngine;
using Xunit;

namespace Pegasus.Client.Tests
{
    /// <summary>
    /// The .Qmethod file rules of ChemometricSetupViewModel. Its constructor needs WPF's Application,
    /// which does not run here; export and the hash check do not, so they are reached on an instance
    /// made without the constructor, with the data server it would get.
    /// </summary>
    public class ChemometricMethodFileTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly TestClient _client = new TestClient();
        /// <summary>
        /// GetUninitializedObject runs no constructor and leaves every field at its default, so
        /// only members that need nothing but DataEngineClient can run.
        /// </summary>
        private readonly ChemometricSetupViewModel _vm = (ChemometricSetupViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ChemometricSetupViewModel));

        public ChemometricMethodFileTests()
        {
            // The property is written through its backing field because no constructor ran to set
            // it.
            typeof(ChemometricSetupViewModel).GetField("<DataEngineClient>k__BackingField", Private).SetValue(_vm, _client.Get<IDataEngineClient>());
        }

        public void Dispose() => _client.Dispose();

        /// <summary>
        /// The named private method's result is cast to bool; an exception thrown inside it arrives
        /// wrapped in a TargetInvocationException.
        /// </summary>
        private bool Call(string name, params object[] args) => (bool)typeof(ChemometricSetupViewModel).GetMethod(name, Private).Invoke(_vm, args);

        [Fact]
        public void ExportKeepsAHashWithLineBreaksAndChangedTextIsRefused()
        {
            var method = new ChemometricMethodData
            {
                Author = "Lab",
                CreationDate = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc),
                Tags = new List<string> { "serum" },
                Method = new ChemometricMethodParametersInfo
                {
                    MethodGroupDataId = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"),
                    MethodName = "Protein mix 339",
                    MeasurementStartWavelength = 220,
                    MeasurementEndWavelength = 340,
                    QuantComponentList = new List<ComponentInfo> { new ComponentInfo { ComponentName = "Protein", DecimalPoints = 2 } }
                }
            };
            // Stores the method, with a three-byte quant file, in the same data server the export
            // uses.
            _client.Get<IDataEngineClient>().AddOrUpdateChemometricMethod(method, new byte[] { 1, 2, 3 });
            var file = Path.Combine(_client.Folder, "method.Qmethod");

            Assert.True(Call("ExportMethodFile", method, file));
            // The hash is the text after the last ":{id}:", where the id is the Guid in its
            // default "D" form; [^1] takes the last piece of the split.
            var hash = File.ReadAllText(file).Split(":" + method.Method.MethodGroupDataId + ":")[^1];
            // This method's hash text starts with a line break.
            Assert.True(hash[0] == '\r' || hash[0] == '\n');
            Assert.True(Call("ValidateHash", file));

            // This turns "Protein mix 339" into "Protein max 339", so the stored hash no longer
            // matches the text.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Protein mix", "Protein max"));
            Assert.False(Call("ValidateHash", file));
        }
    }
}

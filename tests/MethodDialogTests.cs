/*
 * Tests that open each dialog view model with a list of existing method names plus the original
 * name, then record what RequestClose reports. The overwrite dialog must refuse rename names that
 * clash after trimming, are blank, or are too long; it returns a trimmed new name, an overwrite
 * flag, or Cancel. Save As starts with the original name and only saves a different one.
 */
using System.Collections.Generic;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Prism.Services.Dialogs;
using Xunit;

namespace Pegasus.Client.Tests
{
    /// <summary>
    /// The dialogs that resolve an import's name clash and give Save As its name.
    /// </summary>
    public class MethodDialogTests
    {
        /// <summary>
        /// Builds the dialog parameters: the names already taken and the name being imported or
        /// saved.
        /// </summary>
        private static DialogParameters Opening(string name) => new DialogParameters
        {
            { "MethodList", new List<string> { "Protein mix", "DNA" } },
            { "OriginalMethodName", name }
        };

        [Fact]
        public void OverwriteDialogOverwritesOrRenamesToAFreeNameOrCancels()
        {
            var vm = new MethodOverwriteConfirmationDialogViewModel();
            var results = new List<IDialogResult>();
            // Each close is appended in order, so the results indexes follow the command order:
            // rename, overwrite, cancel.
            vm.RequestClose += results.Add;
            vm.OnDialogOpened(Opening("Protein mix"));

            Assert.False(vm.RenameCommand.CanExecute());
            // " DNA " clashes with an existing name once trimmed, the second is only whitespace,
            // and 51 characters is too long.
            foreach (var name in new[] { " DNA ", "  ", new string('x', 51) })
            {
                vm.MethodName = name;
                Assert.False(vm.RenameCommand.CanExecute());
            }

            // The trailing space is trimmed away in the returned name.
            vm.MethodName = "Protein mix 2 ";
            vm.RenameCommand.Execute();
            vm.OverwriteCommand.Execute();
            vm.CancelCommand.Execute();

            Assert.Equal(ButtonResult.OK, results[0].Result);
            Assert.True(results[0].Parameters.TryGetValue("MethodName", out string newName));
            Assert.Equal("Protein mix 2", newName);
            Assert.True(results[0].Parameters.TryGetValue("IsOverwrite", out bool renameOverwrites));
            Assert.False(renameOverwrites);
            Assert.Equal(ButtonResult.OK, results[1].Result);
            Assert.True(results[1].Parameters.TryGetValue("IsOverwrite", out bool overwrites));
            Assert.True(overwrites);
            Assert.Equal(ButtonResult.Cancel, results[2].Result);
        }

        [Fact]
        public void SaveAsDialogReturnsOnlyANewName()
        {
            var vm = new MethodSaveAsDialogViewModel();
            IDialogResult result = null;
            vm.RequestClose += r => result = r;
            vm.OnDialogOpened(Opening("DNA"));

            // The original name is filled in, but saving it unchanged is refused because it is
            // already in the list.
            Assert.Equal("DNA", vm.MethodName);
            Assert.False(vm.SaveCommand.CanExecute());
            vm.MethodName = "DNA copy";
            Assert.True(vm.SaveCommand.CanExecute());
            vm.SaveCommand.Execute();

            Assert.Equal(ButtonResult.OK, result.Result);
            Assert.True(result.Parameters.TryGetValue("MethodName", out string name));
            Assert.Equal("DNA copy", name);
        }
    }
}

/*
 * Tests the chemometric method editor's validation list, the rule that method names must be
 * unique, title cleaning, the two options that exclude each other, and the tag commands. Most
 * tests start from LoadedEditor, which passes every check, then break or undo one rule at a time
 * and read IsValid, the command states and the text of MethodValidTooltip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.ChemometricMethod;
using Xunit;

namespace Pegasus.Client.Tests
{
    public class ChemometricEditorViewModelTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so each test gets its own
        /// client, and Dispose releases it when that test ends.
        /// </summary>
        private readonly TestClient _client = new TestClient();

        public void Dispose() => _client.Dispose();

        /// <summary>
        /// An editor as a calibrated quant file leaves it: range, components and file set.
        /// </summary>
        private ChemometricEditorViewModel LoadedEditor(string title = "Protein mix")
        {
            var vm = _client.Get<ChemometricEditorViewModel>();
            // The range is written into _methodInfo directly, 220 to 340, so the only range checks
            // that apply are the ones the tests later break on purpose.
            vm._methodInfo.MeasurementStartWavelength = 220;
            vm._methodInfo.MeasurementEndWavelength = 340;
            vm.QuantFilePath = "/quant/protein.qnt";
            vm.QuantComponents = new ObservableCollection<ComponentInfo>
            {
                new ComponentInfo { ComponentName = "Protein", Units = "mg/mL", DecimalPoints = 2, SelectedForLcDisplay = true },
                new ComponentInfo { ComponentName = "DNA", Units = "ng/uL", DecimalPoints = 3 }
            };
            vm.QuantMethodTitle = title;
            vm.ValidateChemoMethod();
            return vm;
        }

        [Fact]
        public void NewEditorListsEveryFailedCheckAndDisablesSave()
        {
            var vm = _client.Get<ChemometricEditorViewModel>();
            // A fresh editor has no quant file, name, range or components, so every one of those
            // checks should fail at once.
            vm.ValidateChemoMethod(true);

            Assert.False(vm.IsValid);
            Assert.False(vm.SaveCommand.CanExecute());
            Assert.StartsWith(Strings.MethodIsInvalid, vm.MethodValidTooltip);
            foreach (var message in new[] { Strings.QuantMethodNotSelected, Strings.MethodNameEmpty, Strings.MeasurementRangeLowLimit,
                                            Strings.MeasurementRangeNotValid, Strings.ComponentListEmpty })
            {
                // Each failed check is expected as its own item, a line break then two spaces and
                // a dash, after the MethodIsInvalid header.
                Assert.Contains("\r\n  - " + message, vm.MethodValidTooltip);
            }
        }

        [Fact]
        public void LoadedMethodIsValidUntilACheckFails()
        {
            var vm = LoadedEditor();
            Assert.True(vm.IsValid);
            Assert.True(vm.SaveCommand.CanExecute());
            Assert.Equal(Strings.MethodIsValid, vm.MethodValidTooltip);

            var saveAsChanges = 0;
            // Counting CanExecuteChanged proves the command is told to re-query its state, which
            // checking CanExecute alone would not show.
            vm.SaveAsCommand.CanExecuteChanged += (s, e) => saveAsChanges++;
            // Three separate checks are broken: end 900 passes the high limit, no component stays
            // selected for LC display, and DNA gets 4 decimal points.
            vm._methodInfo.MeasurementEndWavelength = 900;
            vm.QuantComponents[0].SelectedForLcDisplay = false;
            vm.QuantComponents[1].DecimalPoints = 4;
            vm.ValidateChemoMethod(false);

            Assert.False(vm.IsValid);
            Assert.False(vm.SaveCommand.CanExecute());
            Assert.False(vm.SaveAsCommand.CanExecute());
            Assert.NotEqual(0, saveAsChanges);
            Assert.Contains(Strings.MeasurementRangeHighLimit, vm.MethodValidTooltip);
            Assert.Contains(Strings.DisplayOnLCNotSelected, vm.MethodValidTooltip);
            Assert.Contains(Strings.DecimalPointsWarning, vm.MethodValidTooltip);
            // With start 220 and end 900 the range is still in order, so only the high-limit
            // message may appear.
            Assert.DoesNotContain(Strings.MeasurementRangeNotValid, vm.MethodValidTooltip);
        }

        [Fact]
        public void MethodNameMustBeUniqueExceptForTheEditedMethodItself()
        {
            var vm = LoadedEditor();
            var ownId = vm._methodInfo.MethodGroupDataId.ToString("D");
            // The dictionary maps a method id in "D" form to a method name; a different id with
            // the same name counts as a clash.
            vm.ExistingMethodDic = new Dictionary<string, string> { { Guid.NewGuid().ToString("D"), "Protein mix" } };
            vm.ValidateChemoMethod(false);
            Assert.False(vm.IsValid);
            Assert.Contains("\"Protein mix\" " + Strings.MethodNameAlreadyExist, vm.MethodValidTooltip);

            // The editor's own id with its own name passes only while EditingExistingMethod is
            // true, and fails again once it is false.
            vm.EditingExistingMethod = true;
            vm.ExistingMethodDic = new Dictionary<string, string> { { ownId, "Protein mix" } };
            vm.ValidateChemoMethod(false);
            Assert.True(vm.IsValid);

            vm.EditingExistingMethod = false;
            vm.ValidateChemoMethod(false);
            Assert.False(vm.IsValid);
        }

        [Fact]
        public void TitleIsCutTo50ThenCleanedOfIllegalCharacters()
        {
            // The title is 46 a's + "<b>:" + "tail", 54 characters. Cutting it to 50 leaves 46 a's
            // + "<b>:", and removing <, > and : then leaves 46 a's + "b", 47 characters.
            var vm = LoadedEditor(new string('a', 46) + "<b>:" + "tail");

            Assert.Equal(new string('a', 46) + "b", vm.QuantMethodTitle);
            Assert.Equal(vm.QuantMethodTitle, vm._methodInfo.MethodName);
        }

        [Fact]
        public void AutoPathlengthAndAnalyticalWavelengthExcludeEachOther()
        {
            var vm = LoadedEditor();
            vm.IsAutoPathlengthChecked = true;
            // Turning on the analytical wavelength should turn off auto pathlength.
            vm.IsAnalyticalWavelengthChecked = true;
            Assert.False(vm.IsAutoPathlengthChecked);

            vm.IsAnalyticalWavelengthValid = false;
            Assert.False(vm.IsValid);
            Assert.Contains(Strings.AnalyticalWavelengthOutOfRange, vm.MethodValidTooltip);

            // Turning auto pathlength back on clears the analytical wavelength option, so its
            // out-of-range flag no longer makes the method invalid.
            vm.IsAutoPathlengthChecked = true;
            Assert.False(vm.IsAnalyticalWavelengthChecked);
            Assert.True(vm.IsValid);
        }

        [Fact]
        public void TagsAreAddedOnlyWhenNotEmptyAndDeleted()
        {
            var vm = LoadedEditor();
            Assert.False(vm.AddTagCommand.CanExecute());

            vm.NewTag = "serum";
            Assert.True(vm.AddTagCommand.CanExecute());
            vm.AddTagCommand.Execute();
            Assert.Equal(new[] { "serum" }, vm.Tags);
            // Adding a tag empties NewTag, which disables the add command again until new text is
            // typed.
            Assert.Equal("", vm.NewTag);
            Assert.False(vm.AddTagCommand.CanExecute());

            vm.DeleteTagCommand.Execute("serum");
            Assert.Empty(vm.Tags);
        }
    }
}

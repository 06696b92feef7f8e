/*
 * Dialogs that ask for a method name. Callers show them through the extension methods, which use
 * the same name constants that App registers the dialog views under. Both view models share one
 * base that takes the known names and the starting name from the dialog parameters and checks the
 * edited name. Each name change refreshes the derived class's command, so its button enables or
 * disables at once. Results come back through RequestClose as a DialogResult with a button result
 * and named parameters.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public static class MethodDialogExtensions
    {
        public const string MethodSaveAsDialog = "MethodSaveAsDialog";
        public const string MethodOverwriteConfirmationDialog = "MethodOverwriteConfirmationDialog";

        /// <summary>
        /// Asks for a new method name; takes "MethodList" and "OriginalMethodName" and returns
        /// "MethodName" with OK.
        /// </summary>
        public static void ShowMethodSaveAsDialog(this IDialogService dialogService, DialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog(MethodSaveAsDialog, parameters, callback);
        }

        /// <summary>
        /// Asks whether a clashing method is overwritten or renamed; returns "IsOverwrite" and, for
        /// a rename, "MethodName" with OK.
        /// </summary>
        public static void ShowMethodOverwriteConfirmationDialog(this IDialogService dialogService, DialogParameters parameters, Action<IDialogResult> callback)
        {
            dialogService.ShowDialog(MethodOverwriteConfirmationDialog, parameters, callback);
        }
    }

    /// <summary>
    /// A dialog that asks for a method name that is not empty, not taken and at most 50 characters.
    /// </summary>
    public abstract class MethodNameDialogViewModelBase : BindableBase, IDialogAware
    {
        private string _methodName;

        protected MethodNameDialogViewModelBase()
        {
            // Cancel closes with ButtonResult.Cancel and no parameters.
            CancelCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.Cancel)));
        }

        public event Action<IDialogResult> RequestClose;

        public abstract string Title { get; }

        public List<string> MethodList { get; private set; } = new List<string>();

        public string OriginalMethodName { get; private set; }

        public string MethodName
        {
            get => _methodName;
            set
            {
                SetProperty(ref _methodName, value);
                // IsMethodNameValid is computed, so its change is raised here by hand on every
                // set.
                RaisePropertyChanged(nameof(IsMethodNameValid));
                // This runs derived code that uses commands built in the derived constructor, so
                // MethodName must not be set before that, such as from this base constructor.
                OnMethodNameChanged();
            }
        }

        /// <summary>
        /// Length is checked on the untrimmed text and the clash on the trimmed text. With
        /// MethodList ["Alpha"], " Alpha " is invalid, as are a name of 51 or more characters and a
        /// name of only spaces. List.Contains is case-sensitive, so "alpha" passes.
        /// </summary>
        public bool IsMethodNameValid =>
            !string.IsNullOrWhiteSpace(MethodName) && MethodName.Length <= 50 && !MethodList.Contains(MethodName.Trim());

        public DelegateCommand CancelCommand { get; }

        public void OnDialogOpened(DialogParameters parameters)
        {
            // MethodList is replaced only when the parameter is present and not null; otherwise
            // the earlier list, empty at first, stays.
            if (parameters.TryGetValue("MethodList", out List<string> methodList) && methodList != null)
            {
                MethodList = methodList;
            }

            parameters.TryGetValue("OriginalMethodName", out string originalMethodName);
            OriginalMethodName = originalMethodName;
            // A missing OriginalMethodName leaves the name null and so invalid. An original name
            // that is itself in MethodList also opens invalid until it is edited.
            MethodName = originalMethodName;
        }

        protected abstract void OnMethodNameChanged();

        protected void Close(IDialogResult result)
        {
            RequestClose?.Invoke(result);
        }

        protected DialogParameters NameParameters()
        {
            // Only called from commands gated by IsMethodNameValid, so MethodName is not null
            // here; the name returned is trimmed.
            return new DialogParameters { { "MethodName", MethodName.Trim() } };
        }
    }

    public class MethodSaveAsDialogViewModel : MethodNameDialogViewModelBase
    {
        public MethodSaveAsDialogViewModel()
        {
            SaveCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.OK, NameParameters())), () => IsMethodNameValid);
        }

        public override string Title => "Save method as";

        public DelegateCommand SaveCommand { get; }

        protected override void OnMethodNameChanged()
        {
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public class MethodOverwriteConfirmationDialogViewModel : MethodNameDialogViewModelBase
    {
        public MethodOverwriteConfirmationDialogViewModel()
        {
            // Overwrite has no can-execute check, so it is always enabled. Its result carries
            // IsOverwrite true but no MethodName.
            OverwriteCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.OK, new DialogParameters { { "IsOverwrite", true } })));
            RenameCommand = new DelegateCommand(Rename, () => IsMethodNameValid);
        }

        public override string Title => "Method already exists";

        public DelegateCommand OverwriteCommand { get; }

        public DelegateCommand RenameCommand { get; }

        protected override void OnMethodNameChanged()
        {
            RenameCommand.RaiseCanExecuteChanged();
        }

        private void Rename()
        {
            var parameters = NameParameters();
            // A rename returns the trimmed new name with IsOverwrite false, so the caller can tell
            // the two OK results apart.
            parameters.Add("IsOverwrite", false);
            Close(new DialogResult(ButtonResult.OK, parameters));
        }
    }
}

// Stand-in for Prism (not served here): the members this client calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Common;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None, OK, Cancel, Yes, No, Abort, Retry, Ignore
    }

    public class DialogParameters : ParametersBase
    {
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        DialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result)
            : this(result, null)
        {
        }

        public DialogResult(ButtonResult result, DialogParameters parameters)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }
        public DialogParameters Parameters { get; }
    }

    /// <summary>View model of a dialog view: gives the title, gets the parameters, asks to close.</summary>
    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        void OnDialogOpened(DialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback);
        void RegisterDialog(string name, Func<object> createView);
    }

    /// <summary>
    /// Shows registered dialog views (FrameworkElements whose DataContext is an IDialogAware) in a
    /// modal window; no WPF type is loaded before a dialog is shown.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();

        public void RegisterDialog(string name, Func<object> createView)
        {
            _factories[name] = createView ?? throw new ArgumentNullException(nameof(createView));
        }

        /// <summary>
        /// Shows the dialog modally; the callback gets the result the view model closed with, or
        /// ButtonResult.None when the window was closed another way.
        /// </summary>
        public void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback)
        {
            if (name == null || !_factories.TryGetValue(name, out var factory))
            {
                throw new InvalidOperationException("No dialog is registered under the name '" + name + "'.");
            }
            var view = (FrameworkElement)factory();
            var aware = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException("The view model of dialog '" + name + "' is not an IDialogAware.");

            var window = new Window
            {
                Content = view,
                Title = aware.Title,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize
            };
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
            }

            IDialogResult result = null;
            var closed = false;
            Action<IDialogResult> onClose = r =>
            {
                result = r;
                closed = true;
                window.Close();
            };
            aware.RequestClose += onClose;
            try
            {
                aware.OnDialogOpened(parameters ?? new DialogParameters());
                if (!closed)
                {
                    window.ShowDialog();
                }
            }
            finally
            {
                aware.RequestClose -= onClose;
            }
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        }
    }
}

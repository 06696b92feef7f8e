// Stand-in for Prism (not served here): the members this client calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Common
{
    /// <summary>Named values handed to a view or dialog; usable with a collection initializer.</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>Adds a value; a key already present throws ArgumentException.</summary>
        public void Add(string key, object value) => _values.Add(key, value);
        public bool ContainsKey(string key) => _values.ContainsKey(key);

        /// <summary>The value under the key, or null when the key is missing.</summary>
        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        /// <summary>True when the key is present and its value is a T (or null, for a T that accepts null).</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            var found = _values.TryGetValue(key, out var stored) && (stored is T || (stored == null && default(T) == null));
            value = found && stored is T typed ? typed : default;
            return found;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
    }

    /// <summary>The target view name and parameters of one navigation.</summary>
    public class NavigationContext
    {
        public NavigationContext(string viewName, NavigationParameters parameters)
        {
            ViewName = viewName;
            Parameters = parameters ?? new NavigationParameters();
        }

        public string ViewName { get; }
        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(bool result, Exception error = null)
        {
            Result = result;
            Error = error;
        }

        public bool Result { get; }
        public Exception Error { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegion
    {
        string Name { get; }
        object ActiveView { get; }
        event EventHandler ActiveViewChanged;
        void Add(object view);
        void Activate(object view);
    }

    /// <summary>A named place holding views, one of them active.</summary>
    public class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public object ActiveView { get; private set; }
        public event EventHandler ActiveViewChanged;

        /// <summary>Adds the view once; a view already added is ignored.</summary>
        public void Add(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (!_views.Contains(view))
            {
                _views.Add(view);
            }
        }

        /// <summary>Makes the view active, adding it first when needed.</summary>
        public void Activate(object view)
        {
            Add(view);
            ActiveView = view;
            ActiveViewChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Regions by name; a region is created the first time its name is asked for.</summary>
    public class RegionCollection
    {
        private readonly ConcurrentDictionary<string, IRegion> _regions = new ConcurrentDictionary<string, IRegion>();

        public IRegion this[string name] => _regions.GetOrAdd(name, n => new Region(n));
    }

    public interface IRegionManager
    {
        RegionCollection Regions { get; }
        void RegisterViewWithName(string name, Func<object> createView);
        void RequestNavigate(string regionName, string target);
        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters, Action<NavigationResult> navigationCallback);
    }

    /// <summary>Builds registered views by name and navigates regions to them.</summary>
    public class RegionManager : IRegionManager
    {
        private readonly ConcurrentDictionary<string, Func<object>> _factories = new ConcurrentDictionary<string, Func<object>>();

        public RegionCollection Regions { get; } = new RegionCollection();

        public void RegisterViewWithName(string name, Func<object> createView)
        {
            _factories[name] = createView ?? throw new ArgumentNullException(nameof(createView));
        }

        public void RequestNavigate(string regionName, string target) => RequestNavigate(regionName, target, null, null);
        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback) => RequestNavigate(regionName, target, null, navigationCallback);
        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters) => RequestNavigate(regionName, target, navigationParameters, null);

        /// <summary>
        /// Asks the leaving view model to confirm, calls OnNavigatedFrom on it, builds the target view,
        /// calls OnNavigatedTo on its view model, then activates it (which adds it). An unknown target only
        /// reports Result=false with an Error.
        /// </summary>
        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters, Action<NavigationResult> navigationCallback)
        {
            if (target == null || !_factories.TryGetValue(target, out var factory))
            {
                navigationCallback?.Invoke(new NavigationResult(false, new InvalidOperationException("No view is registered under the name '" + target + "'.")));
                return;
            }

            var region = Regions[regionName];
            var context = new NavigationContext(target, navigationParameters);
            var leaving = region.ActiveView == null ? null : ViewModelOf(region.ActiveView);

            void Proceed(bool confirmed)
            {
                if (!confirmed)
                {
                    navigationCallback?.Invoke(new NavigationResult(false));
                    return;
                }
                (leaving as INavigationAware)?.OnNavigatedFrom(context);
                var view = factory();
                (ViewModelOf(view) as INavigationAware)?.OnNavigatedTo(context);
                region.Activate(view);
                navigationCallback?.Invoke(new NavigationResult(true));
            }

            if (leaving is IConfirmNavigationRequest confirm)
            {
                confirm.ConfirmNavigationRequest(context, Proceed);
            }
            else
            {
                Proceed(true);
            }
        }

        /// <summary>The view's DataContext when it has one, else the view itself; found by reflection so a plain object loads no WPF type.</summary>
        private static object ViewModelOf(object view) => view.GetType().GetProperty("DataContext")?.GetValue(view) ?? view;
    }
}

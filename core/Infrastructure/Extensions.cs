using System;
using System.Collections.Generic;
using System.Threading;

namespace Pegasus.Client.Core.Infrastructure
{
    public static class Extensions
    {
        /// <summary>
        /// The UI thread's context, recorded by the start.
        /// </summary>
        public static SynchronizationContext UIContext { get; set; }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; directly when no UI context is
        /// recorded or this is the UI thread.
        /// </summary>
        public static void RunOnUI(Action action)
        {
            var context = UIContext;
            if (context == null || context == SynchronizationContext.Current)
            {
                action();
                return;
            }

            context.Send(_ => action(), null);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}

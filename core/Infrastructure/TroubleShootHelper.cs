using CommonServiceLocator;
using Pegasus.Client.Core.Messaging;

namespace Pegasus.Client.Core.Infrastructure
{
    public static class TroubleShootHelper
    {
        /// <summary>
        /// Whether the data server is running.
        /// </summary>
        public static bool CheckDataServiceRunning()
        {
            return ServiceLocator.Current.GetInstance<IDataEngineClient>().IsServiceRunning();
        }
    }
}

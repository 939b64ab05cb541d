/*
 * Holds the single static service context that adapter calls send with each request; Initialize
 * creates it.
 */
using Jalmemex.AdvancedPackageManager.Client.Service;


namespace Jalmemex.AdvancedPackageManager
{
    public class AdvancedPackageManagerContext
    {
        public static ServiceContext serviceContext;
        
        public static void Initialize()
        {
          serviceContext = ServiceFactory.CreateServiceContext();
        }
    }
}

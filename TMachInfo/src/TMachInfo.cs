/*
 * Process entry point that hands a single TMachInfoService instance to ServiceBase.Run, which
 * blocks until the service stops.
 */
namespace TMachInfo
{
    using System.Configuration.Install;
    using System.ServiceProcess;

    static class TMachInfo
    {   
        static void Main()
        {
            ServiceBase[] servicesToRun;
            
            servicesToRun = new ServiceBase[] 
            { 
                new TMachInfoService()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}

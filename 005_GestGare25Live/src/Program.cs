using System.ServiceProcess;

namespace GestGare25Live
{
    static class Program
    {
        // Punto di ingresso del servizio GestGare25Live
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new Service1() });
        }
    }
}

// Stands in for the Windows service manager (System.ServiceProcess) under Mono on Linux:
// the only service is Bonjour, running when this machine has a network that can carry mDNS.
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        public string ServiceName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            bool multicast = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.SupportsMulticast);
            ServiceController bonjour = new ServiceController();
            bonjour.ServiceName = "Bonjour Service";
            bonjour.Status = multicast ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            return new ServiceController[] { bonjour };
        }

        // Nothing here can start a service.
        public void Start()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (this.Status != desiredStatus)
            {
                Thread.Sleep(timeout);
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        public void Close()
        {
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}

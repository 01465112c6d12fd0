// Stand-in for the System.ServiceProcess assembly (Windows service control), which Mono does not implement
// (GetServices and Status throw NotImplementedException). It is not part of the product: put first on MONO_PATH, it
// plays a service control manager that knows the Windows services the installer needs as prerequisites, MSDTC and
// MSMQ, both running. Start and Stop change the state of this process's copy only. Only the members the code calls
// are here.
using System.Collections;
using System.ComponentModel;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : Component
    {
        private static readonly Hashtable services = CreateServices();

        private string serviceName;

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public static ServiceController[] GetServices()
        {
            ArrayList list = new ArrayList();
            foreach (string name in services.Keys)
            {
                list.Add(new ServiceController(name));
            }
            return (ServiceController[])list.ToArray(typeof(ServiceController));
        }

        public string ServiceName
        {
            get { return serviceName; }
        }

        /// <summary>
        /// As on Windows, an unknown service throws InvalidOperationException.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (serviceName == null || !services.ContainsKey(serviceName))
                {
                    throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
                }
                return (ServiceControllerStatus)services[serviceName];
            }
        }

        public bool CanStop
        {
            get { return Status == ServiceControllerStatus.Running; }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                services[serviceName] = ServiceControllerStatus.Running;
            }
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Running)
            {
                services[serviceName] = ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Changes here are immediate: a service not in the wanted state will not reach it.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
            {
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        public void Close()
        {
        }

        private static Hashtable CreateServices()
        {
            Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            table["MSDTC"] = ServiceControllerStatus.Running;
            table["MSMQ"] = ServiceControllerStatus.Running;
            return Hashtable.Synchronized(table);
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }
}

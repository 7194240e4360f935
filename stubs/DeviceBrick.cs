// Stand-in for the drive itself, as the drive framework's device brick shows it: it offers the
// services that the device description names and records what is written to it.
using System;
using System.Collections.Generic;

using ArchitectureLayer.Services;
using KernelInterfaces.Techno;
using ParametersManager.Valorizations.Parameters;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick
    {
        IKernel Kernel { get; }

        bool SynchronousServiceExists(string serviceId);

        bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] parameters);
    }

    public class DeviceBrick : IDeviceBrick, IServiceOwner
    {
        private readonly List<string> synchronousServices;
        private readonly List<string> asynchronousServices;

        /// <summary>
        /// Each list of service ids is separated by spaces; null or empty offers none.
        /// </summary>
        public DeviceBrick(IKernel kernel, string synchronousServiceIds, string asynchronousServiceIds)
        {
            Kernel = kernel;
            synchronousServices = new List<string>((synchronousServiceIds ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            asynchronousServices = new List<string>((asynchronousServiceIds ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            WrittenValues = new Dictionary<string, string>();
        }

        public IKernel Kernel { get; private set; }

        /// <summary>
        /// The last value written to the drive for each parameter id.
        /// </summary>
        public Dictionary<string, string> WrittenValues { get; private set; }

        public bool SynchronousServiceExists(string serviceId)
        {
            return synchronousServices.Contains(serviceId);
        }

        public bool AsynchronousServiceExists(string serviceId)
        {
            return asynchronousServices.Contains(serviceId);
        }

        /// <summary>
        /// The service runs at once; the launcher is called back with this brick as owner when it
        /// is done. False, and no call back, for a service this brick does not offer.
        /// </summary>
        public bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] parameters)
        {
            if (!AsynchronousServiceExists(serviceId))
            {
                return false;
            }

            launcher.NotifyAsynchronousServiceExecutionFinished(serviceId, this, new object[] { true });

            return true;
        }

        public bool WriteSynchronizedParameter(IParameter parameter)
        {
            WrittenValues[parameter.Id] = parameter.GetAttribute("Value").AsString();

            return true;
        }
    }
}

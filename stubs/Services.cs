// Stand-in for the drive framework's services layer: the services manager that the panel asks
// for parameter services and for writes to the drive.
using System;
using System.Globalization;

using DD.SysDev.Architecture;
using KernelInterfaces.Techno;
using ParametersManager.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ArchitectureLayer.Services
{
    public interface IServiceOwner
    {
    }

    public interface IAsynchronousServiceLauncher
    {
        void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result);
    }

    public interface IServicesManager
    {
        object[] ExecuteInternalService(string serviceId, params object[] parameters);

        bool AsynchronousServiceRegistered(string serviceId);
    }

    /// <summary>
    /// "ParametersManagerServices" takes a PMServicesType, the attribute and an optional text, and
    /// returns the service's result as one item (null when there is none).
    /// "WriteSynchronizedParameter" takes a device brick and object[] { parameter }.
    /// Any other service is unknown and returns null.
    /// </summary>
    public class ServicesManager : IServicesManager
    {
        private readonly Kernel kernel;

        public ServicesManager(Kernel kernel)
        {
            this.kernel = kernel;
        }

        public object[] ExecuteInternalService(string serviceId, params object[] parameters)
        {
            switch (serviceId)
            {
                case "ParametersManagerServices":
                    string text = parameters.Length > 2 ? Convert.ToString(parameters[2], CultureInfo.InvariantCulture) : null;
                    return new object[] { ParameterServices.Execute((PMServicesType)parameters[0], parameters[1] as IAttribute, text) };
                case "WriteSynchronizedParameter":
                    DeviceBrick deviceBrick = (DeviceBrick)parameters[0];
                    return new object[] { deviceBrick.WriteSynchronizedParameter((IParameter)((object[])parameters[1])[0]) };
                default:
                    return null;
            }
        }

        public bool AsynchronousServiceRegistered(string serviceId)
        {
            foreach (DeviceBrick deviceBrick in kernel.DeviceBricks)
            {
                if (deviceBrick.AsynchronousServiceExists(serviceId))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

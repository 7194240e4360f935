// Stand-in for the drive framework's kernel (the program that loads the panel), built from a
// device description file. Not the framework itself: only the members the panel calls.
using System.Collections.Generic;
using System.Xml.Linq;

using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace KernelInterfaces.Techno
{
    public interface IKernel
    {
        string DomainId { get; }

        IElementsProvider ElementsProvider { get; }

        IServicesManager ServicesManager { get; }
    }

    public interface IElementsProvider
    {
        /// <summary>
        /// Null when no element has that id, or when it is not a T.
        /// </summary>
        T GetElement<T>(string id) where T : class;
    }

    /// <summary>
    /// Every Brick (a device) and Manager (a parameters manager) of the description is registered
    /// under the domain id followed by the id written in the file.
    /// </summary>
    public class Kernel : IKernel, IElementsProvider
    {
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        public Kernel(string descriptionFile)
        {
            XElement description = XElement.Load(descriptionFile);
            DomainId = (string)description.Attribute("domain");
            DeviceBricks = new List<DeviceBrick>();
            ServicesManager = new ServicesManager(this);

            foreach (XElement brick in description.Elements("Brick"))
            {
                DeviceBrick deviceBrick = new DeviceBrick(this, (string)brick.Attribute("synchronous"),
                                                          (string)brick.Attribute("asynchronous"));
                DeviceBricks.Add(deviceBrick);
                elements.Add(DomainId + (string)brick.Attribute("id"), deviceBrick);
            }

            foreach (XElement manager in description.Elements("Manager"))
            {
                string managerId = DomainId + (string)manager.Attribute("id");
                elements.Add(managerId, new ParametersManagerBrick(managerId, manager));
            }
        }

        public string DomainId { get; private set; }

        public IElementsProvider ElementsProvider
        {
            get { return this; }
        }

        public IServicesManager ServicesManager { get; private set; }

        public IList<DeviceBrick> DeviceBricks { get; private set; }

        public T GetElement<T>(string id) where T : class
        {
            object element;
            elements.TryGetValue(id, out element);

            return element as T;
        }
    }
}

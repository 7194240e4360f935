/*
 * Builds a business presenter and model the way the host starts them. It loads the sample
 * description, lets a test edit it, and hands it to a Kernel through a temporary file. It then
 * registers three controls and, unless told not to, initializes. Every HMI event is captured in
 * Events, and helpers reach drive, environment and autotune attributes by manager id and path, so
 * tests can change them and read the resulting events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Xunit;

using ATV61Sketchview;
using ATV61Sketchview.Model;
using ATV71SketchviewCommon;
using KernelInterfaces.Techno;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using UIMessagesLibrary.UISpecificMessages;

namespace Tests
{
    /// <summary>
    /// The panel as the host starts it on the stand-in: the sample description, changed first
    /// where a test needs another, and three controls. Events sent to the HMI are recorded.
    /// </summary>
    internal sealed class Panel
    {
        public readonly Kernel Kernel;
        public readonly BusinessPresenter Presenter;
        public readonly List<EventInfo> Events = new List<EventInfo>();
        public readonly Dictionary<string, SketchviewControlInfo> Controls = new Dictionary<string, SketchviewControlInfo>();

        public Panel(Action<XElement> changeDescription = null, bool initialize = true)
        {
            XElement description = XElement.Load(Path.Combine(AppContext.BaseDirectory, "SampleDevice.xml"));
            changeDescription?.Invoke(description);
            // The Kernel takes a file path, so the edited XML goes to a temporary file that is
            // deleted right after the Kernel is constructed.
            string file = Path.GetTempFileName();
            description.Save(file);
            Kernel = new Kernel(file);
            File.Delete(file);

            Presenter = new BusinessPresenter(Kernel, "TestPanel");
            // The handler is subscribed before Initialize, so initialization events are captured
            // too.
            Presenter.HMIEventOccured += (sender, eventInfo) => Events.Add(eventInfo);
            AddControl("AccelerationBox", "ACC", ValueControlType.NumericTextBox);
            AddControl("Preset2Combo", "PR2", ValueControlType.ComboBox);
            AddControl("RampAdaptationCheck", "BRA", ValueControlType.CheckBox);
            if (initialize)
            {
                // Initialize must succeed on the sample description. Its events are then cleared,
                // so each test sees only the events it causes.
                Assert.True(Model.Initialize(Controls));
                Events.Clear();
            }
        }

        public BusinessModel Model => Presenter.BusinessModel;

        public SketchviewControlInfo AddControl(string id, string parameterCode, ValueControlType type)
        {
            // Registering the same id again replaces the earlier entry. The info is returned so a
            // caller can set more fields.
            return Controls[id] = new SketchviewControlInfo { Id = id, ParameterCode = parameterCode, ValueControlType = type };
        }

        /// <summary>
        /// The path joins MDL, CFG, PRM and ATB segments, with the configuration defaulting to RAM
        /// and the attribute to Value.
        /// </summary>
        public IAttribute Drive(string parameterId, string attributeId = "Value", string configuration = "RAM")
        {
            return Attribute("#DEV#Drive#DeviceModule.CD.ParameterModel",
                             "MDL#DeviceParameters|CFG#" + configuration + "|PRM#" + parameterId + "|ATB#" + attributeId);
        }

        public IAttribute State(string path)
        {
            // The path argument supplies the CFG and PRM segments between the Environment model
            // and the value attribute.
            return Attribute("#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel", "MDL#Environment|" + path + "|ATB#value");
        }

        public IAttribute AutotuneEnabled()
        {
            return Attribute("#FunctionModule#FunctionModule.CD.ParameterModel",
                             "MDL#DEV#DriveFunctions|CFG#DEV#DriveFunctions|CFG#DeviceFunctionsId|CFG#Autotune|PRM#Status|ATB#enabled");
        }

        private IAttribute Attribute(string managerId, string path)
        {
            // Finds the parameter manager brick by domain id plus manager id, then resolves the
            // path through its port.
            return Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(Kernel.DomainId + managerId).parameterManagerPort.GetAttribute(path);
        }

        /// <summary>
        /// As the drive does when the panel goes online or offline.
        /// </summary>
        public void Synchronize(bool online)
        {
            // The Synchronized state takes the strings YES and NO, not a boolean.
            State("CFG#States|CFG#ApplicativeStates|PRM#Synchronized").ChangeFrom(this, online ? "YES" : "NO");
        }

        public object[] Sent(string infoId)
        {
            // Values come back in the order they were raised.
            return Events.Where(eventInfo => eventInfo.InfoId == infoId).Select(eventInfo => eventInfo.Value).ToArray();
        }

        public object Last(string infoId)
        {
            // Last throws on an empty sequence, so asking for an event that was never sent fails
            // the test.
            return Sent(infoId).Last();
        }

        public static XElement Parameter(XElement description, string parameterId, string configuration = "RAM")
        {
            // Takes the first CFG with that id anywhere in the tree, then the first direct PRM
            // child with the parameter id. It throws if either is absent.
            return description.Descendants("CFG").First(element => (string)element.Attribute("id") == configuration)
                              .Elements("PRM").First(element => (string)element.Attribute("id") == parameterId);
        }
    }
}

// Does the host's part: loads a device description into the host stand-in, starts the panel on
// it, prints every event that the panel sends to its HMI, and takes the panel online.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using ATV61Sketchview;
using ATV71SketchviewCommon;
using KernelInterfaces.Techno;
using ParametersManager.Architecture;
using UIMessagesLibrary.UISpecificMessages;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 1 when the business model refuses the control map, and 0 once the Synchronized
        /// attribute has been set. A missing or malformed description file makes the Kernel
        /// constructor throw from XElement.Load rather than return a code.
        /// </summary>
        private static int Main(string[] args)
        {
            // The first command-line argument, when there is one, takes the place of the
            // description that sits next to the executable.
            string descriptionFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SampleDevice.xml");
            Kernel kernel = new Kernel(descriptionFile);
            BusinessPresenter presenter = new BusinessPresenter(kernel, "SketchPanel");
            // The handler is subscribed before Initialize, so any event the model sends while it
            // initializes is printed too.
            presenter.HMIEventOccured += PrintEvent;

            // Keyed by control id, which is also each control's Id. AddControl throws on a
            // duplicate id, because Dictionary.Add does.
            Dictionary<string, SketchviewControlInfo> controls = new Dictionary<string, SketchviewControlInfo>();
            AddControl(controls, "AccelerationBox", "ACC", ValueControlType.NumericTextBox);
            AddControl(controls, "Preset2Combo", "PR2", ValueControlType.ComboBox);
            AddControl(controls, "RampAdaptationCheck", "BRA", ValueControlType.CheckBox);
            if (!presenter.BusinessModel.Initialize(controls))
            {
                return 1;
            }

            // As the drive does when the panel goes online.
            ParametersManagerBrick environment = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel");
            // ChangeFrom raises ValueChanged only when the stored text differs from "YES", so a
            // description that already holds YES sends no online notification.
            environment.parameterManagerPort
                       .GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value")
                       .ChangeFrom(kernel, "YES");

            return 0;
        }

        private static void AddControl(Dictionary<string, SketchviewControlInfo> controls, string id, string parameterCode, ValueControlType type)
        {
            SketchviewControlInfo control = new SketchviewControlInfo();
            control.Id = id;
            control.ParameterCode = parameterCode;
            control.ValueControlType = type;
            controls.Add(id, control);
        }

        /// <summary>
        /// A value that is a SketchviewControlInfo is printed field by field. Any other value goes
        /// through invariant Convert.ToString, where null gives an empty string.
        /// </summary>
        private static void PrintEvent(object sender, EventInfo eventInfo)
        {
            SketchviewControlInfo control = eventInfo.Value as SketchviewControlInfo;
            // A null EnumItems prints as empty brackets, so a missing list and an empty one look
            // the same in the output.
            string value = null == control
                               ? Convert.ToString(eventInfo.Value, CultureInfo.InvariantCulture)
                               : string.Format(CultureInfo.InvariantCulture, "{0} Value={1} Enabled={2} LongLabel={3} EnumItems=[{4}]",
                                               control.Id, control.Value, control.ValueControlEnabled, control.LongLabel,
                                               null == control.EnumItems ? string.Empty : string.Join(", ", control.EnumItems));
            Console.WriteLine("{0}: {1}", eventInfo.InfoId, value);
        }
    }
}

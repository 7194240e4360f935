/*
 * Connects a drive's parameter model to the HMI of a sketch panel. Initialize finds the drive's
 * device, parameter-manager and function bricks through the kernel, caches attributes of the RAM
 * configuration, subscribes to their ValueChanged events and registers data links with the
 * BusinessPresenter for every control that has a parameter code. Link changes come back through
 * OnNotificationLinkedDataHasChanged, which uses the link id to decide whether to refresh a
 * control's value, enumeration, read-only state or decimal count, and each refresh goes out
 * through SendInfoToHMI. Values are read and written by passing attributes to the
 * parameter-manager internal services, with the editing flag raised around each write. Register
 * bits decide whether the PR2 and PR4 menus are reported active, and only while the synchronized
 * state reads "YES"; UnregisterValueChangedHandlers and the Unlink methods undo what Initialize
 * set up.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Collections;

using DD.SysDev.Architecture;

using ArchitectureLayer.Services;

using KernelInterfaces.Techno;

using UIMessagesLibrary.UISpecificMessages;

using GUIDeviceLibrary.SafetyPopup;

using ParametersManager.Architecture;
using ParametersManager.Services;
using ParametersManager.FactoryElements.Parameter.Consultation;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes.Ranges;

using ATV71SketchviewCommon;

namespace ATV61Sketchview.Model
{
    /// <summary>
    /// Serves as the owner passed to the asynchronous autotune launcher. Its completion callback
    /// does nothing, so ExecuteAutotune can only report whether the launch call itself succeeded.
    /// </summary>
    public class BusinessModel : IAsynchronousServiceLauncher
    {
        #region Inner types
        /// <summary>
        /// Service identifiers given to the kernel's ServicesManager and to the device brick when a
        /// service is executed or its registration is checked.
        /// </summary>
        protected static class ServiceIds
        {
            public const string WriteSyncParameter = "WriteSynchronizedParameter";
            public const string ParametersManager   = "ParametersManagerServices";
            public const string AutotuneLauncher    = "AutotuneLauncher";
        }

        /// <summary>
        /// Attribute ids passed verbatim to GetAttribute on parameters. They are used exactly as
        /// written here, lower-case "editing" and "readonly" included, so a changed spelling
        /// changes which attribute is looked up.
        /// </summary>
        protected static class AttributeNames
        {
            public const string Value = "Value";
            public const string Editing = "editing";
            public const string LongLabel = "LongLabel";
            public const string MaxValue = "MaxValue";
            public const string MinValue = "MinValue";
            public const string ReadOnly = "readonly";
            public const string FactoryValue = "FactoryValue";
            public const string ShortLabel = "ShortLabel";
            public const string RangeChanged = "RangeChanged";
            public const string DecimalNumber = "DecimalNb";
            public const string ModbusAddress = "mbAddress";
        }

        /// <summary>
        /// Suffixes added to a control id to form its extra link ids. LinkWithDeviceParameters
        /// appends them, and OnNotificationLinkedDataHasChanged and the Update methods look for the
        /// same constants to route a change and to cut the suffix off again to recover the control
        /// id.
        /// </summary>
        protected static class AttributeSuffix
        {
            public const string RangeChanged = "_Range";
            public const string ReadOnly = "_ReadOnly";
            public const string DecimalNumber = "_DecimalNumber";
        }
        #endregion

        /// <summary>
        /// Prefix of the link ids registered for parameters that can be assigned to a logic input.
        /// The rest of such an id is the parameter id, which UpdateParametersAssignableToLI
        /// recovers with Substring.
        /// </summary>
        private const string ParametersAssignableToLIPrefix = "ParametersAssignableToLI_";
        /// <summary>
        /// Text the synchronized state must show for the sketch to count as online. Every online
        /// test compares the attribute's AsString() against it with a plain string.Equals.
        /// </summary>
        protected const string SynchronizedYes = "YES";

        private const string ExtendedIOBoardReferenceName = "VW3A3202";
        private const string EncoderBoardNoneReferenceName = "";

        /// <summary>
        /// Gives access to the kernel (domain id, elements provider, services manager), the panel
        /// id, link registration and HMI notification, which nearly every member uses.
        /// </summary>
        protected readonly BusinessPresenter businessPresenter;

        /// <summary>
        /// Path template with a single {0} slot for a parameter id, pointing at that parameter's
        /// Value attribute in the RAM configuration. For example, domain id "D1" and parameter
        /// "ACC" give
        /// "D1#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#ACC|ATB#Value".
        /// </summary>
        private string valueAttributePathFormat;

        /// <summary>
        /// Name of the configuration fetched from deviceModel while online.
        /// UpdateActiveConfigurationName keeps it matched to the CNFS value, first in Initialize
        /// and then on every change.
        /// </summary>
        private string activeConfigurationName;
        private string noEnumerationLabel;

        /// <summary>
        /// RAM configuration of the DeviceParameters model. Most reads, links and enumeration
        /// lookups go through it whether or not the sketch is online; only the active-configuration
        /// helpers may pick another configuration.
        /// </summary>
        protected IConfiguration ramConfiguration;
        protected IModel deviceModel;
        private ParametersManagerBrick parametersManagerBrick;

        /// <summary>
        /// Panel controls keyed by control id. The same key is the link id registered for the
        /// control's Value attribute, which is how a link notification finds its control again.
        /// </summary>
        protected Dictionary<string, SketchviewControlInfo> sketchviewControlsInfo;
        private SafetyMessages safetyMessages;

        private IAttribute activeConfigAttribute;
        /// <summary>
        /// Synchronized applicative state from the internal model. It stays null when that model or
        /// attribute is missing or the attribute is not a UInt32EnumAttribute, and every online
        /// test then gives false.
        /// </summary>
        protected UInt32EnumAttribute synchronizedAttribute;
        protected IAttribute motorRunningAttribute;
        private IAttribute autotuneEnabledAttribute;
        protected IAttribute forcedLocalAttribute;

        private IAttribute optionBoard1Reference;
        private IAttribute optionBoard2Reference;
        private IAttribute encoderBoardReference;
        private IAttribute il1rAttribute;
        private IAttribute cmdAttribute;
        private IAttribute cmd1Attribute;
        private IAttribute cmd2Attribute;
        private IAttribute cmd3Attribute;
        private IAttribute cmd4Attribute;
        private IAttribute pr2Attribute;
        private IAttribute pr4Attribute;

        /// <summary>
        /// Ids of RAM parameters whose possible values contain "LI1", filled by
        /// RetreiveParametersAssignableToLIs. It must exist before LinkWithLIAssignableParameters
        /// and the assignment queries iterate it.
        /// </summary>
        private IList<string> parameterIdsAssignableToLIs;
        /// <summary>
        /// The logic-input ids LI1 to LI6 accepted by the assignment queries; asking about any
        /// other id gives an empty result.
        /// </summary>
        private IList<string> liParameters;

        private IDeviceBrick deviceBrick;

        private IAttribute pr2ActivationAttribute;
        private IAttribute pr4ActivationAttribute;

        /// <summary>
        /// Maps a Modbus address to an "ID : short label" text for the parameters of the
        /// early-setting template group. It stays null when that group is missing or its parameters
        /// are not returned as a List&lt;IParameter&gt;.
        /// </summary>
        public Dictionary<int, string> SettingParameterShortLabels { get; private set; }

        #region Construction

        /// <summary>
        /// Only stores the presenter and clears noEnumerationLabel. Bricks, configurations and
        /// attributes are resolved in Initialize, so most other members depend on fields that only
        /// Initialize sets.
        /// </summary>
        public BusinessModel(BusinessPresenter businessPresenter)
        {
            this.businessPresenter = businessPresenter;
            noEnumerationLabel = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only when synchronizedAttribute exists and reads "YES". Several methods below
        /// repeat the same test inline instead of reading this property.
        /// </summary>
        protected bool Online
        {
            get
            {
                return null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes);
            }
        }

        #endregion Properties

        #region Public operations

        /// <summary>
        /// Returns false at once, with nothing else done, when controlsInfo is null; otherwise
        /// resolves bricks, subscribes, links and returns true. The order matters:
        /// sketchviewControlsInfo must be stored before LinkWithDeviceParameters and SetLongLabels
        /// walk it, and valueAttributePathFormat and the two LI lists must exist before
        /// LinkWithLIAssignableParameters formats its paths. No exception from the brick or
        /// attribute lookups is caught here.
        /// </summary>
        public bool Initialize(Dictionary<string, SketchviewControlInfo> controlsInfo)
        {
            if (null == controlsInfo)
            {
                return false;
            }

            sketchviewControlsInfo = controlsInfo;

            const string prependParamModelPath =
                @"DeviceModule.CD.ParameterModel";

            string deviceId = businessPresenter.Kernel.DomainId;
            // Drive bricks are addressed as the domain id, then "#DEV#Drive#", then the brick id;
            // the device brick just below uses the same form.
            string prependDriveParamModelPath = deviceId + "#DEV#Drive#" + prependParamModelPath;
            valueAttributePathFormat = prependDriveParamModelPath + "|MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

            const string deviceBrickId = "DeviceModule.DD.Device";
            string driveDeviceBrickId = deviceId + "#DEV#Drive#" + deviceBrickId;
            deviceBrick = businessPresenter.Kernel.ElementsProvider.GetElement<DeviceBrick>(driveDeviceBrickId);

            parametersManagerBrick = businessPresenter.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(prependDriveParamModelPath);
            // The DeviceParameters model and its RAM configuration are cached here, so later
            // lookups use ramConfiguration directly instead of resolving the brick again.
            deviceModel = parametersManagerBrick.GetModel("DeviceParameters");

            ramConfiguration = deviceModel.GetConfiguration("RAM");


            // CNFS holds the active configuration. The handler is attached before the first
            // UpdateActiveConfigurationName call, so activeConfigurationName stays current from
            // this point on.
            activeConfigAttribute =
                ramConfiguration.GetParameter("CNFS").GetAttribute(AttributeNames.Value);
            activeConfigAttribute.ValueChanged += configuration_ValueChanged;
            UpdateActiveConfigurationName();


            // Retreive internal model and get states need to know if the Altivar Sketch is synchronized with device or not
            const string internalSketchtool =
                @"SystemDeviceModule.CD.ExtraData.ParameterModel";
            // The internal model is addressed under "#SystemDeviceModule#" instead of the drive
            // path. If it is not found, the synchronized, motor-running, forced-local and PR
            // activation attributes all stay null and none of their handlers are attached.
            string driveInternalSketchtool = deviceId + "#SystemDeviceModule#" + internalSketchtool;
            ParametersManagerBrick internalModel =
                businessPresenter.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(driveInternalSketchtool);
            if (null != internalModel)
            {
                const string synchronizedApplicativeStatePath =
                    @"MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
                synchronizedAttribute =
                    internalModel.parameterManagerPort.GetAttribute(synchronizedApplicativeStatePath) as UInt32EnumAttribute;

                const string motorRunningDeviceStatePath = 
                    @"MDL#Environment|CFG#DeviceStates|PRM#MotorRunning|ATB#value";
                motorRunningAttribute = 
                    internalModel.parameterManagerPort.GetAttribute(motorRunningDeviceStatePath);

                const string forcedLocalDeviceStatePath =
                    @"MDL#Environment|CFG#DeviceStates|PRM#ForcedLocal|ATB#value";
                // The as-cast leaves forcedLocalAttribute null when the attribute is not a
                // BooleanAttribute, and its handler is then not attached.
                forcedLocalAttribute = internalModel.parameterManagerPort.GetAttribute(forcedLocalDeviceStatePath) as BooleanAttribute;

                const string pr2Activation =
                    @"MDL#Environment|CFG#SketchviewStates|PRM#PR2Activation|ATB#value";
                pr2ActivationAttribute =
                    internalModel.parameterManagerPort.GetAttribute(pr2Activation);

                const string pr4Activation =
                    @"MDL#Environment|CFG#SketchviewStates|PRM#PR4Activation|ATB#value";
                pr4ActivationAttribute =
                    internalModel.parameterManagerPort.GetAttribute(pr4Activation);


                if (null != forcedLocalAttribute)
                {
                    forcedLocalAttribute.ValueChanged += forcedLocalAttribute_ValueChanged;
                }
                if (null != synchronizedAttribute)
                {
                    synchronizedAttribute.ValueChanged += synchronizedAttribute_ValueChanged;
                }

                // Both PR activation handlers are attached only when both attributes exist,
                // because the PR2 handler reads both attributes. UnregisterValueChangedHandlers
                // detaches them under the same condition.
                if (null != pr2ActivationAttribute && null != pr4ActivationAttribute)
                {
                    pr2ActivationAttribute.ValueChanged += OnPR2ActivationAttributeValueChanged;
                    pr4ActivationAttribute.ValueChanged += OnPR4ActivationAttributeValueChanged;
                }
            }


            // Get early set parameter short labels
            const string earlySettingTemplateId = "ParametersListDataSources.TVPS3.0GridSettings";
            IGroup templateGroup = deviceModel.GetGroup(earlySettingTemplateId);
            if (null != templateGroup)
            {
                // The as-cast means that any collection type other than List<IParameter> skips the
                // whole dictionary build and leaves SettingParameterShortLabels null.
                List<IParameter> content = templateGroup.GetParameters() as List<IParameter>;
                if (null != content)
                {
                    SettingParameterShortLabels = new Dictionary<int, string>(content.Count);
                    foreach (IParameter settingParameter in content)
                    {
                        IAttribute settingMbAddress =
                            ramConfiguration.GetParameter(settingParameter.Id).GetAttribute(AttributeNames.ModbusAddress);

                        int modbusAddressValue;
                        // Parameters with no mbAddress attribute, or whose address text is not an
                        // invariant-culture integer, are left out, because the address is the
                        // dictionary key.
                        if (null == settingMbAddress || !int.TryParse(settingMbAddress.AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out modbusAddressValue))
                        {
                            continue;
                        }

                        // Make sure short label exists and get text
                        string displayedText = GetParameterShortLabelString(settingParameter);
                        // Save data
                        if (!SettingParameterShortLabels.ContainsKey(modbusAddressValue))
                        {
                            // When two parameters share an address, the first keeps the entry and
                            // later ones are ignored, which avoids the duplicate-key exception
                            // that Add would throw.
                            SettingParameterShortLabels.Add(modbusAddressValue, displayedText);
                        }
                    }
                }
            }

            // Links every control to its attributes and builds the long labels, now that
            // sketchviewControlsInfo is set.
            LinkWithDeviceParameters();
            SetLongLabels();

            safetyMessages = new SafetyMessages();
            // The safety dictionaries are filled once from the device model; GetSafetyMessage only
            // reads them afterwards.
            safetyMessages.FillSafetyDictionaries(deviceModel);


            // Only these six logic inputs are recognised by GetAssignedParameterShortLabels and
            // GetAssignedParameterIds.
            liParameters = new List<string>() 
                                { 
                                "LI1",
                                "LI2",
                                "LI3",
                                "LI4",
                                "LI5",
                                "LI6",
                                };
            // The assignable list is built before linking, because LinkWithLIAssignableParameters
            // registers one link per entry.
            RetreiveParametersAssignableToLIs();
            LinkWithLIAssignableParameters();


            const string commonFunctionsModelId =
                      @"FunctionModule#FunctionModule.CD.ParameterModel";
            // The function model is addressed as the domain id, "#" and its id, unlike the drive
            // bricks above.
            string driveCommonFunctionsModelId = deviceId + "#" + commonFunctionsModelId;

            // Retrive function elements
            ParametersManagerBrick commonFunctions = businessPresenter.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(driveCommonFunctionsModelId);
            const string autotuneEnabledPath = @"MDL#DEV#DriveFunctions|CFG#DEV#DriveFunctions|CFG#DeviceFunctionsId|CFG#Autotune|PRM#Status|ATB#enabled";
            // The autotune enabled flag is sent to the HMI once here and again on each change. If
            // the element is missing or not a BooleanAttribute, nothing is sent and no handler is
            // attached.
            autotuneEnabledAttribute = commonFunctions.GetElement(autotuneEnabledPath) as BooleanAttribute;
            if (null != autotuneEnabledAttribute)
            {
                autotuneEnabledAttribute.ValueChanged += autotuneEnabledAttribute_ValueChanged;
                SendInfoToHMI("SetAutotuneEnabled", autotuneEnabledAttribute.AsBoolean());
            }


            const string jogParameterId = "JOG";
            // The first possible value of the JOG Value attribute (a displayed name when the
            // attribute is enumerable) is kept in noEnumerationLabel; an empty list leaves the
            // field as the constructor set it.
            IAttribute jogParameter = ramConfiguration.GetParameter(jogParameterId).GetAttribute(AttributeNames.Value);



            if(null != jogParameter)
            {
                Collection<string> enumeration = GetPossibleValuesOfEditionAttribute(jogParameter);
                if (null != enumeration && enumeration.Count > 0)
                {
                    noEnumerationLabel = enumeration[0];
                }
            }

            // Register to pr2 and pr4 value changes to compute pr2 and pr4 menus activation
            pr2Attribute = 
                ramConfiguration.GetParameter("PR2").GetAttribute(AttributeNames.Value);
            pr4Attribute = 
                ramConfiguration.GetParameter("PR4").GetAttribute(AttributeNames.Value);

            // IL1R and the CMD registers are the sources a PRx assignment can point at;
            // IsRegisterBitActive reads single bits from their values.
            il1rAttribute = 
                ramConfiguration.GetParameter("IL1R").GetAttribute(AttributeNames.Value);
            cmdAttribute = 
                ramConfiguration.GetParameter("CMD").GetAttribute(AttributeNames.Value);
            cmd1Attribute = 
                ramConfiguration.GetParameter("CMD1").GetAttribute(AttributeNames.Value);
            cmd2Attribute = 
                ramConfiguration.GetParameter("CMD2").GetAttribute(AttributeNames.Value);
            cmd3Attribute = 
                ramConfiguration.GetParameter("CMD3").GetAttribute(AttributeNames.Value);
            cmd4Attribute = 
                ramConfiguration.GetParameter("CMD4").GetAttribute(AttributeNames.Value);

            // A change in any source register can change whether PR2 or PR4 is active, so all six
            // share one handler that recomputes both.
            il1rAttribute.ValueChanged += registerBitAttribute_ValueChanged;
            cmdAttribute.ValueChanged += registerBitAttribute_ValueChanged;
            cmd1Attribute.ValueChanged += registerBitAttribute_ValueChanged;
            cmd2Attribute.ValueChanged += registerBitAttribute_ValueChanged;
            cmd3Attribute.ValueChanged += registerBitAttribute_ValueChanged;
            cmd4Attribute.ValueChanged += registerBitAttribute_ValueChanged;
            // A PR2 change recomputes PR4 as well, because PR4 is reported inactive while PR2's
            // code equals the code of "NO".
            pr2Attribute.ValueChanged += pr2Attribute_ValueChanged;
            pr4Attribute.ValueChanged += pr4Attribute_ValueChanged;



            if (null != motorRunningAttribute)
            {
                motorRunningAttribute.ValueChanged += OnMotorRunningAttributeValueChanged;
                // The current motor-running state is sent as "StartTrace" once here, and
                // OnMotorRunningAttributeValueChanged sends it again on each change.
                SendInfoToHMI("StartTrace", motorRunningAttribute.AsBoolean());
            }

            return true;
        }

        /// <summary>
        /// Ignores the event arguments and rereads motorRunningAttribute, so the HMI always gets
        /// the attribute's current boolean.
        /// </summary>
        private void OnMotorRunningAttributeValueChanged(object sender, IAttribute attribute)
        {
            SendInfoToHMI("StartTrace", motorRunningAttribute.AsBoolean());
        }

        /// <summary>
        /// Copies the dictionary's values in the order the dictionary enumerates them and drops the
        /// keys; an empty dictionary gives an empty list.
        /// </summary>
        public IList<string> GetParametersList(Dictionary<int, string> parametersDictionary)
        {
            List<string> parameterTexts = new List<string>(parametersDictionary.Count);
            foreach (KeyValuePair<int, String> pair in parametersDictionary)
            {
                parameterTexts.Add(pair.Value);
            }

            return parameterTexts;
        }

        /// <summary>
        /// Asks the parameter-manager GetAttributeEditValue service about the Value attribute of
        /// the control's parameter in RAM and returns the first result. Returns null when the
        /// control, its code, the attribute or the service result is missing.
        /// </summary>
        public object GetEditModeValue(SketchviewControlInfo controlInfo)
        {
            if (null != controlInfo && !string.IsNullOrEmpty(controlInfo.ParameterCode))
            {
                IParameter parameter = ramConfiguration.GetParameter(controlInfo.ParameterCode);
                IExtendedAttribute valueAttribute =
                    parameter.GetAttribute(AttributeNames.Value);
                if (null != valueAttribute)
                {
                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetAttributeEditValue, valueAttribute);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        return services[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes controlInfo.Value to the parameter taken from the active configuration and
        /// returns the value read back afterwards, or null when the attribute or the final read is
        /// missing. The editing attribute is raised for the write and lowered at the end.
        /// forceWrite only matters when the new text equals the current edit value.
        /// </summary>
        public object WriteEditModeValue(SketchviewControlInfo controlInfo, bool forceWrite)
        {
            if (null != controlInfo && !string.IsNullOrEmpty(controlInfo.ParameterCode))
            {
                IAttribute valueAttribute;
                if (null != (valueAttribute = GetAttributeOfParameterFromActiveConf(controlInfo.ParameterCode, AttributeNames.Value)))
                {
                    // Get value that we intend to write
                    string valueToWrite = Convert.ToString(controlInfo.Value, CultureInfo.InvariantCulture);

                    // If numeric text box remove unit from the value to write
                    if (controlInfo.ValueControlType == ValueControlType.NumericTextBox)
                    {
                        // Numeric text boxes show a unit next to the number, so the unit is
                        // removed before the text is compared or written.
                        valueToWrite = Utilities.GetValueWithoutUnit(valueToWrite);
                    }

                    // Check if connected
                    bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));

                    // Make sure that editing attribute is false
                    IAttribute editAttribute = GetAttributeOfParameterFromActiveConf(controlInfo.ParameterCode, AttributeNames.Editing);
                    // While online, an editing flag that is already true is dropped to false and
                    // raised again, so the attribute goes through a false-to-true change for this
                    // write instead of staying in its earlier state.
                    if (isOnline && null != editAttribute && editAttribute.AsBoolean())
                    {
                        editAttribute.ChangeFrom(this, false);
                        editAttribute.ChangeFrom(this, true);
                    }


                    // Get current value
                    if (null != editAttribute && !editAttribute.AsBoolean())
                    {
                        // Offline, or when the flag was false, editing is raised only here. After
                        // this block the flag is true whenever the attribute exists.
                        editAttribute.ChangeFrom(this, true);
                    }
                    string currentValue = string.Empty;
                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetAttributeEditValue, valueAttribute);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        // currentValue stays empty when the service gives nothing, and an empty
                        // currentValue rules out the forced path below.
                        currentValue = services[0].ToString();
                    }

                    // If need to write the same value and force write enabled write value to synchronized parameter
                    if (!string.IsNullOrEmpty(currentValue) && forceWrite && string.Equals(currentValue, valueToWrite) && deviceBrick.SynchronousServiceExists(ServiceIds.WriteSyncParameter))
                    {
                        // Same text, forceWrite set, and the device brick offers the
                        // WriteSynchronizedParameter service: the whole parameter is passed to
                        // that service instead of setting the attribute to its unchanged value.
                        IParameter parameter = valueAttribute.Parent;
                        services =
                            servicesManager.ExecuteInternalService(ServiceIds.WriteSyncParameter, deviceBrick,
                                                                   new object[] { parameter });
                    }
                    else
                    {
                        // Otherwise SetAttributeValue is asked to store the text; its first result
                        // is read as a boolean just below.
                        services = servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.SetAttributeValue, valueAttribute, valueToWrite);
                    }

                    // Check if value is within range
                    bool changedFrom;
                    // For numeric text boxes, a first result that parses as false triggers the
                    // range clamp; a true result, an unparsable one or another control type skips
                    // it. After the forced path, the same test is applied to that service's
                    // result.
                    if (controlInfo.ValueControlType == ValueControlType.NumericTextBox
                        && null != services && services.Length > 0 && null != services[0] 
                        && bool.TryParse(Convert.ToString(services[0], CultureInfo.CurrentCulture), out changedFrom) && !changedFrom)
                    {
                        CheckIfNumericValueWithinRange(controlInfo, valueToWrite, valueAttribute);
                    }

                    // Reset editing attribute
                    if (null != editAttribute)
                    {
                        // Editing is lowered before the read-back on every path, whichever way the
                        // write went.
                        editAttribute.ChangeFrom(this, false);
                    }

                    // Return current value
                    servicesManager = businessPresenter.Kernel.ServicesManager;
                    // The returned object comes from GetAttributeValue, not the edit value, so it
                    // reflects any clamp applied above.
                    services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetAttributeValue, valueAttribute);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        return services[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the editing attribute of the parameter in the active configuration to
        /// controlNotValidated. An empty code or a missing attribute leaves everything unchanged.
        /// </summary>
        public void MarkParameterValidatedStatusChanged(SketchviewControlInfo controlInfo, bool controlNotValidated)
        {
            string parameterId = controlInfo.ParameterCode;

            IAttribute editAttribute;
            if (null != (editAttribute = GetAttributeOfParameterFromActiveConf(parameterId, AttributeNames.Editing)))
            {
                editAttribute.ChangeFrom(this, controlNotValidated);
            }
        }

        /// <summary>
        /// Only lowers the editing flag of the parameter in the active configuration; no value is
        /// written here.
        /// </summary>
        public void RestorePreviouslyValidatedNumericValue(SketchviewControlInfo controlInfo)
        {
            string parameterId = controlInfo.ParameterCode;

            IAttribute editAttribute;
            if (null != (editAttribute = GetAttributeOfParameterFromActiveConf(parameterId, AttributeNames.Editing)))
            {
                editAttribute.ChangeFrom(this, false);
            }
        }

        /// <summary>
        /// Returns the short labels of every assignable parameter whose current RAM value text
        /// equals parameterId. For example, if two assignable parameters both hold "LI2", asking
        /// for "LI2" returns their two labels in list order, while "LI7" or any id outside LI1 to
        /// LI6 returns an empty list.
        /// </summary>
        public IList<string> GetAssignedParameterShortLabels(string parameterId)
        {
            List<string> shortLabels = new List<string>();


            if(!liParameters.Contains(parameterId))
            {
                return shortLabels;
            }
            foreach(string pId in parameterIdsAssignableToLIs)
            {
                IExtendedAttribute assignationAttribute = ramConfiguration.GetParameter(pId).GetAttribute(AttributeNames.Value);
                if(string.Equals(assignationAttribute.AsString(), parameterId))
                {
                    string assignedParameterShortLabel = GetShortLabel(pId);
                    shortLabels.Add(assignedParameterShortLabel);
                }
            }

            return shortLabels;
        }

        /// <summary>
        /// Returns the text stored for a Modbus address, or null when the address is not in
        /// SettingParameterShortLabels.
        /// </summary>
        public string GetAssignedParameterText(int address)
        {
            string text;
            SettingParameterShortLabels.TryGetValue(address, out text);

            return text;
        }

        /// <summary>
        /// Reverse lookup by exact text. The whole dictionary is scanned and the last matching key
        /// wins; 0 is returned when no entry matches.
        /// </summary>
        public int GetAssignedParameterAddress(string text)
        {
            int address = 0;

            foreach (KeyValuePair<int, string> pair in SettingParameterShortLabels)
            {
                if (string.Equals(pair.Value, text))
                {
                    address = pair.Key;
                }
            }

            return address;
        }

        /// <summary>
        /// Same matching as GetAssignedParameterShortLabels, but returns the parameter ids instead
        /// of their labels.
        /// </summary>
        public IList<string> GetAssignedParameterIds(string parameterId)
        {
            List<string> assignedParameterIds = new List<string>();

            if (!liParameters.Contains(parameterId))
            {
                return assignedParameterIds;
            }

            foreach (string pId in parameterIdsAssignableToLIs)
            {
                IExtendedAttribute assignationAttribute = ramConfiguration.GetParameter(pId).GetAttribute(AttributeNames.Value);


                if (string.Equals(assignationAttribute.AsString(), parameterId))
                {
                    assignedParameterIds.Add(pId);
                }
            }
            return assignedParameterIds;
        }

        /// <summary>
        /// Both this and GetCurrentValue return the GetAttributeValue text of a RAM attribute
        /// (FactoryValue here, Value there), or an empty string.
        /// </summary>
        public string GetDefaultValue(string parameterId)
        {
            return GetDisplayModeValue(parameterId, AttributeNames.FactoryValue);
        }

        public string GetCurrentValue(string parameterId)
        {
            return GetDisplayModeValue(parameterId, AttributeNames.Value);
        }

        /// <summary>
        /// Returns the RAM ShortLabel text, falling back to the parameter id when the label is
        /// empty. When the attribute itself is missing, the result is an empty string, not the id.
        /// </summary>
        public string GetShortLabel(string parameterId)
        {
            string displayedText = string.Empty;
            IExtendedAttribute shortLabelAttribute = ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.ShortLabel);
            if (null != shortLabelAttribute)
            {
                displayedText = shortLabelAttribute.AsString();
                // Set text to param id in case short label is empty
                if (string.IsNullOrEmpty(displayedText))
                {
                    displayedText = parameterId;
                }
            }

            return displayedText;
        }

        /// <summary>
        /// Chains three steps: GetAttributeValue on MinValue, then GetAttributeRawValue with that
        /// value's invariant text, then GetEditModeValueFromRawValue converts the raw value through
        /// the parameter's Value attribute. Any missing result gives an empty string.
        /// </summary>
        public string GetMinimumEditModeValue(string parameterId)
        {
            IAttribute minValueAttribute = GetAttributeOfParameterFromRAM(parameterId, AttributeNames.MinValue);
            string minValueRawValue = string.Empty;

            // GetAttributeValue
            IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
            object[] services =
                servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                       PMServicesType.GetAttributeValue, minValueAttribute);
            if (null != services && services.Length > 0 && null != services[0])
            {
                // Get raw value
                servicesManager = businessPresenter.Kernel.ServicesManager;
                services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetAttributeRawValue, minValueAttribute,
                                                           Convert.ToString(services[0], CultureInfo.InvariantCulture));
                if (null != services && services.Length > 0 && null != services[0])
                {
                    minValueRawValue = Convert.ToString(services[0], CultureInfo.InvariantCulture);
                }
            }

            return GetEditModeValueFromRawValue(minValueRawValue, parameterId);
        }

        /// <summary>
        /// Same three steps as GetMinimumEditModeValue, applied to MaxValue.
        /// </summary>
        public string GetMaximumEditModeValue(string parameterId)
        {
            IAttribute maxValueAttribute = GetAttributeOfParameterFromRAM(parameterId, AttributeNames.MaxValue);
            string maxValueRawValue = string.Empty;

            // GetAttributeValue
            IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
            object[] services =
                servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                       PMServicesType.GetAttributeValue, maxValueAttribute);
            if (null != services && services.Length > 0 && null != services[0])
            {
                // Get raw value
                servicesManager = businessPresenter.Kernel.ServicesManager;
                services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetAttributeRawValue, maxValueAttribute,
                                                           Convert.ToString(services[0], CultureInfo.InvariantCulture));
                if (null != services && services.Length > 0 && null != services[0])
                {
                    maxValueRawValue = Convert.ToString(services[0], CultureInfo.InvariantCulture);
                }
            }

            return GetEditModeValueFromRawValue(maxValueRawValue, parameterId);
        }

        /// <summary>
        /// Returns null for a parameter without safety data. Otherwise returns a four-item array:
        /// mnemonic, statement of avoidance, statement of hazard, and a nested array holding the
        /// category's consequence, title and type name.
        /// </summary>
        public object GetSafetyMessage(string parameterId)
        {
            SafetyMessages.SafetyParameter safetyParameter;
            if (safetyMessages.SafetyParameters.TryGetValue(parameterId, out safetyParameter))
            {
                return new object[] { safetyParameter.Mnemo, safetyParameter.StatementOfAvoidance, safetyParameter.StatementOfHazard, new object[] { safetyParameter.Category.StatementOfConsequence, safetyParameter.Category.Title, safetyParameter.Category.Type.ToString()} };
            }

            return null;
        }

        /// <summary>
        /// Removes the unit from the shown text, asks GetIncrementedAttributeValue for the next
        /// value and returns it as a string. Returns null for an empty id or value, a missing
        /// attribute or no result.
        /// </summary>
        public object GetIncrementedEditModeValue(string parameterId, string currentValue)
        {
            if (!string.IsNullOrEmpty(parameterId) && !string.IsNullOrEmpty(currentValue))
            {
                IExtendedAttribute valueAttribute =
                    ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.Value);

                if (null != valueAttribute)
                {
                    string currentEditValue = Utilities.GetValueWithoutUnit(currentValue);
                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetIncrementedAttributeValue,
                                                               valueAttribute,
                                                               currentEditValue);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        return services[0].ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mirror of GetIncrementedEditModeValue that calls GetDecrementedAttributeValue instead.
        /// </summary>
        public object GetDecrementedEditModeValue(string parameterId, string currentValue)
        {
            if (!string.IsNullOrEmpty(parameterId) && !string.IsNullOrEmpty(currentValue))
            {
                IExtendedAttribute valueAttribute =
                    ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.Value);

                if (null != valueAttribute)
                {
                    string currentEditValue = Utilities.GetValueWithoutUnit(currentValue);
                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetDecrementedAttributeValue, valueAttribute,
                                                               currentEditValue);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        return services[0].ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Detaches every handler Initialize attached, with the same null checks. The CNFS,
        /// register and PR attributes are not checked, just as Initialize dereferences them without
        /// a check.
        /// </summary>
        public void UnregisterValueChangedHandlers()
        {
            activeConfigAttribute.ValueChanged -= configuration_ValueChanged;
            if (null != autotuneEnabledAttribute)
            {
                autotuneEnabledAttribute.ValueChanged -= autotuneEnabledAttribute_ValueChanged;
            }
            if (null != forcedLocalAttribute)
            {
                forcedLocalAttribute.ValueChanged -= forcedLocalAttribute_ValueChanged;
            }
            if (null != synchronizedAttribute)
            {
                synchronizedAttribute.ValueChanged -= synchronizedAttribute_ValueChanged;
            }
            il1rAttribute.ValueChanged -= registerBitAttribute_ValueChanged;
            cmdAttribute.ValueChanged -= registerBitAttribute_ValueChanged;
            cmd1Attribute.ValueChanged -= registerBitAttribute_ValueChanged;
            cmd2Attribute.ValueChanged -= registerBitAttribute_ValueChanged;
            cmd3Attribute.ValueChanged -= registerBitAttribute_ValueChanged;
            cmd4Attribute.ValueChanged -= registerBitAttribute_ValueChanged;
            pr2Attribute.ValueChanged -= pr2Attribute_ValueChanged;
            pr4Attribute.ValueChanged -= pr4Attribute_ValueChanged;
            if (null != motorRunningAttribute)
            {
                motorRunningAttribute.ValueChanged -= OnMotorRunningAttributeValueChanged;
            }
            if (null != pr2ActivationAttribute && null != pr4ActivationAttribute)
            {
                pr2ActivationAttribute.ValueChanged -= OnPR2ActivationAttributeValueChanged;
                pr4ActivationAttribute.ValueChanged -= OnPR4ActivationAttributeValueChanged;
            }
        }

        /// <summary>
        /// Starts the autotune launcher asynchronously with this object as owner and returns
        /// whether the launch call reported success. Without a device brick or a registered
        /// launcher service, nothing runs and false is returned.
        /// </summary>
        public bool ExecuteAutotune()
        {
            bool autotuneAsyncLauncherServiceRegistered = null != deviceBrick && deviceBrick.Kernel.ServicesManager.AsynchronousServiceRegistered(ServiceIds.AutotuneLauncher);
            bool serviceExecuted = false;

            if (null != deviceBrick)
            {
                if (autotuneAsyncLauncherServiceRegistered)
                {
                    serviceExecuted = deviceBrick.ExecuteAsynchronousDeviceService(ServiceIds.AutotuneLauncher,
                                                                                this ,
                                                                                null);
                }
            }

            return serviceExecuted;
        }

        /// <summary>
        /// For each control with a parameter code, registers links named after the control id: the
        /// Value attribute always, ReadOnly when present, DecimalNb for numeric text boxes and
        /// RangeChanged for combo and check boxes. Each link target is the attribute's PMId, '|'
        /// and its path. Combo and check boxes also get their EnumItems filled here.
        /// </summary>
        public void LinkWithDeviceParameters()
        {
            foreach (KeyValuePair<string, SketchviewControlInfo> pair in sketchviewControlsInfo)
            {
                if (!string.IsNullOrEmpty(pair.Value.ParameterCode))
                {
                    IAttribute valueAttribute =
                        ramConfiguration.GetParameter(pair.Value.ParameterCode).GetAttribute(AttributeNames.Value);


                    if (pair.Value.ValueControlType == ValueControlType.NumericTextBox)
                    {
                        IAttribute decimalNumberAttribute =
                            ramConfiguration.GetParameter(pair.Value.ParameterCode).GetAttribute(AttributeNames.
                                                                                                    DecimalNumber);

                        if (null != decimalNumberAttribute)
                        {
                            businessPresenter.RegisterLink(pair.Value.Id + AttributeSuffix.DecimalNumber,
                                                           decimalNumberAttribute.PMId + '|' +
                                                           decimalNumberAttribute.Path);
                        }
                    }
                    else if (pair.Value.ValueControlType == ValueControlType.ComboBox || pair.Value.ValueControlType == ValueControlType.CheckBox)
                    {
                        // retrieve enum items of attribute
                        pair.Value.EnumItems = GetPossibleValuesOfEditionAttribute(valueAttribute);

                        // register range change
                        var rangeChangedAttr =
                            ramConfiguration.GetParameter(pair.Value.ParameterCode).GetAttribute(AttributeNames.
                                                                                                    RangeChanged);
                        if (null != rangeChangedAttr)
                        {
                            businessPresenter.RegisterLink(pair.Value.Id + AttributeSuffix.RangeChanged,
                                                           rangeChangedAttr.PMId + '|' + rangeChangedAttr.Path);
                        }
                    }

                    // Register to edit attribute
                    businessPresenter.RegisterLink(pair.Value.Id,
                                                           valueAttribute.PMId + '|' + valueAttribute.Path);

                    // register to control read only changed
                    var readOnlyAttribute =
                        ramConfiguration.GetParameter(pair.Value.ParameterCode).GetAttribute(AttributeNames.ReadOnly);
                    if (null != readOnlyAttribute)
                    {
                        businessPresenter.RegisterLink(pair.Value.Id + AttributeSuffix.ReadOnly,
                                                       readOnlyAttribute.PMId + '|' + readOnlyAttribute.Path);
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the same link names without checking the parameter code or whether the
        /// optional attributes existed, so names that were never registered are passed as well.
        /// </summary>
        public void UnlinkWithDeviceParameters()
        {
            if (null != sketchviewControlsInfo)
            {
                foreach (var pair  in sketchviewControlsInfo)
                {
                    businessPresenter.UnRegisterLink(pair.Value.Id);
                    businessPresenter.UnRegisterLink(pair.Value.Id + AttributeSuffix.ReadOnly);

                    if (pair.Value.ValueControlType == ValueControlType.ComboBox || pair.Value.ValueControlType == ValueControlType.CheckBox)
                    {
                        businessPresenter.UnRegisterLink(pair.Value.Id + AttributeSuffix.RangeChanged);
                    }
                    if (pair.Value.ValueControlType == ValueControlType.NumericTextBox)
                    {
                        businessPresenter.UnRegisterLink(pair.Value.Id + AttributeSuffix.DecimalNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Registers one link per assignable parameter, named with ParametersAssignableToLIPrefix
        /// plus the id and pointing at the path built from valueAttributePathFormat.
        /// </summary>
        public void LinkWithLIAssignableParameters()
        {
            string parameterPath;
            foreach(string parameterId in parameterIdsAssignableToLIs)
            {
                parameterPath = string.Format(CultureInfo.InvariantCulture, valueAttributePathFormat, parameterId);
                businessPresenter.RegisterLink(ParametersAssignableToLIPrefix + parameterId, parameterPath); 
            }
        }

        /// <summary>
        /// Unregisters those links. It does nothing when sketchviewControlsInfo was never set,
        /// which is the case when Initialize returned before building the list.
        /// </summary>
        public void UnlinkWithLIAssignableParameters()
        {
            if (null != sketchviewControlsInfo)
            {
                foreach (string parameterId in parameterIdsAssignableToLIs)
                {
                    businessPresenter.UnRegisterLink(ParametersAssignableToLIPrefix + parameterId);
                }
            }
        }

        #endregion Public operations

        #region Link mechanism management
        /// <summary>
        /// Routes a link change by its id: exact control ids first, then the LI prefix, then the
        /// suffixes. For example, "Speed_ReadOnly" is not a control key, so it reaches
        /// UpdateOnReadOnlyChange, which finds the control "Speed". A null id or value is ignored.
        /// </summary>
        public void OnNotificationLinkedDataHasChanged(object objectId, object newValue)
        {
            if (null == newValue || null == objectId)
            {
                return;
            }

            string id = objectId.ToString();

            // Request control value update for known controls
            SketchviewControlInfo controlInfo;
            if (sketchviewControlsInfo.TryGetValue(id, out controlInfo))
            {
                UpdateOnValueChange(controlInfo);
            }
            // Request update for assignable parameters
            else if (id.StartsWith(ParametersAssignableToLIPrefix))
            {
                UpdateParametersAssignableToLI(id);
            }
            // Update combbo box content on enumeration change
            else if (id.EndsWith(AttributeSuffix.RangeChanged))
            {
                UpdateOnRangeChanged(id);
            }
            // Update if read only changed
            else if (id.EndsWith(AttributeSuffix.ReadOnly))
            {
                UpdateOnReadOnlyChange(newValue, id);
            }
            // Update number of decimals allowed
            else if (id.EndsWith(AttributeSuffix.DecimalNumber))
            {
                UpdateOnDecimalNumberChange(id);
            }
        }
        #endregion Link mechanism management

        /// <summary>
        /// PR4's activation depends on PR2's value, so a PR2 change recomputes both.
        /// </summary>
        private void pr2Attribute_ValueChanged(object sender, IAttribute attribute)
        {
            ActivatePR2();
            ActivatePR4();
        }

        /// <summary>
        /// Only PR4 is recomputed, since PR2's activation never reads PR4.
        /// </summary>
        private void pr4Attribute_ValueChanged(object sender, IAttribute attribute)
        {
            ActivatePR4();
        }

        private void registerBitAttribute_ValueChanged(object sender, IAttribute attribute)
        {
            ActivatePR2();
            ActivatePR4();
        }

        private void configuration_ValueChanged(object sender, IAttribute attribute)
        {
            UpdateActiveConfigurationName();
        }

        private void autotuneEnabledAttribute_ValueChanged(object sender, IAttribute attribute)
        {
            SendInfoToHMI("SetAutotuneEnabled", autotuneEnabledAttribute.AsBoolean());
        }


        /// <summary>
        /// Sets every control's enabled flag to "online and not forced local" and sends each
        /// control. The read-only attribute is not consulted here, unlike in UpdateOnValueChange.
        /// </summary>
        private void forcedLocalAttribute_ValueChanged(object sender, IAttribute attribute)
        {
            bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));

            bool isForcedLocal = attribute.AsBoolean();

            foreach (KeyValuePair<string, SketchviewControlInfo> pair in sketchviewControlsInfo)
            {
                pair.Value.ValueControlEnabled = isOnline && !isForcedLocal;
                SendInfoToHMI("SetControlValue", pair.Value);
            }
        }

        /// <summary>
        /// Going online or offline changes what IsPRxActive returns, so both menus are recomputed.
        /// </summary>
        private void synchronizedAttribute_ValueChanged(object sender, IAttribute attribute)
        {
            ActivatePR2();
            ActivatePR4();
        }

        /// <summary>
        /// Sends the current PR4 state right after PR2's, so the HMI gets both flags together.
        /// </summary>
        private void OnPR2ActivationAttributeValueChanged(object sender, IAttribute attribute)
        {
            SendInfoToHMI("PR2Activated", pr2ActivationAttribute.AsBoolean());
            SendInfoToHMI("PR4Activated", pr4ActivationAttribute.AsBoolean());
        }

        private void OnPR4ActivationAttributeValueChanged(object sender, IAttribute attribute)
        {
            SendInfoToHMI("PR4Activated", pr4ActivationAttribute.AsBoolean());
        }

        #region IAsychronous service owner

        /// <summary>
        /// The end of the autotune launch is accepted and ignored.
        /// </summary>
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            return;
        }

        #endregion IAsychronous service owner

        #region Operations

        /// <summary>
        /// Reads the bit named by the text after the prefix, counting from 1. For "LI3" with
        /// register value "5", the bit number is 3, so the index is 2; 5 is binary 101, bit 2 is
        /// set, and the result is true. Names that do not start with the prefix, or whose tail is
        /// not an integer, give false.
        /// </summary>
        private static bool IsRegisterBitActive(string prefix, string name, string currentValue)
        {
            bool active = false;
            int bitNumber;
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(prefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out bitNumber))
            {
                int bitIndex = bitNumber - 1;

                BitArray bitArray = GetBits(currentValue);

                active = bitArray[bitIndex];
            }
            
            return active;
        }

        /// <summary>
        /// Parses the text as an unsigned 16-bit integer and turns its bytes into a BitArray, where
        /// bit 0 is the low bit of the first byte; on a little-endian machine that is the
        /// register's least significant bit. Returns null when the text does not parse.
        /// </summary>
        private static BitArray GetBits(string value)
        {
            ushort registerValue;
            if (ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out registerValue))
            {
                byte[] values = BitConverter.GetBytes(registerValue);
                return new BitArray(values);
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Builds "ID : label" when the short label is not empty, and just the id otherwise; for
        /// example, id "P1" with label "Abc" gives "P1 : Abc".
        /// </summary>
        private static string GetParameterShortLabelString(IParameter parameter)
        {
            string displayedText;

            // Make sure short label exists
            IExtendedAttribute shortLabelAttribute =
                parameter.GetAttribute(AttributeNames.ShortLabel);
            if (null != shortLabelAttribute && !string.IsNullOrEmpty(shortLabelAttribute.AsString()))
            {
                displayedText =
                    String.Format(CultureInfo.InvariantCulture, "{0} : {1}", parameter.Id, shortLabelAttribute.AsString());
            }
            else
            {
                displayedText = parameter.Id;
            }

            return displayedText;
        }

        /// <summary>
        /// Collects every value of the attribute's allowed set ranges as invariant strings, removes
        /// those of its forbidden set ranges, and for an enumerable attribute maps what remains to
        /// displayed names without duplicates. Ranges that are not set ranges add nothing. A null
        /// attribute or range gives an empty collection.
        /// </summary>
        protected static Collection<string> GetPossibleValuesOfEditionAttribute(IAttribute editAttribute)
        {
            Collection<string> tempPossibleValues = new Collection<string>();
            if (null != editAttribute && null != editAttribute.Range)
            {
                foreach (IValueRange range in editAttribute.Range.AllowedValues)
                {
                    ISetRange setRange = range as ISetRange;

                    if (null != setRange)
                    {
                        foreach (object value in setRange.Values)
                        {
                            tempPossibleValues.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                    }
                }

                foreach (IValueRange range in editAttribute.Range.ForbiddenValues)
                {
                    ISetRange setRange = range as ISetRange;

                    if (null != setRange)
                    {
                        foreach (object value in setRange.Values)
                        {
                            // Remove takes out one occurrence per forbidden value; with allowed
                            // {0, 1, 2} and forbidden {1}, the list becomes "0", "2".
                            tempPossibleValues.Remove(Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                    }
                }

                // Get displayed values
                IEnumerableAttribute enumerableAttribute = editAttribute as IEnumerableAttribute;

                if (null != enumerableAttribute)
                {
                    // Codes are translated into a fresh collection, so two codes with the same
                    // displayed name leave a single entry.
                    Collection<string> displayedValues = tempPossibleValues;
                    tempPossibleValues = new Collection<string>();

                    foreach (string enumItem in displayedValues)
                    {
                        string displayedName = enumerableAttribute.GetDisplayedValueFromCode(enumItem);
                        if (!tempPossibleValues.Contains(displayedName))
                        {
                            tempPossibleValues.Add(displayedName);
                        }
                    }
                }
            }

            return tempPossibleValues;
        }

        /// <summary>
        /// Each of these wrappers pairs a register attribute with the prefix its codes use: LI for
        /// IL1R, CD for CMD, and C1 to C4 for CMD1 to CMD4.
        /// </summary>
        private bool IsLIActive(string liName)
        {
            return IsRegisterBitActive("LI", liName, il1rAttribute.AsString());
        }

        private bool IsCMDActive(string cmdName)
        {
            return IsRegisterBitActive("CD", cmdName, cmdAttribute.AsString());
        }

        private bool IsCMD1Active(string cmdName)
        {
            return IsRegisterBitActive("C1", cmdName, cmd1Attribute.AsString());
        }

        private bool IsCMD2Active(string cmdName)
        {
            return IsRegisterBitActive("C2", cmdName, cmd2Attribute.AsString());
        }

        private bool IsCMD3Active(string cmdName)
        {
            return IsRegisterBitActive("C3", cmdName, cmd3Attribute.AsString());
        }

        private bool IsCMD4Active(string cmdName)
        {
            return IsRegisterBitActive("C4", cmdName, cmd4Attribute.AsString());
        }

        /// <summary>
        /// Wraps a value in an EventInfo tagged with the presenter's panel id and the given info
        /// id, then passes it to the presenter for the HMI.
        /// </summary>
        protected void SendInfoToHMI(string infoId, object newValue)
        {
            EventInfo eventInfo = new EventInfo(businessPresenter.PanelId);
            eventInfo.InfoId = infoId;
            eventInfo.Value = newValue;

            businessPresenter.NotifyHMIEventOccured(eventInfo);
        }

        /// <summary>
        /// Refreshes a control from RAM. It replaces EnumItems only when the possible values
        /// differ, sets Value when GetAttributeValue returns one, recomputes the enabled flag from
        /// read-only (and, while online, forced local), then sends the control. Without a readonly
        /// BooleanAttribute, the enabled flag is left as it was.
        /// </summary>
        protected void UpdateOnValueChange(SketchviewControlInfo controlInfo)
        {
            if (!string.IsNullOrEmpty(controlInfo.ParameterCode))
            {
                IExtendedAttribute valueAttribute =
                    ramConfiguration.GetParameter(controlInfo.ParameterCode).GetAttribute(AttributeNames.Value);

                if (null != valueAttribute)
                {
                    Collection<string> possibleValues = GetPossibleValuesOfEditionAttribute(valueAttribute);
                    if (!Utilities.AreEnumItemsEqual(possibleValues, controlInfo.EnumItems))
                    {
                        controlInfo.EnumItems = possibleValues;
                    }

                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetAttributeValue, valueAttribute);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        controlInfo.Value = services[0];
                    }

                    BooleanAttribute readOnlyAttribute = ramConfiguration.GetParameter(controlInfo.ParameterCode).GetAttribute(AttributeNames.ReadOnly) as BooleanAttribute;
                    if(null != readOnlyAttribute)
                    {
                        controlInfo.ValueControlEnabled = !readOnlyAttribute.AsBoolean();
                        bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));
                        if (isOnline)
                        {
                            // While online, a true forced-local state disables the control even
                            // when the parameter is writable.
                            controlInfo.ValueControlEnabled &= !forcedLocalAttribute.AsBoolean();
                        }
                    }

                    SendInfoToHMI("SetControlValue", controlInfo);
                }
            }
        }

        /// <summary>
        /// The id "Speed_DecimalNumber" gives the control id "Speed". The control's value is reread
        /// and sent only when the control has a parameter code and the service returns a value.
        /// </summary>
        protected void UpdateOnDecimalNumberChange(string id)
        {
            string sketchviewControlId =
                id.Substring(0, id.IndexOf(AttributeSuffix.DecimalNumber, StringComparison.InvariantCulture));
            SketchviewControlInfo controlInfo;
            if (!string.IsNullOrEmpty(sketchviewControlId) && sketchviewControlsInfo.TryGetValue(sketchviewControlId, out controlInfo)
                && !string.IsNullOrEmpty(controlInfo.ParameterCode))
            {
                IExtendedAttribute valueAttribute =
                    ramConfiguration.GetParameter(controlInfo.ParameterCode).GetAttribute(AttributeNames.Value);

                if (null != valueAttribute)
                {
                    IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                    object[] services =
                        servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                               PMServicesType.GetAttributeValue, valueAttribute);
                    if (null != services && services.Length > 0 && null != services[0])
                    {
                        controlInfo.Value = services[0];
                        SendInfoToHMI("SetControlValue", controlInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the notification unless newValue is a bool. The control is enabled when not
        /// read-only and, while online, not forced local. The suffix search here ignores case,
        /// unlike the other two Update methods.
        /// </summary>
        protected void UpdateOnReadOnlyChange(object newValue, string id)
        {
            string sketchviewControlId = id.Substring(0, id.IndexOf(AttributeSuffix.ReadOnly, StringComparison.InvariantCultureIgnoreCase));
            SketchviewControlInfo controlInfo;
            if (!string.IsNullOrEmpty(sketchviewControlId) && sketchviewControlsInfo.TryGetValue(sketchviewControlId, out controlInfo)
                && !string.IsNullOrEmpty(controlInfo.ParameterCode) && newValue is bool)
            {
                controlInfo.ValueControlEnabled = !(bool)newValue;

                bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));
                if (isOnline)
                {
                    controlInfo.ValueControlEnabled &= !forcedLocalAttribute.AsBoolean();
                }

                SendInfoToHMI("SetControlValue", controlInfo);
            }
        }

        /// <summary>
        /// Handles only combo and check boxes. The control is sent, with a refreshed enabled flag,
        /// only when the recomputed possible values differ from its current EnumItems.
        /// </summary>
        protected void UpdateOnRangeChanged(string id)
        {
            string sketchviewControlId =
                id.Substring(0, id.IndexOf(AttributeSuffix.RangeChanged, StringComparison.InvariantCulture));
            SketchviewControlInfo controlInfo;
            if (!string.IsNullOrEmpty(sketchviewControlId) && sketchviewControlsInfo.TryGetValue(sketchviewControlId, out controlInfo))
            {
                if(controlInfo.ValueControlType == ValueControlType.ComboBox || controlInfo.ValueControlType == ValueControlType.CheckBox)
                {
                    if (!string.IsNullOrEmpty(controlInfo.ParameterCode))
                    {
                        IExtendedAttribute valueAttribute =
                            ramConfiguration.GetParameter(controlInfo.ParameterCode).GetAttribute(AttributeNames.Value);


                        if (null != valueAttribute)
                        {
                            Collection<string> possibleValues = GetPossibleValuesOfEditionAttribute(valueAttribute);
                            if (!Utilities.AreEnumItemsEqual(possibleValues, controlInfo.EnumItems))
                            {
                                controlInfo.EnumItems = possibleValues;

                                // Get read only attribute
                                BooleanAttribute readOnlyAttribute = ramConfiguration.GetParameter(controlInfo.ParameterCode).GetAttribute(AttributeNames.ReadOnly) as BooleanAttribute;
                                if (null != readOnlyAttribute)
                                {
                                    controlInfo.ValueControlEnabled = !readOnlyAttribute.AsBoolean();
                                    bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));
                                    if (isOnline)
                                    {
                                        controlInfo.ValueControlEnabled &= !forcedLocalAttribute.AsBoolean();
                                    }
                                }

                                SendInfoToHMI("SetControlValue", controlInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The link id minus the prefix is the parameter id. That parameter's current value, such
        /// as an LI name, becomes the ParameterCode of a new control info sent under the link id,
        /// with the parameter's short label as LongLabel.
        /// </summary>
        private void UpdateParametersAssignableToLI(string id)
        {
            string parameterId = id.Substring(ParametersAssignableToLIPrefix.Length);

            IExtendedAttribute valueAttribute =
                ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.Value);
            if (null != valueAttribute)
            {
                IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                object[] services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetAttributeValue, valueAttribute);
                if (null != services && services.Length > 0 && null != services[0])
                {
                    SketchviewControlInfo controlInfo = new SketchviewControlInfo();
                    controlInfo.Id = id;
                    controlInfo.ParameterCode = services[0].ToString();

                    controlInfo.LongLabel = GetShortLabel(parameterId);

                    SendInfoToHMI("SetControlValue", controlInfo);
                }
            }
        }

        /// <summary>
        /// Scans every RAM parameter and keeps those whose possible values contain "LI1" (displayed
        /// names for enumerable attributes). The list is rebuilt from empty on each call.
        /// </summary>
        private void RetreiveParametersAssignableToLIs()
        {
            parameterIdsAssignableToLIs = new List<string>();

            foreach (IParameter parameter in ramConfiguration.GetParameters())
            {
                IAttribute attribute = parameter.GetAttribute(AttributeNames.Value);
                Collection<string> possibleValuesList = GetPossibleValuesOfEditionAttribute(attribute);
                if(possibleValuesList.Contains("LI1"))
                {
                    parameterIdsAssignableToLIs.Add(parameter.Id);
                }
            }
        }

        /// <summary>
        /// Sets the LongLabel of each control that has a parameter code to "CODE label" when a
        /// non-empty long label exists; otherwise it is left as it was.
        /// </summary>
        private void SetLongLabels()
        {
            foreach (KeyValuePair<string, SketchviewControlInfo> pair in sketchviewControlsInfo)
            {
                if (string.IsNullOrEmpty(pair.Value.ParameterCode))
                {
                    continue;
                }
                IExtendedAttribute longLabelAttribute =
                    ramConfiguration.GetParameter(pair.Value.ParameterCode).GetAttribute(AttributeNames.LongLabel);
                if (null != longLabelAttribute)
                {
                    string label = longLabelAttribute.AsString();
                    if (null != label && !string.IsNullOrEmpty(label))
                    {
                        pair.Value.LongLabel = String.Format(CultureInfo.InvariantCulture, "{0} {1}",
                                                             pair.Value.ParameterCode, label);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw MinValue or MaxValue text in invariant culture, through
        /// GetAttributeValue followed by GetAttributeRawValue, or an empty string when either step
        /// gives nothing. The range clamp writes these raw strings back.
        /// </summary>
        private string GetMinMaxRawValue(string parameterId, bool minimum)
        {
            string rangeAttributeId = minimum ? AttributeNames.MinValue : AttributeNames.MaxValue;
            IExtendedAttribute rangeAttribute =
                ramConfiguration.GetParameter(parameterId).GetAttribute(rangeAttributeId);


            string rawValue = string.Empty;
            // GetAttributeValue
            IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
            object[] services =
                servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                       PMServicesType.GetAttributeValue, rangeAttribute);
            if (null != services && services.Length > 0 && null != services[0])
            {
                // Get raw value
                servicesManager = businessPresenter.Kernel.ServicesManager;
                services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetAttributeRawValue, rangeAttribute,
                                                           Convert.ToString(services[0], CultureInfo.InvariantCulture));
                if (null != services && services.Length > 0 && null != services[0])
                {
                    rawValue = Convert.ToString(services[0], CultureInfo.InvariantCulture);
                }
            }

            return rawValue;
        }

        /// <summary>
        /// Converts a raw value to the edit-like text of the parameter's Value attribute and
        /// removes the unit. Empty input or no result gives an empty string.
        /// </summary>
        private string GetEditModeValueFromRawValue(string rawValue, string parameterId)
        {
            string editModeValue = string.Empty;
            IExtendedAttribute valueAttribute =
                ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.Value);
            if (null != valueAttribute && !string.IsNullOrEmpty(rawValue))
            {
                IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                object[] services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetEditLikeValue, valueAttribute,
                                                           rawValue);
                if (null != services && services.Length > 0 && null != services[0])
                {
                    editModeValue =
                        Utilities.GetValueWithoutUnit(services[0].ToString());
                }
            }

            return editModeValue;
        }

        /// <summary>
        /// Copies the CNFS value and renames CNF0, CNF1 and CNF2 to Conf0, Conf1 and Conf2, the
        /// names later passed to deviceModel.GetConfiguration. Any other value is kept as it is.
        /// </summary>
        private void UpdateActiveConfigurationName()
        {
            if (null != activeConfigAttribute)
            {
                activeConfigurationName = activeConfigAttribute.AsString();

                switch (activeConfigurationName)
                {
                    case "CNF0": activeConfigurationName = "Conf0"; break;
                    case "CNF1": activeConfigurationName = "Conf1"; break;
                    case "CNF2": activeConfigurationName = "Conf2"; break;
                }
            }
        }

        /// <summary>
        /// Reads an attribute's value text through GetAttributeValue; a missing attribute or result
        /// gives an empty string.
        /// </summary>
        private string GetDisplayModeValue(string parameterId, string attributeId)
        {
            string value = string.Empty;

            IExtendedAttribute attribute =
                ramConfiguration.GetParameter(parameterId).GetAttribute(attributeId);
            if(null != attribute)
            {
                IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
                object[] services =
                    servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                           PMServicesType.GetAttributeValue, attribute);
                if (null != services && services.Length > 0 && null != services[0])
                {
                    value = services[0].ToString();
                }
            }

            return value;
        }

        /// <summary>
        /// Returns null when GetParameterFromActiveConf finds no parameter, so callers only need to
        /// check the returned attribute.
        /// </summary>
        protected IAttribute GetAttributeOfParameterFromActiveConf(string parameterId, string attributeId)
        {
            IParameter parameter;
            IAttribute attribute = null;

            if (null != (parameter = GetParameterFromActiveConf(parameterId)))
            {
                attribute = parameter.GetAttribute(attributeId);
            }

            return attribute;
        }

        /// <summary>
        /// While online, the parameter comes from the configuration named activeConfigurationName,
        /// for example "Conf1" when CNFS reads "CNF1"; offline it comes from RAM. An empty id or a
        /// missing configuration gives null.
        /// </summary>
        private IParameter GetParameterFromActiveConf(string parameterId)
        {
            IParameter parameter = null;
            if (!string.IsNullOrEmpty(parameterId))
            {
                bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));
                if (isOnline)
                {
                    IConfiguration configuration;
                    if (null != (configuration = deviceModel.GetConfiguration(activeConfigurationName)))
                    {
                        parameter = configuration.GetParameter(parameterId);
                    }
                }
                else
                {
                    parameter = ramConfiguration.GetParameter(parameterId);
                }
            }

            return parameter;
        }

        /// <summary>
        /// Called after SetAttributeValue reported false for a numeric text box. The service first
        /// trims leading zeros from the entered text, then the text is compared with the raw
        /// bounds: below the minimum writes the minimum, above the maximum writes the maximum, and
        /// text that is not a number writes the minimum. With min "0" and max "100", "150" writes
        /// "100". Empty bounds or no trim result leave the attribute unchanged.
        /// </summary>
        private void CheckIfNumericValueWithinRange(SketchviewControlInfo controlInfo, string valueToWrite, IAttribute valueAttribute)
        {
            // Get value ranges
            string maximumRawValue = GetMinMaxRawValue(controlInfo.ParameterCode, false);
            string minimumRawValue = GetMinMaxRawValue(controlInfo.ParameterCode, true);



            // Truncate value with leading and removing leading zeros if necessary
            IServicesManager servicesManager = businessPresenter.Kernel.ServicesManager;
            object[] services;
            services =
                servicesManager.ExecuteInternalService(BusinessModel.ServiceIds.ParametersManager,
                                                       PMServicesType.TrimLeadingZeros, valueAttribute, valueToWrite);
            if (null != services && services.Length > 0 && null != services[0])
            {
                valueToWrite = services[0].ToString();

                // Check ranges
                if (!string.IsNullOrEmpty(minimumRawValue) && !string.IsNullOrEmpty(maximumRawValue))
                {
                    decimal valueToWriteDecimal;
                    // Only a leading sign and a decimal point are allowed, in the current culture,
                    // so surrounding spaces, group separators or an exponent make the parse fail
                    // and lead to the minimum branch.
                    if (decimal.TryParse(valueToWrite, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out valueToWriteDecimal))
                    {
                        // Convert range to number
                        decimal minimumDecimal;
                        decimal maximumDecimal;
                        // The bounds are parsed with decimal.TryParse's default style and the
                        // invariant culture they were formatted with. If either bound fails to
                        // parse, the attribute is left unchanged.
                        if (decimal.TryParse(maximumRawValue, NumberStyles.Number, CultureInfo.InvariantCulture, out maximumDecimal)
                            && decimal.TryParse(minimumRawValue, NumberStyles.Number, CultureInfo.InvariantCulture, out minimumDecimal))
                        {
                            if (valueToWriteDecimal < minimumDecimal)
                            {
                                // Restore value to old minimum
                                valueAttribute.ChangeFrom(this, minimumRawValue);
                            }
                            else if (valueToWriteDecimal > maximumDecimal)
                            {
                                // Restore value to old maximum
                                valueAttribute.ChangeFrom(this, maximumRawValue);
                            }
                        }
                    }
                    else
                    {
                        // Restore value to old minimum
                        valueAttribute.ChangeFrom(this, minimumRawValue);
                    }
                }
            }
        }

        /// <summary>
        /// Sends whether the source bit selected by PR2 is currently set.
        /// </summary>
        private void ActivatePR2()
        {
            bool PR2Active = IsPRxActive(pr2Attribute);

            SendInfoToHMI("PR2Activated", PR2Active);
        }

        private void ActivatePR4()
        {
            string pr2CodeValue = GetCodeOfEnumeration(pr2Attribute.Parent.Id, pr2Attribute.AsDisplayedValue());
            string noValue = GetCodeOfEnumeration(pr2Attribute.Parent.Id, "NO");
            // PR4 is reported active only when its own source bit is set and PR2's code differs
            // from the code whose displayed value is "NO".
            bool PR4Active = IsPRxActive(pr4Attribute) && !string.Equals(pr2CodeValue, noValue);
            SendInfoToHMI("PR4Activated", PR4Active);
        }

        /// <summary>
        /// Offline, the result is always false. Online, the displayed value is turned into its
        /// code, and the code's prefix picks the register; CD is tested before C1 to C4. For
        /// example, the code "C12" reads bit 2 of CMD1. Codes with none of these prefixes, an empty
        /// code included, give false.
        /// </summary>
        private bool IsPRxActive(IAttribute prxAttribute)
        {
            bool isOnline = (null != synchronizedAttribute && string.Equals(synchronizedAttribute.AsString(), SynchronizedYes));
            bool active = false;
            if (isOnline)
            {
                string prxDisplayedValue = prxAttribute.AsDisplayedValue();
                string prxCodeValue = GetCodeOfEnumeration(prxAttribute.Parent.Id, prxDisplayedValue);
                if (prxCodeValue.StartsWith("LI", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsLIActive(prxCodeValue);
                }
                else if (prxCodeValue.StartsWith("CD", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsCMDActive(prxCodeValue);
                }
                else if (prxCodeValue.StartsWith("C1", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsCMD1Active(prxCodeValue);
                }
                else if (prxCodeValue.StartsWith("C2", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsCMD2Active(prxCodeValue);
                }
                else if (prxCodeValue.StartsWith("C3", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsCMD3Active(prxCodeValue);
                }
                else if (prxCodeValue.StartsWith("C4", StringComparison.OrdinalIgnoreCase))
                {
                    active = IsCMD4Active(prxCodeValue);
                }
            }
            return active;
        }
        #endregion operations

        /// <summary>
        /// Returns the code behind a displayed value of the RAM Value attribute, or an empty string
        /// when the attribute is missing or not enumerable.
        /// </summary>
        public string GetCodeOfEnumeration(string parameterId, string displayedValue)
        {
            string code = string.Empty;

            IEnumerableAttribute enumerableAttribute;
            if (null != (enumerableAttribute = (GetAttributeOfParameterFromRAM(parameterId, AttributeNames.Value) as IEnumerableAttribute)))
            {
                code = enumerableAttribute.GetCodeValueFromDisplayedValue(displayedValue);
            }

            return code;
        }

        /// <summary>
        /// Returns null for an empty id, before Initialize has set ramConfiguration, or when the
        /// parameter is missing.
        /// </summary>
        protected IAttribute GetAttributeOfParameterFromRAM(string parameterId, string attributeId)
        {
            if (!string.IsNullOrEmpty(parameterId) && !string.IsNullOrEmpty(attributeId) && null != ramConfiguration)
            {
                IParameter parameter;
                if (null != (parameter = ramConfiguration.GetParameter(parameterId)))
                {
                    return parameter.GetAttribute(attributeId);
                }
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetCodeOfEnumeration: returns the displayed value for a code, or an empty
        /// string when the attribute is not enumerable.
        /// </summary>
        public string GetDisplayedValueOfCode(string parameterId, string code)
        {
            string displayedValue = string.Empty;
            IEnumerableAttribute enumerableAttribute =
                (ramConfiguration.GetParameter(parameterId).GetAttribute(AttributeNames.Value) as IEnumerableAttribute);

            if (null != enumerableAttribute)
            {
                displayedValue = enumerableAttribute.GetDisplayedValueFromCode(code);
            }

            return displayedValue;
        }
    }
}

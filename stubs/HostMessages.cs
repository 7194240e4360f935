// Stand-in for the drive framework's HMI messages and safety messages: what the panel sends to
// its HMI, and the safety statements that the device description gives for some parameters.
using System;
using System.Collections.Generic;

using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace UIMessagesLibrary.UISpecificMessages
{
    public class EventInfo
    {
        public EventInfo(string panelId)
        {
            PanelId = panelId;
        }

        public string PanelId { get; private set; }

        public string InfoId { get; set; }

        public object Value { get; set; }
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyMessages
    {
        public enum SafetyType
        {
            Danger,
            Warning,
            Caution
        }

        public SafetyMessages()
        {
            SafetyParameters = new Dictionary<string, SafetyParameter>();
        }

        public Dictionary<string, SafetyParameter> SafetyParameters { get; private set; }

        /// <summary>
        /// Every parameter of the RAM configuration with a StatementOfHazard attribute, keyed and
        /// named by its id; its other statements, title and SafetyType come from its attributes.
        /// </summary>
        public void FillSafetyDictionaries(IModel model)
        {
            foreach (IParameter parameter in model.GetConfiguration("RAM").GetParameters())
            {
                if (null == parameter.GetAttribute("StatementOfHazard"))
                {
                    continue;
                }

                SafetyCategory category = new SafetyCategory();
                category.StatementOfConsequence = Text(parameter, "StatementOfConsequence");
                category.Title = Text(parameter, "Title");
                category.Type = (SafetyType)Enum.Parse(typeof(SafetyType), Text(parameter, "SafetyType"));

                SafetyParameter safetyParameter = new SafetyParameter();
                safetyParameter.Mnemo = parameter.Id;
                safetyParameter.StatementOfHazard = Text(parameter, "StatementOfHazard");
                safetyParameter.StatementOfAvoidance = Text(parameter, "StatementOfAvoidance");
                safetyParameter.Category = category;
                SafetyParameters[parameter.Id] = safetyParameter;
            }
        }

        private static string Text(IParameter parameter, string attributeId)
        {
            return parameter.GetAttribute(attributeId).AsString();
        }

        public class SafetyParameter
        {
            public string Mnemo { get; set; }

            public string StatementOfAvoidance { get; set; }

            public string StatementOfHazard { get; set; }

            public SafetyCategory Category { get; set; }
        }

        public class SafetyCategory
        {
            public string StatementOfConsequence { get; set; }

            public string Title { get; set; }

            public SafetyType Type { get; set; }
        }
    }
}

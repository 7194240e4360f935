// Stand-in for the drive framework's parameters manager: its brick, its port and the parameter
// services (display, edit and raw forms, checked writes, steps). Computed from the attributes.
using System;
using System.Globalization;
using System.Xml.Linq;

using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Model;

namespace ParametersManager.Architecture
{
    /// <summary>
    /// Paths are segments joined by '|', each KIND#ID: "MDL#Environment|CFG#States|PRM#X|ATB#value".
    /// </summary>
    public class ParametersManagerBrick
    {
        private readonly ParameterTreeNode root;

        public readonly ParameterManagerPort parameterManagerPort;

        public ParametersManagerBrick(string elementId, XElement description)
        {
            root = new ParameterTreeNode(null, elementId, null, description);
            parameterManagerPort = new ParameterManagerPort(this);
        }

        public IModel GetModel(string id)
        {
            return root.GetElement("MDL#" + id) as IModel;
        }

        public object GetElement(string path)
        {
            return root.GetElement(path);
        }
    }

    public class ParameterManagerPort
    {
        private readonly ParametersManagerBrick parametersManager;

        public ParameterManagerPort(ParametersManagerBrick parametersManager)
        {
            this.parametersManager = parametersManager;
        }

        public IAttribute GetAttribute(string path)
        {
            return parametersManager.GetElement(path) as IAttribute;
        }
    }
}

namespace ParametersManager.Services
{
    public enum PMServicesType
    {
        GetAttributeValue,
        GetAttributeEditValue,
        SetAttributeValue,
        GetAttributeRawValue,
        GetEditLikeValue,
        GetIncrementedAttributeValue,
        GetDecrementedAttributeValue,
        TrimLeadingZeros
    }

    /// <summary>
    /// A numeric attribute's text is an invariant decimal; it is shown with the parameter's
    /// DecimalNb decimals (as written without it) and with the attribute's unit.
    /// </summary>
    public static class ParameterServices
    {
        /// <summary>
        /// The service's result, or null when there is none (no attribute, a text that is no
        /// number where one is needed).
        /// </summary>
        public static object Execute(PMServicesType service, IAttribute attribute, string text)
        {
            if (null == attribute)
            {
                return null;
            }

            UInt32EnumAttribute enumeration = attribute as UInt32EnumAttribute;
            TextAttribute textAttribute = attribute as TextAttribute;
            decimal number = 0m;
            bool numeric = null == enumeration && TryGetNumber(attribute.AsString(), out number);
            string unit = null == textAttribute || string.IsNullOrEmpty(textAttribute.Unit) ? string.Empty : " " + textAttribute.Unit;

            switch (service)
            {
                case PMServicesType.GetAttributeValue:
                    return numeric ? Format(attribute, number) + unit : attribute.AsDisplayedValue();
                case PMServicesType.GetAttributeEditValue:
                    return numeric ? Format(attribute, number) : attribute.AsDisplayedValue();
                case PMServicesType.GetAttributeRawValue:
                    if (null != enumeration)
                    {
                        return enumeration.GetCodeValueFromDisplayedValue(text);
                    }
                    return TryGetNumber(text, out number) ? number.ToString(CultureInfo.InvariantCulture) : text;
                case PMServicesType.GetEditLikeValue:
                    if (null != enumeration)
                    {
                        return enumeration.GetDisplayedValueFromCode(text);
                    }
                    return TryGetNumber(text, out number) ? Format(attribute, number) : text;
                case PMServicesType.SetAttributeValue:
                    return SetValue(attribute, enumeration, numeric, text);
                case PMServicesType.GetIncrementedAttributeValue:
                case PMServicesType.GetDecrementedAttributeValue:
                    if (!TryGetNumber(text, out number))
                    {
                        return null;
                    }
                    int decimals = GetDecimals(attribute);
                    decimal step = 1m;
                    for (int index = 0; index < decimals; index++)
                    {
                        step /= 10m;
                    }
                    number += service == PMServicesType.GetIncrementedAttributeValue ? step : -step;
                    return Format(attribute, WithinBounds(attribute, number));
                case PMServicesType.TrimLeadingZeros:
                    return TrimLeadingZeros(text);
                default:
                    return null;
            }
        }

        private static bool SetValue(IAttribute attribute, UInt32EnumAttribute enumeration, bool numeric, string text)
        {
            decimal number;
            bool flag;
            if (null != enumeration)
            {
                string code = enumeration.Allows(text) ? text : enumeration.GetCodeValueFromDisplayedValue(text);
                if (!enumeration.Allows(code))
                {
                    return false;
                }
                text = code;
            }
            else if (numeric)
            {
                if (!TryGetNumber(text, out number) || number != WithinBounds(attribute, number))
                {
                    return false;
                }
                text = number.ToString(CultureInfo.InvariantCulture);
            }
            else if (attribute is BooleanAttribute && !bool.TryParse(text, out flag))
            {
                return false;
            }

            attribute.ChangeFrom(null, text);

            return true;
        }

        /// <summary>
        /// "007.50" gives "7.50", "-0012" gives "-12", "000" gives "0".
        /// </summary>
        private static string TrimLeadingZeros(string text)
        {
            string sign = text.StartsWith("-", StringComparison.Ordinal) ? "-" : string.Empty;
            string digits = text.Substring(sign.Length).TrimStart('0');
            if (0 == digits.Length || digits.StartsWith(".", StringComparison.Ordinal))
            {
                digits = "0" + digits;
            }

            return sign + digits;
        }

        private static bool TryGetNumber(string text, out decimal number)
        {
            int unitSeparator = text.IndexOf(' ');
            string value = unitSeparator < 0 ? text : text.Substring(0, unitSeparator);

            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// The parameter's DecimalNb, or -1 when it has none.
        /// </summary>
        private static int GetDecimals(IAttribute attribute)
        {
            IAttribute decimalNumber = attribute.Parent.GetAttribute("DecimalNb");
            int decimals;

            return null != decimalNumber && int.TryParse(decimalNumber.AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals)
                       ? decimals
                       : -1;
        }

        private static string Format(IAttribute attribute, decimal number)
        {
            int decimals = GetDecimals(attribute);

            return decimals < 0
                       ? number.ToString(CultureInfo.InvariantCulture)
                       : number.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number kept within the parameter's MinValue and MaxValue, where it has them.
        /// </summary>
        private static decimal WithinBounds(IAttribute attribute, decimal number)
        {
            IAttribute minimum = attribute.Parent.GetAttribute("MinValue");
            IAttribute maximum = attribute.Parent.GetAttribute("MaxValue");
            decimal bound;
            if (null != minimum && TryGetNumber(minimum.AsString(), out bound) && number < bound)
            {
                return bound;
            }
            if (null != maximum && TryGetNumber(maximum.AsString(), out bound) && number > bound)
            {
                return bound;
            }

            return number;
        }
    }
}

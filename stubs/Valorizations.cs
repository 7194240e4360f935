// Stand-in for the drive framework's parameter model (models, configurations, groups, parameters
// and their attributes), as a device description file gives it. Only the members the panel and
// this stand-in call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

using ParametersManager.FactoryElements.Parameter.Consultation;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes.Ranges;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        IConfiguration GetConfiguration(string id);

        IGroup GetGroup(string id);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        IParameter GetParameter(string id);

        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Groups
{
    public interface IGroup
    {
        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        string Id { get; }

        IExtendedAttribute GetAttribute(string id);
    }
}

namespace ParametersManager.FactoryElements.Parameter.Consultation
{
    public interface IExtendedAttribute : IAttribute
    {
    }
}

namespace ParametersManager.Valorizations
{
    /// <summary>
    /// One node of a parameters manager's tree, read from the description: the manager's root,
    /// a model (MDL), a configuration (CFG, which may nest), a group (GRP) or a parameter (PRM).
    /// Its children are kept under "KIND#ID", the segments of a path. Attributes (ATB) are leaves.
    /// A group lists, as its text, the ids of parameters of the configuration that its cfg names.
    /// </summary>
    public class ParameterTreeNode : IModel, IConfiguration, IGroup, IParameter
    {
        private readonly Dictionary<string, object> children = new Dictionary<string, object>();
        private readonly List<IParameter> parameters = new List<IParameter>();

        public ParameterTreeNode(ParameterTreeNode parent, string pmId, string path, XElement description)
        {
            Id = (string)description.Attribute("id");

            if (description.Name == "GRP")
            {
                IConfiguration configuration = parent.GetConfiguration((string)description.Attribute("cfg"));
                foreach (string parameterId in description.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    parameters.Add(configuration.GetParameter(parameterId));
                }

                return;
            }

            foreach (XElement child in description.Elements())
            {
                string key = child.Name.LocalName + "#" + (string)child.Attribute("id");
                string childPath = null == path ? key : path + "|" + key;
                object element = child.Name == "ATB"
                                     ? NewAttribute(pmId, childPath, child)
                                     : new ParameterTreeNode(this, pmId, childPath, child);
                children.Add(key, element);
                if (child.Name == "PRM")
                {
                    parameters.Add((IParameter)element);
                }
            }
        }

        public string Id { get; private set; }

        /// <summary>
        /// The element at the path below this node, or null.
        /// </summary>
        public object GetElement(string path)
        {
            object element = this;
            foreach (string segment in path.Split('|'))
            {
                ParameterTreeNode node = element as ParameterTreeNode;
                if (null == node || !node.children.TryGetValue(segment, out element))
                {
                    return null;
                }
            }

            return element;
        }

        public IConfiguration GetConfiguration(string id)
        {
            return GetElement("CFG#" + id) as IConfiguration;
        }

        public IGroup GetGroup(string id)
        {
            return GetElement("GRP#" + id) as IGroup;
        }

        public IParameter GetParameter(string id)
        {
            return GetElement("PRM#" + id) as IParameter;
        }

        public IList<IParameter> GetParameters()
        {
            return parameters;
        }

        public IExtendedAttribute GetAttribute(string id)
        {
            return GetElement("ATB#" + id) as IExtendedAttribute;
        }

        /// <summary>
        /// An attribute with Item children is an enumeration, one whose text is True or False a
        /// boolean, any other one text with an optional unit.
        /// </summary>
        private TextAttribute NewAttribute(string pmId, string path, XElement description)
        {
            string text = description.Value.Trim();
            bool flag;
            if (description.Element("Item") != null)
            {
                return new UInt32EnumAttribute(pmId, path, this, text, description.Elements("Item"));
            }
            if (bool.TryParse(text, out flag))
            {
                return new BooleanAttribute(pmId, path, this, text);
            }

            return new TextAttribute(pmId, path, this, text, (string)description.Attribute("unit"));
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public delegate void AttributeValueChangedEventHandler(object sender, IAttribute attribute);

    public interface IAttribute
    {
        event AttributeValueChangedEventHandler ValueChanged;

        string PMId { get; }

        string Path { get; }

        IParameter Parent { get; }

        IRange Range { get; }

        object Value { get; }

        string AsString();

        bool AsBoolean();

        string AsDisplayedValue();

        void ChangeFrom(object sender, object value);
    }

    /// <summary>
    /// An attribute kept as text. A numeric one holds invariant decimal text, its unit apart.
    /// </summary>
    public class TextAttribute : IExtendedAttribute
    {
        private string text;

        public TextAttribute(string pmId, string path, IParameter parent, string text, string unit)
        {
            PMId = pmId;
            Path = path;
            Parent = parent;
            this.text = text;
            Unit = unit;
        }

        public event AttributeValueChangedEventHandler ValueChanged;

        public string PMId { get; private set; }

        public string Path { get; private set; }

        public IParameter Parent { get; private set; }

        public string Unit { get; private set; }

        public virtual IRange Range
        {
            get { return null; }
        }

        public virtual object Value
        {
            get { return text; }
        }

        public string AsString()
        {
            return text;
        }

        public bool AsBoolean()
        {
            bool flag;
            return bool.TryParse(text, out flag) && flag;
        }

        public virtual string AsDisplayedValue()
        {
            return text;
        }

        /// <summary>
        /// ValueChanged is raised only when the text changes.
        /// </summary>
        public void ChangeFrom(object sender, object value)
        {
            string newText = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (!string.Equals(text, newText))
            {
                text = newText;
                AttributeValueChangedEventHandler handler = ValueChanged;
                if (null != handler)
                {
                    handler(sender, this);
                }
            }
        }
    }

    public class BooleanAttribute : TextAttribute
    {
        public BooleanAttribute(string pmId, string path, IParameter parent, string text)
            : base(pmId, path, parent, text, null)
        {
        }

        public override object Value
        {
            get { return AsBoolean(); }
        }
    }
}

namespace ParametersManager.Valorizations.Attributes.Enum
{
    public interface IEnumerableAttribute
    {
        string GetDisplayedValueFromCode(string code);

        string GetCodeValueFromDisplayedValue(string displayedValue);
    }

    /// <summary>
    /// An enumeration: its text is a code. Each Item has a code, a label (the code when none is
    /// written) and may be marked forbidden.
    /// </summary>
    public class UInt32EnumAttribute : TextAttribute, IEnumerableAttribute
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
        private readonly List<string> forbiddenCodes = new List<string>();

        public UInt32EnumAttribute(string pmId, string path, IParameter parent, string text, IEnumerable<XElement> itemDescriptions)
            : base(pmId, path, parent, text, null)
        {
            foreach (XElement item in itemDescriptions)
            {
                string code = (string)item.Attribute("code");
                items.Add(new KeyValuePair<string, string>(code, (string)item.Attribute("label") ?? code));
                if ((bool?)item.Attribute("forbidden") == true)
                {
                    forbiddenCodes.Add(code);
                }
            }
        }

        public override IRange Range
        {
            get
            {
                List<string> codes = new List<string>();
                foreach (KeyValuePair<string, string> item in items)
                {
                    codes.Add(item.Key);
                }

                return new AttributeRange(new SetRange(codes), new SetRange(new List<string>(forbiddenCodes)));
            }
        }

        public override string AsDisplayedValue()
        {
            return GetDisplayedValueFromCode(AsString());
        }

        /// <summary>
        /// Empty when no item has that code.
        /// </summary>
        public string GetDisplayedValueFromCode(string code)
        {
            foreach (KeyValuePair<string, string> item in items)
            {
                if (string.Equals(item.Key, code))
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Empty when no item has that label.
        /// </summary>
        public string GetCodeValueFromDisplayedValue(string displayedValue)
        {
            foreach (KeyValuePair<string, string> item in items)
            {
                if (string.Equals(item.Value, displayedValue))
                {
                    return item.Key;
                }
            }

            return string.Empty;
        }

        public bool Allows(string code)
        {
            return !string.IsNullOrEmpty(GetDisplayedValueFromCode(code)) && !forbiddenCodes.Contains(code);
        }

        /// <summary>
        /// As the drive does: a code is forbidden or allowed again, and the parameter's
        /// RangeChanged flag toggles.
        /// </summary>
        public void ForbidCode(string code, bool forbidden)
        {
            forbiddenCodes.Remove(code);
            if (forbidden)
            {
                forbiddenCodes.Add(code);
            }

            IAttribute rangeChanged = Parent.GetAttribute("RangeChanged");
            if (null != rangeChanged)
            {
                rangeChanged.ChangeFrom(this, !rangeChanged.AsBoolean());
            }
        }
    }
}

namespace ParametersManager.Valorizations.Attributes.Ranges
{
    public interface IValueRange
    {
    }

    public interface ISetRange : IValueRange
    {
        IEnumerable Values { get; }
    }

    public interface IRange
    {
        IEnumerable<IValueRange> AllowedValues { get; }

        IEnumerable<IValueRange> ForbiddenValues { get; }
    }

    public class SetRange : ISetRange
    {
        public SetRange(IEnumerable values)
        {
            Values = values;
        }

        public IEnumerable Values { get; private set; }
    }

    /// <summary>
    /// One allowed and one forbidden set.
    /// </summary>
    public class AttributeRange : IRange
    {
        public AttributeRange(ISetRange allowed, ISetRange forbidden)
        {
            AllowedValues = new IValueRange[] { allowed };
            ForbiddenValues = new IValueRange[] { forbidden };
        }

        public IEnumerable<IValueRange> AllowedValues { get; private set; }

        public IEnumerable<IValueRange> ForbiddenValues { get; private set; }
    }
}

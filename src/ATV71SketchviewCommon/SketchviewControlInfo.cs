using System.Collections.ObjectModel;

namespace ATV71SketchviewCommon
{
    /// <summary>
    /// What the panel knows of one of its controls: the parameter it shows, and the state sent to
    /// the HMI.
    /// </summary>
    public class SketchviewControlInfo
    {
        public string Id { get; set; }

        public string ParameterCode { get; set; }

        public ValueControlType ValueControlType { get; set; }

        public object Value { get; set; }

        public Collection<string> EnumItems { get; set; }

        public string LongLabel { get; set; }

        public bool ValueControlEnabled { get; set; }
    }
}

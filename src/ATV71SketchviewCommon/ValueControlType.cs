/*
 * Names the three kinds of value control that a panel control can be.
 */
namespace ATV71SketchviewCommon
{
    public enum ValueControlType
    {
        NumericTextBox,
        ComboBox,
        CheckBox
    }
}

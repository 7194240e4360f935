/*
 * Checks Initialize: it refuses a null control list, and given controls it fills enumeration items
 * and long labels from the description and sends the initial autotune and trace states.
 */
using ATV71SketchviewCommon;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void Initialize_fills_controls_and_sends_autotune_and_trace_states()
        {
            Panel panel = new Panel(initialize: false);

            // The panel was built uninitialized, so this is the first call, and a null list
            // returns false.
            Assert.False(panel.Model.Initialize(null));
            // A control without a parameter code keeps the long label it was given.
            panel.AddControl("TitleLabel", null, ValueControlType.NumericTextBox).LongLabel = "Ramps";
            Assert.True(panel.Model.Initialize(panel.Controls));

            // Combo items follow the enumeration order: NO, the six logic inputs, then the
            // command-word sources. The numeric box gets no items.
            Assert.Equal(new[] { "NO", "LI1", "LI2", "LI3", "LI4", "LI5", "LI6", "CD11", "C111", "C211", "C311", "C411" },
                         panel.Controls["Preset2Combo"].EnumItems);
            Assert.Equal(new[] { "No", "Yes" }, panel.Controls["RampAdaptationCheck"].EnumItems);
            Assert.Null(panel.Controls["AccelerationBox"].EnumItems);
            Assert.Equal("ACC Acceleration ramp time", panel.Controls["AccelerationBox"].LongLabel);
            Assert.Equal("PR2 2 preset speeds assignment", panel.Controls["Preset2Combo"].LongLabel);
            Assert.Equal("BRA Ramp adaptation", panel.Controls["RampAdaptationCheck"].LongLabel);
            Assert.Equal("Ramps", panel.Controls["TitleLabel"].LongLabel);
            // Exactly one event of each kind is sent: autotune enabled and trace stopped.
            Assert.Equal(new object[] { true }, panel.Sent("SetAutotuneEnabled"));
            Assert.Equal(new object[] { false }, panel.Sent("StartTrace"));
        }
    }
}

/*
 * Checks reading and writing parameter values through the model. Covered are edit and display
 * forms, writes with clamping and forced writes, the configuration CNFS selects while online, the
 * editing flag, and bounds and steps. Write puts an entry into the control info and calls
 * WriteEditModeValue, whose return value is what the control shows after the write.
 */
using System.Linq;
using System.Xml.Linq;

using ATV71SketchviewCommon;
using DD.SysDev.Architecture;
using Xunit;

namespace Tests
{
    public class ValueTests
    {
        private readonly Panel panel = new Panel();

        private SketchviewControlInfo Acceleration => panel.Controls["AccelerationBox"];

        /// <summary>
        /// The entry goes into the control's Value first, because WriteEditModeValue takes it from
        /// the control info.
        /// </summary>
        private static object Write(Panel panel, string controlId, object value, bool forceWrite = false)
        {
            panel.Controls[controlId].Value = value;
            return panel.Model.WriteEditModeValue(panel.Controls[controlId], forceWrite);
        }

        [Fact]
        public void Reads_edit_current_default_values_and_short_labels()
        {
            // The edit form has no unit (3.0), while the current value adds it (3.0 s). A
            // parameter without a label returns its code as its short label.
            Assert.Equal("3.0", panel.Model.GetEditModeValue(Acceleration));
            Assert.Equal("3.0 s", panel.Model.GetCurrentValue("ACC"));
            Assert.Equal("50.0 Hz", panel.Model.GetDefaultValue("HSP"));
            Assert.Equal("Acceleration", panel.Model.GetShortLabel("ACC"));
            Assert.Equal("LSP", panel.Model.GetShortLabel("LSP"));
        }

        [Fact]
        public void An_accepted_write_is_read_back_and_followed_by_the_control_link()
        {
            // 12.5 s is stored on the drive as 12.5, the editing flag ends cleared, and the
            // control link resends the control.
            Assert.Equal("12.5 s", Write(panel, "AccelerationBox", "12.5 s"));

            Assert.Equal("12.5", panel.Drive("ACC").AsString());
            Assert.False(panel.Drive("ACC", "editing").AsBoolean());
            SketchviewControlInfo sent = Assert.IsType<SketchviewControlInfo>(panel.Last("SetControlValue"));
            Assert.Equal("AccelerationBox", sent.Id);
            Assert.Equal("12.5 s", sent.Value);
        }

        [Fact]
        public void A_combo_or_check_box_writes_one_of_its_items()
        {
            Assert.Equal("LI5", Write(panel, "Preset2Combo", "LI5"));
            // The check box shows No but stores the code NO.
            Assert.Equal("No", Write(panel, "RampAdaptationCheck", "No"));

            Assert.Equal("NO", panel.Drive("BRA").AsString());
        }

        [Theory]
        [InlineData("1500", "999.9 s")]
        [InlineData("-5", "0.1 s")]
        [InlineData("fast", "0.1 s")]
        public void A_refused_numeric_entry_is_clamped(string entry, string expected)
        {
            // 1500 is above the maximum and clamps to 999.9. Both -5 and the non-numeric fast fall
            // to the minimum 0.1.
            Assert.Equal(expected, Write(panel, "AccelerationBox", entry));
        }

        [Fact]
        public void The_same_value_goes_to_the_drive_only_with_force_write()
        {
            // The device brick records written values by parameter id, which shows what actually
            // reached the drive.
            DeviceBrick drive = panel.Kernel.ElementsProvider.GetElement<DeviceBrick>(panel.Kernel.DomainId + "#DEV#Drive#DeviceModule.DD.Device");

            // Writing the value already held sends nothing to the device. With forceWrite true,
            // 3.0 is sent anyway.
            Write(panel, "AccelerationBox", "3.0 s");
            Assert.Empty(drive.WrittenValues);

            Assert.Equal("3.0 s", Write(panel, "AccelerationBox", "3.0 s", true));
            Assert.Equal("3.0", drive.WrittenValues["ACC"]);
        }

        [Fact]
        public void Online_writes_go_to_the_configuration_that_CNFS_names()
        {
            Panel twoConfigurations = new Panel(description =>
            {
                // Copies the Conf0 configuration as Conf1, giving CNFS two configurations to
                // choose from.
                XElement conf0 = Panel.Parameter(description, "ACC", "Conf0").Parent;
                conf0.AddAfterSelf(new XElement(conf0));
                conf0.ElementsAfterSelf("CFG").First().SetAttributeValue("id", "Conf1");
            });
            // Online, writes go to Conf0 until CNFS selects CNF1, and RAM keeps 3.0. Offline,
            // writes go to RAM.
            twoConfigurations.Synchronize(true);
            Write(twoConfigurations, "AccelerationBox", "7.0");
            twoConfigurations.Drive("CNFS").ChangeFrom(this, "CNF1");
            Write(twoConfigurations, "AccelerationBox", "8.0");

            Assert.Equal("7.0", twoConfigurations.Drive("ACC", configuration: "Conf0").AsString());
            Assert.Equal("8.0", twoConfigurations.Drive("ACC", configuration: "Conf1").AsString());
            Assert.Equal("3.0", twoConfigurations.Drive("ACC").AsString());

            twoConfigurations.Synchronize(false);
            Write(twoConfigurations, "AccelerationBox", "9.0");
            Assert.Equal("9.0", twoConfigurations.Drive("ACC").AsString());
        }

        [Fact]
        public void Validation_status_raises_and_lowers_the_editing_flag()
        {
            // Marking the validated status as changed raises the editing flag, and restoring the
            // previous value lowers it.
            panel.Model.MarkParameterValidatedStatusChanged(Acceleration, true);
            Assert.True(panel.Drive("ACC", "editing").AsBoolean());

            panel.Model.RestorePreviouslyValidatedNumericValue(Acceleration);
            Assert.False(panel.Drive("ACC", "editing").AsBoolean());
        }

        [Fact]
        public void Bounds_and_steps_come_in_edit_form()
        {
            Assert.Equal("0.1", panel.Model.GetMinimumEditModeValue("ACC"));
            Assert.Equal("999.9", panel.Model.GetMaximumEditModeValue("ACC"));
            // Incrementing 3.0 s adds one 0.1 step and ignores the unit. Decrementing from the
            // minimum 0.1 stays at 0.1. An empty value or an empty code gives null.
            Assert.Equal("3.1", panel.Model.GetIncrementedEditModeValue("ACC", "3.0 s"));
            Assert.Equal("0.1", panel.Model.GetDecrementedEditModeValue("ACC", "0.1"));
            Assert.Null(panel.Model.GetIncrementedEditModeValue("ACC", ""));
            Assert.Null(panel.Model.GetDecrementedEditModeValue("", "3.0"));
        }
    }
}

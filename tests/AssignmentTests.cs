/*
 * Checks the model's lookups from inputs and Modbus addresses to parameters, safety messages,
 * autotune, enumeration translation and the silence left after teardown. xUnit builds a new class
 * instance for each Fact, so every test starts from an untouched Panel. Tests change drive
 * attributes through Panel.Drive, then read answers from panel.Model or from the recorded Events.
 */
using System.Linq;

using ATV71SketchviewCommon;
using Xunit;

namespace Tests
{
    public class AssignmentTests
    {
        /// <summary>
        /// A new instance per test means attribute changes made by one Fact never leak into
        /// another.
        /// </summary>
        private readonly Panel panel = new Panel();

        [Fact]
        public void Parameters_assigned_to_an_input_are_found_for_LI1_to_LI6_only()
        {
            // In the sample description PR2 starts assigned to LI3 and RRS to LI2, so each of
            // these inputs yields exactly one id or label.
            Assert.Equal(new[] { "PR2" }, panel.Model.GetAssignedParameterIds("LI3"));
            Assert.Equal(new[] { "Reverse assign." }, panel.Model.GetAssignedParameterShortLabels("LI2"));

            // Moving PR2 to the command-word source C111 leaves LI3 with PR4 alone. C111 itself
            // returns empty lists, because lookups cover only LI1 to LI6.
            panel.Drive("PR2").ChangeFrom(this, "C111");
            panel.Drive("PR4").ChangeFrom(this, "LI3");
            Assert.Equal(new[] { "PR4" }, panel.Model.GetAssignedParameterIds("LI3"));
            Assert.Empty(panel.Model.GetAssignedParameterIds("C111"));
            Assert.Empty(panel.Model.GetAssignedParameterShortLabels("C111"));
        }

        [Fact]
        public void An_assignment_change_is_sent_with_the_input_and_the_short_label()
        {
            // Reassigning RRS fires the assignable-parameter link. The control info it sends has
            // an id made of a fixed prefix plus the parameter id, the new input as ParameterCode,
            // and the short label as LongLabel.
            panel.Drive("RRS").ChangeFrom(this, "LI5");

            SketchviewControlInfo sent = Assert.IsType<SketchviewControlInfo>(panel.Last("SetControlValue"));
            Assert.Equal("ParametersAssignableToLI_RRS", sent.Id);
            Assert.Equal("LI5", sent.ParameterCode);
            Assert.Equal("Reverse assign.", sent.LongLabel);
        }

        [Fact]
        public void Setting_parameters_are_looked_up_by_Modbus_address_and_label()
        {
            // The text is the code, a colon and the label when a label exists; otherwise it is the
            // bare code, as for LSP. An unknown address gives null, and an unknown text gives
            // address 0.
            Assert.Equal("ACC : Acceleration", panel.Model.GetAssignedParameterText(9001));
            Assert.Equal("LSP", panel.Model.GetAssignedParameterText(3105));
            Assert.Null(panel.Model.GetAssignedParameterText(1));
            Assert.Equal(3104, panel.Model.GetAssignedParameterAddress("HSP : High speed"));
            Assert.Equal(0, panel.Model.GetAssignedParameterAddress("Unknown"));
            // OrderBy keeps the comparison independent of the order in which GetParametersList
            // returns its items.
            Assert.Equal(new[] { "ACC : Acceleration", "DEC : Deceleration", "HSP : High speed", "LSP" },
                         panel.Model.GetParametersList(panel.Model.SettingParameterShortLabels).OrderBy(text => text));
        }

        [Fact]
        public void Safety_messages_come_from_the_description()
        {
            // The message array holds the code, the instruction, the hazard, and then a nested
            // array of three more strings. ACC has no safety message, so it gives null.
            object[] message = Assert.IsType<object[]>(panel.Model.GetSafetyMessage("HSP"));

            Assert.Equal("HSP", message[0]);
            Assert.Equal("Check the machine can run at this speed", message[1]);
            Assert.Equal("Unexpected speed of the motor", message[2]);
            Assert.Equal(new object[] { "Death or serious injury", "High speed", "Warning" }, message[3]);
            Assert.Null(panel.Model.GetSafetyMessage("ACC"));
        }

        [Fact]
        public void Autotune_runs_only_when_the_drive_offers_it()
        {
            Assert.True(panel.Model.ExecuteAutotune());

            // Removing only the asynchronous attribute from the Brick element makes
            // ExecuteAutotune return false.
            Panel withoutAutotune = new Panel(description => description.Element("Brick").SetAttributeValue("asynchronous", null));
            Assert.False(withoutAutotune.Model.ExecuteAutotune());
        }

        [Fact]
        public void Enumeration_codes_and_displayed_values_are_translated()
        {
            Assert.Equal("CNF1", panel.Model.GetCodeOfEnumeration("CNFS", "Configuration 1"));
            Assert.Equal("Yes", panel.Model.GetDisplayedValueOfCode("BRA", "YES"));
            // ACC is numeric, not an enumeration, so both translations fall back to an empty
            // string.
            Assert.Equal(string.Empty, panel.Model.GetCodeOfEnumeration("ACC", "3.0"));
            Assert.Equal(string.Empty, panel.Model.GetDisplayedValueOfCode("ACC", "3.0"));
        }

        [Fact]
        public void Nothing_is_sent_for_what_teardown_removed()
        {
            // The panel goes online first, so the later changes reach paths that act only while
            // synchronized.
            panel.Synchronize(true);
            panel.Model.UnlinkWithDeviceParameters();
            panel.Model.UnlinkWithLIAssignableParameters();
            panel.Model.UnregisterValueChangedHandlers();
            // Clearing after teardown means any event raised later fails the final assertion.
            panel.Events.Clear();

            // Each change below pokes one link or handler that teardown should have cut: value,
            // readonly flag, assignment, command register, preset source, forced-local state,
            // synchronization and autotune status.
            panel.Drive("ACC").ChangeFrom(this, "4.5");
            panel.Drive("PR2", "readonly").ChangeFrom(this, true);
            panel.Drive("RRS").ChangeFrom(this, "LI5");
            panel.Drive("CMD1").ChangeFrom(this, "1024");
            panel.Drive("PR2").ChangeFrom(this, "NO");
            panel.State("CFG#DeviceStates|PRM#ForcedLocal").ChangeFrom(this, true);
            panel.Synchronize(false);
            panel.AutotuneEnabled().ChangeFrom(this, false);

            Assert.Empty(panel.Events);

            Panel withoutStates = new Panel(description =>
            {
                // In the second case the system device manager and the autotune enabled attribute
                // are removed. Unregistering must still complete, and a register change must still
                // send nothing.
                description.Elements("Manager").First(manager => ((string)manager.Attribute("id")).StartsWith("#SystemDeviceModule")).Remove();
                description.Descendants("ATB").First(attribute => (string)attribute.Attribute("id") == "enabled").Remove();
            });
            withoutStates.Model.UnregisterValueChangedHandlers();
            withoutStates.Drive("CMD1").ChangeFrom(this, "1024");
            Assert.Empty(withoutStates.Events);
        }
    }
}

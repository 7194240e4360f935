/*
 * Checks how drive-side and system-side changes turn into HMI events. Covered are value and format
 * updates of linked controls, dropped notifications, forced-local disabling, and preset activation
 * computed from assignment sources and register bits. Each test changes attributes through
 * Panel.Drive or Panel.State, then inspects the events the presenter raised through Sent and Last.
 */
using ATV71SketchviewCommon;
using ParametersManager.Valorizations.Attributes.Enum;
using Xunit;

namespace Tests
{
    public class NotificationTests
    {
        private readonly Panel panel = new Panel();

        /// <summary>
        /// Fails the test unless the most recent SetControlValue event carries a control info.
        /// </summary>
        private SketchviewControlInfo LastControlSent()
        {
            return Assert.IsType<SketchviewControlInfo>(panel.Last("SetControlValue"));
        }

        [Fact]
        public void Drive_side_changes_reach_the_HMI_through_the_links()
        {
            panel.Drive("ACC").ChangeFrom(this, "4.5");
            // The sent value is the raw value with its unit appended, shown with one decimal.
            Assert.Equal("4.5 s", LastControlSent().Value);

            // Raising DecimalNb to 2 resends ACC with two decimals, so 4.5 becomes 4.50 s.
            panel.Drive("ACC", "DecimalNb").ChangeFrom(this, "2");
            Assert.Equal("4.50 s", LastControlSent().Value);

            panel.Drive("PR2", "readonly").ChangeFrom(this, true);
            Assert.Equal("Preset2Combo", LastControlSent().Id);
            Assert.False(LastControlSent().ValueControlEnabled);

            ((UInt32EnumAttribute)panel.Drive("PR2")).ForbidCode("LI4", true);
            Assert.Equal("Preset2Combo", LastControlSent().Id);
            Assert.DoesNotContain("LI4", LastControlSent().EnumItems);
            Assert.Contains("LI5", LastControlSent().EnumItems);
        }

        [Fact]
        public void Notifications_without_id_or_value_or_with_an_unknown_id_send_nothing()
        {
            // A null id, a null value, an unknown id, and an unknown id carrying a suffix each
            // send nothing.
            panel.Model.OnNotificationLinkedDataHasChanged(null, "1");
            panel.Model.OnNotificationLinkedDataHasChanged("AccelerationBox", null);
            panel.Model.OnNotificationLinkedDataHasChanged("Unknown", "1");
            panel.Model.OnNotificationLinkedDataHasChanged("Unknown_Range", "1");

            Assert.Empty(panel.Events);
        }

        [Fact]
        public void A_control_id_is_dispatched_before_prefix_and_suffixes()
        {
            // The panel is built uninitialized so that a suffixed control can be registered before
            // Initialize reads the control list.
            Panel suffixed = new Panel(initialize: false);
            suffixed.AddControl("Speed_ReadOnly", "HSP", ValueControlType.NumericTextBox);
            suffixed.Model.Initialize(suffixed.Controls);

            // The full id Speed_ReadOnly matches a registered control, so it is answered as that
            // control with the HSP value 50.0 Hz, even though the notified value is true.
            suffixed.Model.OnNotificationLinkedDataHasChanged("Speed_ReadOnly", true);

            SketchviewControlInfo sent = Assert.IsType<SketchviewControlInfo>(suffixed.Last("SetControlValue"));
            Assert.Equal("Speed_ReadOnly", sent.Id);
            Assert.Equal("50.0 Hz", sent.Value);
        }

        [Fact]
        public void Forced_local_disables_every_control_while_online()
        {
            panel.Synchronize(true);
            panel.State("CFG#DeviceStates|PRM#ForcedLocal").ChangeFrom(this, true);
            // With three controls, forcing local sends one disabled SetControlValue per control.
            // Releasing it sends three more, six in all, each enabled.
            Assert.Equal(3, panel.Sent("SetControlValue").Length);
            Assert.All(panel.Controls.Values, control => Assert.False(control.ValueControlEnabled));

            panel.State("CFG#DeviceStates|PRM#ForcedLocal").ChangeFrom(this, false);
            Assert.Equal(6, panel.Sent("SetControlValue").Length);
            Assert.All(panel.Controls.Values, control => Assert.True(control.ValueControlEnabled));
        }

        [Fact]
        public void Presets_are_activated_from_their_source_bits_and_only_online()
        {
            // IL1R 5 has bits 0 and 2 set, and PR2 is on LI3. Offline, PR2 is still reported
            // inactive; going online re-evaluates both presets.
            panel.Drive("IL1R").ChangeFrom(this, "5");
            Assert.Equal(false, panel.Last("PR2Activated"));

            panel.Synchronize(true);
            Assert.Equal(true, panel.Last("PR2Activated"));
            Assert.Equal(false, panel.Last("PR4Activated"));

            // Writing 1024 to CMD1 makes PR4 active, so PR4's source reads that register.
            panel.Drive("CMD1").ChangeFrom(this, "1024");
            Assert.Equal(true, panel.Last("PR4Activated"));

            // Moving PR2 to LI2, whose bit is clear in 5, deactivates it.
            panel.Drive("PR2").ChangeFrom(this, "LI2");
            Assert.Equal(false, panel.Last("PR2Activated"));

            // Going offline sends both presets as inactive, whatever their bits.
            panel.Synchronize(false);
            Assert.Equal(false, panel.Last("PR4Activated"));
        }

        [Theory]
        [InlineData("CD11", "CMD")]
        [InlineData("C111", "CMD1")]
        [InlineData("C211", "CMD2")]
        [InlineData("C311", "CMD3")]
        [InlineData("C411", "CMD4")]
        public void Each_source_prefix_reads_its_own_register(string source, string register)
        {
            // Each command-word source reads its own register. PR2 is inactive right after the
            // reassignment, and writing 1024 to the matching register activates it.
            panel.Synchronize(true);
            panel.Drive("PR2").ChangeFrom(this, source);
            Assert.Equal(false, panel.Last("PR2Activated"));

            panel.Drive(register).ChangeFrom(this, "1024");
            Assert.Equal(true, panel.Last("PR2Activated"));
        }

        [Fact]
        public void PR4_is_inactive_while_PR2_is_NO()
        {
            panel.Synchronize(true);
            panel.Drive("PR4").ChangeFrom(this, "LI3");
            Assert.Equal(true, panel.Last("PR4Activated"));

            // PR2 set to NO forces PR4 inactive, even though LI3 is still PR4's source.
            panel.Drive("PR2").ChangeFrom(this, "NO");
            Assert.Equal(false, panel.Last("PR4Activated"));
        }

        [Fact]
        public void Activation_motor_and_autotune_states_are_sent_as_they_change()
        {
            // PR4Activated is sent twice, once for its own state and once more when PR2's
            // activation changes.
            panel.State("CFG#SketchviewStates|PRM#PR4Activation").ChangeFrom(this, true);
            panel.State("CFG#SketchviewStates|PRM#PR2Activation").ChangeFrom(this, true);
            Assert.Equal(new object[] { true }, panel.Sent("PR2Activated"));
            Assert.Equal(new object[] { true, true }, panel.Sent("PR4Activated"));

            // MotorRunning true is forwarded as StartTrace true.
            panel.State("CFG#DeviceStates|PRM#MotorRunning").ChangeFrom(this, true);
            Assert.Equal(true, panel.Last("StartTrace"));

            panel.AutotuneEnabled().ChangeFrom(this, false);
            Assert.Equal(false, panel.Last("SetAutotuneEnabled"));
        }
    }
}

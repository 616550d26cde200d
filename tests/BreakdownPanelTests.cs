/*
 * Drives the breakdown panel through the example host, feeding it the same input lines the program
 * reads and comparing the lit icon names, in descriptor field order, after each batch. xUnit
 * builds a new class instance for each test, so each fact starts from a fresh host with an empty
 * bus and a shut gate.
 */
using BreakdownHud;
using TellaDor.Services;
using UnityEngine.UI;
using VehicleDynamics;
using Xunit;

namespace TellaDor.HUD.Tests {
    /// <summary>
    /// Each job of the breakdown panel, driven through the example's host as the program joins it.
    /// </summary>
    public class BreakdownPanelTests {
        readonly BreakdownHudHost _host = new BreakdownHudHost();

        /// <summary>
        /// Applies the lines in order and returns the lit names joined by spaces, or an empty
        /// string when none are lit; with no lines it only reads the current state.
        /// </summary>
        string Shown(params string[] lines) {
            foreach (string line in lines)
                _host.Apply(line);
            return string.Join(" ", _host.VisibleIcons());
        }

        [Fact]
        public void PrimaryIconsWaitForTheGateAndTheEngineIconJoinsFailureAndOverheating() {
            // With the engine off and no key state yet the gate is shut, so the stored NoFuel
            // value only shows once the engine starts.
            Assert.Equal("", Shown("NoFuel true"));
            Assert.Equal("FuelFailure AdditionalInfoFrame", Shown("EngineRunning true"));
            // Overheating lights MotorFailure too; clearing it drops MotorFailure unless
            // EngineFailure is also set.
            Assert.Equal("FuelFailure OverHeatedMotor MotorFailure AdditionalInfoFrame", Shown("Overheating true"));
            Assert.Equal("FuelFailure AdditionalInfoFrame", Shown("Overheating false"));
            Assert.Equal("FuelFailure MotorFailure AdditionalInfoFrame", Shown("EngineFailure true"));
            Assert.Equal("FuelFailure MotorFailure AdditionalInfoFrame", Shown("Overheating true", "Overheating false"));
        }

        [Fact]
        public void OnlyTheNewestAdditionalIconIsLit() {
            // Each newer additional breakdown replaces the lit one, and clearing it leaves only
            // the frame.
            Assert.Equal("Puncture AdditionalInfoFrame", Shown("EngineRunning true", "Puncture true"));
            Assert.Equal("ClutchBroken AdditionalInfoFrame", Shown("ClutchBroken true"));
            // The bus passes on no value that did not change.
            Assert.Equal("ClutchBroken AdditionalInfoFrame", Shown("Puncture true"));
            Assert.Equal("AdditionalInfoFrame", Shown("ClutchBroken false"));
        }

        [Fact]
        public void DoorOrRampFailureShowsTheLockedDoorWarningForThreeSeconds() {
            Assert.Equal("LockedDoors AdditionalInfoFrame", Shown("EngineRunning true", "ClutchBroken true", "door 1"));
            Assert.Equal("LockedDoors AdditionalInfoFrame", Shown("wait 2.5"));
            // 2.5 plus 0.5 reaches the three-second wait exactly, and a routine resumes once its
            // resume time is no longer above the clock, so the warning ends here and ClutchBroken
            // returns.
            Assert.Equal("ClutchBroken AdditionalInfoFrame", Shown("wait 0.5"));
            Assert.Equal("LockedDoors AdditionalInfoFrame", Shown("ramp"));
            Assert.Equal("ClutchBroken AdditionalInfoFrame", Shown("wait 3"));
            // Stopping the engine cancels the pending timer.
            Assert.Equal("AdditionalInfoFrame", Shown("door 0", "EngineRunning false", "EngineRunning true", "wait 3"));
            Assert.Equal("", Shown("EngineRunning false", "door 0"));
        }

        [Fact]
        public void TheLockedDoorWarningBringsBackNoClearedIcon() {
            // When the warning ends, it restores only icons whose breakdown is still set, whether
            // that breakdown was cleared before or during the warning.
            Assert.Equal("AdditionalInfoFrame", Shown("EngineRunning true", "Puncture true", "Puncture false", "door 0", "wait 3"));
            Assert.Equal("AdditionalInfoFrame", Shown("Puncture true", "door 0", "Puncture false", "wait 3"));
        }

        [Fact]
        public void PlainIndicatorsFollowTheirKeysTyrePressureIncluded() {
            Assert.Equal("OilFailure AdditionalInfoFrame", Shown("EngineRunning true", "OilFailure true"));
            Assert.Equal("TirePressure OilFailure AdditionalInfoFrame", Shown("TirePressureFailure true"));
            Assert.Equal("OilFailure AdditionalInfoFrame", Shown("TirePressureFailure false"));
            // Stopping the engine while the key state is still unknown hides even the plain
            // indicators.
            Assert.Equal("", Shown("TirePressureFailure true", "EngineRunning false"));
        }

        [Fact]
        public void TheGateShowsTheBusValuesAndHidesEveryIcon() {
            Assert.Equal("", Shown("EngineRunning true", "NoFuel true", "EngineFailure true", "OilFailure true", "EngineRunning false"));
            // Key state 0 with the engine off opens the gate, which redisplays every icon whose
            // bus value is true; state 1 shuts it again.
            Assert.Equal("FuelFailure MotorFailure OilFailure AdditionalInfoFrame", Shown("KeyState 0"));
            Assert.Equal("", Shown("KeyState 1"));
            Assert.Equal("FuelFailure MotorFailure OilFailure AdditionalInfoFrame", Shown("EngineRunning true"));
        }

        [Fact]
        public void ThePanelStartsHiddenAndStopsOnClose() {
            Assert.Equal("", Shown());
            // After close the panel has left the bus, so later inputs and the pending timer leave
            // the shown icons as they were.
            string shown = Shown("EngineRunning true", "NoFuel true", "door 0", "close");
            Assert.Equal("FuelFailure LockedDoors AdditionalInfoFrame", shown);
            Assert.Equal(shown, Shown("NoFuel false", "Puncture true", "ramp", "wait 3", "EngineRunning false"));
        }

        [Theory]
        [InlineData("Puncture FuelFailure")]
        [InlineData("MotorFailure")]
        [InlineData("LockedDoors")]
        public void UnassignedIconsAreSkippedAndTheRestStillWork(string unassigned) {
            // The named slots stay null, and no later step may light them or fail on them.
            BreakdownHudHost host = new BreakdownHudHost(unassigned.Split(' '));
            string[] lines = { "EngineRunning true", "NoFuel true", "Overheating true", "Puncture true",
                "ClutchBroken true", "door 1", "wait 3", "OilFailure true", "EngineRunning false", "KeyState 0" };
            foreach (string line in lines) {
                host.Apply(line);
                foreach (string icon in unassigned.Split(' '))
                    Assert.DoesNotContain(icon, host.VisibleIcons());
            }
            // The final KeyState 0 reopens the gate after the engine stops, so these icons show
            // again.
            Assert.Contains("OverHeatedMotor", host.VisibleIcons());
            Assert.Contains("OilFailure", host.VisibleIcons());
        }

        [Fact]
        public void AHandlerBuiltFromABPDescriptorDrivesItsIcons() {
            // Only FuelFailure is assigned, and the handler is built directly, outside any screen.
            HDES_BP_Breakdown descriptor = new HDES_BP_Breakdown { FuelFailure = new Image() };
            BreakdownHandler handler = new BreakdownHandler(descriptor, new CoroutineService());
            handler.SetBreakdownState(Breakdown.Id.NoFuel, true);
            Assert.Equal(0f, descriptor.FuelFailure.color.a);
            // A running engine opens the gate, so the same breakdown now lights the icon at full
            // alpha.
            handler.IsEngineRunning = true;
            handler.SetBreakdownState(Breakdown.Id.NoFuel, true);
            Assert.Equal(1f, descriptor.FuelFailure.color.a);
        }
    }
}

using UnityEngine.UI;

namespace TellaDor.HUD {
    /// <summary>
    /// What a panel is built from: the scene objects it drives.
    /// </summary>
    public interface IHComponentDescriptor {
    }

    /// <summary>
    /// The breakdown panel's icons; an icon left unassigned in the scene stays null.
    /// </summary>
    public class HDES_Breakdown : IHComponentDescriptor {
        public Image FuelFailure;
        public Image OverHeatedMotor;
        public Image MotorFailure;
        public Image LightsFailure;
        public Image ServiceBrake;
        public Image SteeringSystemFailure;
        public Image WheelMisalingnment;
        public Image Puncture;
        public Image SuspensionFailure;
        public Image ClutchBroken;
        public Image LockedDoors;
        public Image TirePressure;
        public Image OilFailure;
        public Image MotorPreheating;
        public Image MotorOilPressure;
        public Image BatteryFailure;
        public Image BrokenWheel;
        public Image BrokenRearview;
        public Image LowCooling;
        public Image AdditionalInfoFrame;
    }

    public class HDES_BP_Breakdown : HDES_Breakdown {
    }
}

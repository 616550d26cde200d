using VehicleDynamics;

namespace TellaDor.Services {
    /// <summary>
    /// Hands the panels the vehicle that the simulator drives.
    /// </summary>
    public class VehicleService {
        public VehicleService(Vehicle mainVehicle) {
            MainVehicle = mainVehicle;
        }

        public Vehicle MainVehicle { get; }
    }
}

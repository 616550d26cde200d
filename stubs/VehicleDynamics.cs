// Stand-in for the vehicle simulation library, which can't be had here: the breakdown ids, the
// vehicle with its interior components, and a door collection and a ramp that report failures.
using System;

namespace VehicleDynamics {
    public static class Breakdown {
        public enum Id {
            NoFuel,
            Overheating,
            EngineFailure,
            LightsFailure,
            BrakeFailure,
            SteeringBroken,
            WheelMisalignment,
            Puncture,
            SuspensionFailure,
            ClutchBroken
        }
    }

    public class Door {
    }

    public interface IDoorCollection {
        event Action<int, Door> OnCloseFailed;
    }

    public interface IRampControl {
        event Action OnRetractingFailed;
    }

    public class DoorCollection : IDoorCollection {
        readonly Door[] _doors;

        public DoorCollection(int count) {
            _doors = new Door[count];
            for (int i = 0; i < count; i++)
                _doors[i] = new Door();
        }

        public event Action<int, Door> OnCloseFailed;

        /// <summary>
        /// Door index failed to close.
        /// </summary>
        public void FailToClose(int index) {
            OnCloseFailed?.Invoke(index, _doors[index]);
        }
    }

    public class RampControl : IRampControl {
        public event Action OnRetractingFailed;

        public void FailToRetract() {
            OnRetractingFailed?.Invoke();
        }
    }

    /// <summary>
    /// The simulated vehicle; its interior components are the ones it is built with.
    /// </summary>
    public class Vehicle {
        public Vehicle(params object[] interiorComponents) {
            Dynamics = new VehicleController(interiorComponents);
        }

        public VehicleController Dynamics { get; }
    }

    public class VehicleController {
        readonly object[] _interiorComponents;

        public VehicleController(object[] interiorComponents) {
            _interiorComponents = interiorComponents;
        }

        /// <summary>
        /// The interior component of type T that the vehicle holds, else null.
        /// </summary>
        public T GetInteriorComponent<T>() where T : class {
            foreach (object component in _interiorComponents)
                if (component is T found)
                    return found;
            return null;
        }
    }
}

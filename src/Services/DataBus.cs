using System;
using System.Collections.Generic;

namespace TellaDor.Services {
    public enum DataBusKey {
        EngineRunning,
        KeyState,
        NoFuel,
        Overheating,
        EngineFailure,
        LightsFailure,
        BrakeFailure,
        SteeringBroken,
        ClutchBroken,
        Puncture,
        SuspensionFailure,
        WheelMisalignment,
        TirePressureFailure,
        OilFailure,
        MotorPreheating,
        MotorOilPressure,
        BatteryFailure,
        BrokenWheel,
        BrokenRearview,
        LowCooling
    }

    public class DataBusObject {
        public DataBusObject(DataBusKey key, object value) {
            Key = key;
            Value = value;
        }

        public DataBusKey Key { get; }
        public object Value { get; }
    }

    /// <summary>
    /// Holds the simulator's current values by key and tells each key's subscribers when its value
    /// changes.
    /// </summary>
    public class DataBus {
        readonly Dictionary<DataBusKey, object> _values = new Dictionary<DataBusKey, object>();
        readonly Dictionary<DataBusKey, Action<DataBusObject>> _subscribers =
            new Dictionary<DataBusKey, Action<DataBusObject>>();

        public void SubscribeOnChangeValue(DataBusKey key, Action<DataBusObject> handler) {
            _subscribers.TryGetValue(key, out Action<DataBusObject> handlers);
            _subscribers[key] = handlers + handler;
        }

        public void UnsubscribeOnChangeValue(DataBusKey key, Action<DataBusObject> handler) {
            _subscribers.TryGetValue(key, out Action<DataBusObject> handlers);
            _subscribers[key] = handlers - handler;
        }

        /// <summary>
        /// The current value of key, or null while the simulator has not set it.
        /// </summary>
        public object GetValue(DataBusKey key) {
            _values.TryGetValue(key, out object value);
            return value;
        }

        /// <summary>
        /// Stores the value; the subscribers hear of it only when it differs from the one before.
        /// </summary>
        public void SetValue(DataBusKey key, object value) {
            if (Equals(GetValue(key), value))
                return;

            _values[key] = value;
            if (_subscribers.TryGetValue(key, out Action<DataBusObject> handlers))
                handlers?.Invoke(new DataBusObject(key, value));
        }
    }
}

/*
 * Connects the HUD breakdown panel to the vehicle by subscribing to data bus keys and to door and
 * ramp failure events, then forwarding each value to a BreakdownHandler that owns the icon images.
 * The panel's engine-running and key-state setters are copied into that handler, so both apply the
 * same visibility gate. The engine-failure icon shows whenever either the overheating flag or the
 * engine-failure flag is set. A door close failure or a ramp retract failure raises the timed
 * locked-door warning. InitializeComponent must run first, since the other members use the handler
 * and descriptor it sets.
 */
using VehicleDynamics;
using TellaDor.Services;

namespace TellaDor.HUD {
    public class HCOM_BreakdownHandler : GenericPanelHandler {
        HDES_Breakdown _descriptor;

        BreakdownHandler _breakdownHandler;
        private IDoorCollection _doorCollection;
        private IRampControl _rampControl;

        /// <summary>
        /// Latest overheating and engine-failure flags from the bus. The engine icon is lit by
        /// their OR, so both are kept and the icon clears only when neither holds.
        /// </summary>
        bool _isOverheatingFailure;
        bool _isEngineFailure;

        /// <summary>
        /// Only the setter is overridden, so reads still come from the base. Each write is copied
        /// to the handler so its gate sees the same value.
        /// </summary>
        protected override bool IsEngineRunning {
            set {
                base.IsEngineRunning = value;
                _breakdownHandler.IsEngineRunning = value;
            }
        }

        /// <summary>
        /// Same copying as IsEngineRunning, for the key state that opens the gate at 0.
        /// </summary>
        protected override int KeyState {
            set {
                base.KeyState = value;
                _breakdownHandler.KeyState = value;
            }
        }

        /// <summary>
        /// The handler is created before base.InitializeComponent because the overridden setters
        /// dereference it, and any write to them before it exists would throw. The door and ramp
        /// components are looked up on the main vehicle and may be absent, so subscriptions check
        /// them first.
        /// </summary>
        public override void InitializeComponent(IHScreen screen, IHComponentDescriptor descriptor) {
            _descriptor = (HDES_Breakdown) descriptor;
            _breakdownHandler = new BreakdownHandler(_descriptor, this.coroutineService);
            base.InitializeComponent(screen, descriptor);
            _doorCollection = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IDoorCollection>();
            _rampControl = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IRampControl>();
            Initialized = true;
        }

        /// <summary>
        /// After the base sets its values, all handler-owned icons and the door warning are hidden.
        /// TirePressure is hidden separately because the handler does not track it.
        /// </summary>
        protected override void SetInitialValues() {
            base.SetInitialValues();
            _breakdownHandler.ShutoffAdditiontalBreakdowns();
            if (ObjectUtil.IsNotNull(_descriptor.TirePressure))
                SetActive(_descriptor.TirePressure, false);
        }

        /// <summary>
        /// Registers each present image with the base panel under its bus key, including icons such
        /// as oil, battery and tire pressure that the BreakdownHandler does not hold.
        /// </summary>
        protected override void InitDict() {
            if (_descriptor.ServiceBrake)
                AddSprite(DataBusKey.BrakeFailure, _descriptor.ServiceBrake);

            if (_descriptor.SteeringSystemFailure)
                AddSprite(DataBusKey.SteeringBroken, _descriptor.SteeringSystemFailure);

            if (_descriptor.FuelFailure)
                AddSprite(DataBusKey.NoFuel, _descriptor.FuelFailure);

            if (ObjectUtil.IsNotNull(_descriptor.OverHeatedMotor))
                AddSprite(DataBusKey.Overheating, _descriptor.OverHeatedMotor);

            if (ObjectUtil.IsNotNull(_descriptor.MotorFailure))
                AddSprite(DataBusKey.EngineFailure, _descriptor.MotorFailure);

            if (_descriptor.LightsFailure != null)
                AddSprite(DataBusKey.LightsFailure, _descriptor.LightsFailure);

            if (_descriptor.OilFailure)
                AddSprite(DataBusKey.OilFailure, _descriptor.OilFailure);

            if (_descriptor.MotorPreheating)
                AddSprite(DataBusKey.MotorPreheating, _descriptor.MotorPreheating);

            if (_descriptor.MotorOilPressure)
                AddSprite(DataBusKey.MotorOilPressure, _descriptor.MotorOilPressure);

            if (_descriptor.BatteryFailure)
                AddSprite(DataBusKey.BatteryFailure, _descriptor.BatteryFailure);

            if (_descriptor.BrokenWheel)
                AddSprite(DataBusKey.BrokenWheel, _descriptor.BrokenWheel);

            if (_descriptor.BrokenRearview)
                AddSprite(DataBusKey.BrokenRearview, _descriptor.BrokenRearview);

            if (_descriptor.LowCooling)
                AddSprite(DataBusKey.LowCooling, _descriptor.LowCooling);

            if (_descriptor.TirePressure)
                AddSprite(DataBusKey.TirePressureFailure, _descriptor.TirePressure);
        }

        /// <summary>
        /// Each subscription is guarded by the same check as in UnsubscribeToBus, so every handler
        /// added here is removed there as long as the descriptor images are unchanged.
        /// </summary>
        protected override void SubscribeToBus() {
            base.SubscribeToBus();

            if (_descriptor.MotorFailure != null)
                databus.SubscribeOnChangeValue(DataBusKey.EngineFailure, OnEngineFailure);

            if (_descriptor.OverHeatedMotor != null)
                databus.SubscribeOnChangeValue(DataBusKey.Overheating, OnOverheating);

            if (_descriptor.FuelFailure != null)
                databus.SubscribeOnChangeValue(DataBusKey.NoFuel, OnNoFuel);

            if (_descriptor.LightsFailure != null)
                databus.SubscribeOnChangeValue(DataBusKey.LightsFailure, OnLightsFailure);

            if (_descriptor.ServiceBrake != null)
                databus.SubscribeOnChangeValue(DataBusKey.BrakeFailure, OnBrakeFailure);

            if (_descriptor.SteeringSystemFailure != null)
                databus.SubscribeOnChangeValue(DataBusKey.SteeringBroken, OnSteeringBroken);

            if (_descriptor.ClutchBroken != null)
                databus.SubscribeOnChangeValue(DataBusKey.ClutchBroken, OnClutchBroken);

            if (_descriptor.Puncture != null)
                databus.SubscribeOnChangeValue(DataBusKey.Puncture, OnPuncture);

            if (_descriptor.SuspensionFailure != null)
                databus.SubscribeOnChangeValue(DataBusKey.SuspensionFailure, OnSuspensionFailure);

            if (_descriptor.WheelMisalingnment != null)
                databus.SubscribeOnChangeValue(DataBusKey.WheelMisalignment, OnWheelMisalignment);

            // Tire pressure goes to the base's ApplyOnPanel rather than to the BreakdownHandler.
            if (_descriptor.TirePressure != null)
                databus.SubscribeOnChangeValue(DataBusKey.TirePressureFailure, ApplyOnPanel);

            // Both the door close failure and the ramp retract failure lead to the locked-door
            // warning.
            if (ObjectUtil.IsNotNull(_doorCollection))
                _doorCollection.OnCloseFailed += OnCloseFailed;

            if (ObjectUtil.IsNotNull(_rampControl))
                _rampControl.OnRetractingFailed += OnRetractingFailed;
        }

        protected override void UnsubscribeToBus() {
            base.UnsubscribeToBus();

            if (_descriptor.MotorFailure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.EngineFailure, OnEngineFailure);

            if (_descriptor.OverHeatedMotor != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.Overheating, OnOverheating);

            if (_descriptor.FuelFailure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.NoFuel, OnNoFuel);

            if (_descriptor.LightsFailure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.LightsFailure, OnLightsFailure);

            if (_descriptor.ServiceBrake != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.BrakeFailure, OnBrakeFailure);

            if (_descriptor.SteeringSystemFailure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.SteeringBroken, OnSteeringBroken);

            if (_descriptor.ClutchBroken != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.ClutchBroken, OnClutchBroken);

            if (_descriptor.Puncture != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.Puncture, OnPuncture);

            if (_descriptor.SuspensionFailure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.SuspensionFailure, OnSuspensionFailure);

            if (_descriptor.WheelMisalingnment != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.WheelMisalignment, OnWheelMisalignment);

            if (_descriptor.TirePressure != null)
                databus.UnsubscribeOnChangeValue(DataBusKey.TirePressureFailure, ApplyOnPanel);

            if (ObjectUtil.IsNotNull(_doorCollection))
                _doorCollection.OnCloseFailed -= OnCloseFailed;

            if (ObjectUtil.IsNotNull(_rampControl))
                _rampControl.OnRetractingFailed -= OnRetractingFailed;
        }

        /// <summary>
        /// The engine icon is set straight from the two stored flags and bypasses the handler's
        /// gate. Example: overheating true and engine failure false shows it.
        /// </summary>
        protected override void DisplayIndicators(bool state) {
            base.DisplayIndicators(state);
            if (ObjectUtil.IsNotNull(_descriptor.MotorFailure))
                SetActive(_descriptor.MotorFailure, _isEngineFailure || _isOverheatingFailure);
            // The door warning is always hidden and the info frame always shown, whatever state
            // is.
            if (ObjectUtil.IsNotNull(_descriptor.LockedDoors))
                SetActive(_descriptor.LockedDoors, false);

            if (ObjectUtil.IsNotNull(_descriptor.AdditionalInfoFrame))
                SetActive(_descriptor.AdditionalInfoFrame, true);
        }

        protected override void ForceDisplayIndicators(bool state) {
            base.ForceDisplayIndicators(state);
            if (ObjectUtil.IsNotNull(_descriptor.LockedDoors))
                SetActive(_descriptor.LockedDoors, false);

            // Unlike DisplayIndicators, the frame here follows state.
            if (ObjectUtil.IsNotNull(_descriptor.AdditionalInfoFrame))
                SetActive(_descriptor.AdditionalInfoFrame, state);
        }

        protected override void OnEngineRunning(DataBusObject dataBusObject) {
            base.OnEngineRunning(dataBusObject);
            // IsEngineRunning is read after the base call. When the engine stops, a pending
            // LateCall is halted so no icon is relit, and the door warning keeps its current
            // alpha.
            if (!IsEngineRunning) {
                _breakdownHandler.StopCoroutines();
            }
        }

        void OnNoFuel(DataBusObject obj) {
            // The bus value must be a boxed bool; any other payload makes the cast throw.
            _breakdownHandler.SetBreakdownState(Breakdown.Id.NoFuel, (bool) obj.Value);
        }

        void OnOverheating(DataBusObject obj) {
            _isOverheatingFailure = (bool) obj.Value;
            // Updates the overheating icon and the engine icon together. Example: overheating true
            // with engine failure false lights both; overheating false later clears both unless
            // engine failure is still set.
            _breakdownHandler.SetBreakdownState(Breakdown.Id.Overheating, _isOverheatingFailure);
            // This guard is needed because SetBreakdownState looks EngineFailure up in a
            // dictionary that only holds it when the MotorFailure image is present.
            if (ObjectUtil.IsNotNull(_descriptor.MotorFailure))
                _breakdownHandler.SetBreakdownState(Breakdown.Id.EngineFailure, _isOverheatingFailure || _isEngineFailure);
        }

        void OnEngineFailure(DataBusObject obj) {
            _isEngineFailure = (bool) obj.Value;
            // Uses the stored overheating flag, so clearing engine failure leaves the icon lit
            // while overheating holds.
            _breakdownHandler.SetBreakdownState(Breakdown.Id.EngineFailure, _isEngineFailure || _isOverheatingFailure);
        }

        void OnLightsFailure(DataBusObject obj) {
            _breakdownHandler.SetBreakdownState(Breakdown.Id.LightsFailure, (bool) obj.Value);
        }

        void OnBrakeFailure(DataBusObject obj) {
            _breakdownHandler.SetBreakdownState(Breakdown.Id.BrakeFailure, (bool) obj.Value);
        }

        void OnSteeringBroken(DataBusObject obj) {
            _breakdownHandler.SetBreakdownState(Breakdown.Id.SteeringBroken, (bool) obj.Value);
        }

        void OnClutchBroken(DataBusObject obj) {
            // The four additional breakdowns share one icon slot in the handler, so lighting one
            // hides the others.
            _breakdownHandler.SetAdditionalBreakdownState(Breakdown.Id.ClutchBroken, (bool) obj.Value);
        }

        void OnPuncture(DataBusObject obj) {
            _breakdownHandler.SetAdditionalBreakdownState(Breakdown.Id.Puncture, (bool) obj.Value);
        }

        void OnSuspensionFailure(DataBusObject obj) {
            _breakdownHandler.SetAdditionalBreakdownState(Breakdown.Id.SuspensionFailure, (bool) obj.Value);
        }

        void OnWheelMisalignment(DataBusObject obj) {
            _breakdownHandler.SetAdditionalBreakdownState(Breakdown.Id.WheelMisalignment, (bool) obj.Value);
        }

        /// <summary>
        /// The door index and door are ignored; any failed close raises the same warning as a ramp
        /// failure.
        /// </summary>
        void OnCloseFailed(int doorIndex, Door door) {
            OnRetractingFailed();
        }

        void OnRetractingFailed() {
            // Same gate as in the handler. Outside it, SetLockedDoor(false) hides the warning and
            // starts no timer.
            if (IsEngineRunning || (KeyState == 0 && !IsEngineRunning))
                _breakdownHandler.SetLockedDoor(true);
            else
                _breakdownHandler.SetLockedDoor(false);
        }

        protected override void Close() {
            // Pending coroutines are stopped after the base closes, so no LateCall fires on a
            // closed panel.
            base.Close();
            _breakdownHandler.StopCoroutines();
        }
    }
}

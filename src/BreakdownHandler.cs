/*
 * Keeps the HUD's breakdown warning icons in two dictionaries keyed by Breakdown.Id and shows or
 * hides each icon by setting its image alpha. The main breakdowns can be lit together. The
 * additional ones (wheel misalignment, puncture, suspension, clutch) are exclusive: lighting one
 * hides the rest. Every change passes a gate that is open when the engine runs or KeyState is 0;
 * with the gate closed the icon is hidden. SetLockedDoor shows a door warning for three seconds
 * through a coroutine owned by this instance. During that time LateCall hides the current
 * additional icon, and afterwards it relights that icon from CurrentId and _currentValue.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using VehicleDynamics;

namespace TellaDor.HUD {
    public class BreakdownHandler {
        /// <summary>
        /// Pairs an icon image with a flag; every entry built in this class starts with Enabled
        /// false.
        /// </summary>
        protected struct BreakdownSettings {
            public BreakdownSettings(Image image, bool value) {
                Sprite = image;
                Enabled = value;
            }

            public Image Sprite { get; }
            public bool Enabled { get; set; }
        }

        public bool IsEngineRunning {
            get;
            set;
        }

        public Breakdown.Id CurrentId {
            get;
            private set;
        }

        /// <summary>
        /// Starts at -1, so with the engine off the gate stays closed and icons are hidden until
        /// KeyState is set to 0.
        /// </summary>
        public int KeyState {
            get;
            set;
        } = -1;

        /// <summary>
        /// The last value passed in for CurrentId while the gate was open.
        /// </summary>
        bool _currentValue;

        /// <summary>
        /// Holds only the main icons whose descriptor image is present, so looking up an id whose
        /// image was absent throws KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<Breakdown.Id, BreakdownSettings> _breakdowns =
            new Dictionary<Breakdown.Id, BreakdownSettings>();

        /// <summary>
        /// Always holds all four additional ids, even when an image is missing, so code that uses
        /// an entry checks Sprite first.
        /// </summary>
        readonly Dictionary<Breakdown.Id, BreakdownSettings> _additionalBreakdowns =
            new Dictionary<Breakdown.Id, BreakdownSettings>();

        protected TellaDor.Services.ICoroutineService _coroutineService;
        protected HDES_Breakdown _descriptor;

        /// <summary>
        /// Both dictionaries are filled from _descriptor, so it has to be assigned before either
        /// Initialize method runs.
        /// </summary>
        public BreakdownHandler(HDES_Breakdown descriptor, TellaDor.Services.ICoroutineService coroutineService) {
            _descriptor = descriptor;
            _coroutineService = coroutineService;
            InitializeBreakdowns();
            InitializeAdditionalBreakdowns();
        }

        public BreakdownHandler(HDES_BP_Breakdown descriptor, TellaDor.Services.ICoroutineService coroutineService)
            : this((HDES_Breakdown) descriptor, coroutineService) {
        }

        void InitializeBreakdowns() {
            if (_descriptor.FuelFailure)
                _breakdowns.Add(Breakdown.Id.NoFuel, new BreakdownSettings(_descriptor.FuelFailure, false));

            if (_descriptor.OverHeatedMotor)
                _breakdowns.Add(Breakdown.Id.Overheating, new BreakdownSettings(_descriptor.OverHeatedMotor, false));

            if (_descriptor.MotorFailure)
                _breakdowns.Add(Breakdown.Id.EngineFailure, new BreakdownSettings(_descriptor.MotorFailure, false));

            if (_descriptor.LightsFailure)
                _breakdowns.Add(Breakdown.Id.LightsFailure, new BreakdownSettings(_descriptor.LightsFailure, false));

            if (_descriptor.ServiceBrake)
                _breakdowns.Add(Breakdown.Id.BrakeFailure, new BreakdownSettings(_descriptor.ServiceBrake, false));

            if (_descriptor.SteeringSystemFailure)
                _breakdowns.Add(Breakdown.Id.SteeringBroken,
                    new BreakdownSettings(_descriptor.SteeringSystemFailure, false));
        }

        void InitializeAdditionalBreakdowns() {
            _additionalBreakdowns.Add(Breakdown.Id.WheelMisalignment,
                new BreakdownSettings(_descriptor.WheelMisalingnment, false));

            _additionalBreakdowns.Add(Breakdown.Id.Puncture, new BreakdownSettings(_descriptor.Puncture, false));

            _additionalBreakdowns.Add(Breakdown.Id.SuspensionFailure,
                new BreakdownSettings(_descriptor.SuspensionFailure, false));

            _additionalBreakdowns.Add(Breakdown.Id.ClutchBroken,
                new BreakdownSettings(_descriptor.ClutchBroken, false));
        }

        public void SetBreakdownState(Breakdown.Id id, bool value) {
            // The gate is open when the engine runs or KeyState is 0. Example: engine off with
            // KeyState -1 takes the else branch and hides the icon whatever value is.
            if (IsEngineRunning || (KeyState == 0 && !IsEngineRunning)) {
                // The id's own icon is set to value once for each registered entry that has an
                // image, so the icon ends up shown or hidden by value. The id must be registered
                // or the indexer throws.
                foreach (var b in _breakdowns)
                    if (b.Value.Sprite)
                        SetActive(_breakdowns[id].Sprite, value);
            }
            else {
                SetActive(_breakdowns[id].Sprite, false);
            }
        }

        public void SetAdditionalBreakdownState(Breakdown.Id id, bool value) {
            if (IsEngineRunning || (KeyState == 0 && !IsEngineRunning)) {
                // Walks all four additional icons and hides every one except id, so at most one
                // stays lit. Example with the gate open: Puncture lit, then ClutchBroken true
                // hides Puncture and shows ClutchBroken.
                foreach (var b in _additionalBreakdowns) {
                    if (b.Value.Sprite) {
                        if (b.Key != id) {
                            SetActive(b.Value.Sprite, false);
                            continue;
                        }

                        // Records the last id and value passed in; LateCall brings that icon back
                        // after the door warning only if it was lit then and is not cleared since.
                        CurrentId = id;
                        _currentValue = value;
                        SetActive(b.Value.Sprite, value);
                    }
                }
            }
            else {
                // Outside the gate only this id's icon is hidden and CurrentId is not updated. The
                // indexer cannot fail here because all four keys are always present.
                SetActive(_additionalBreakdowns[id].Sprite, false);
            }
        }

        internal void SetLockedDoor(bool value) {
            // Without a door image the call does nothing and no timer starts.
            if (!_descriptor.LockedDoors)
                return;

            SetActive(_descriptor.LockedDoors, value);
            // Only showing the warning starts the three-second LateCall. Hiding it starts none,
            // and a LateCall already running is not stopped.
            if (value)
                _coroutineService.StartCoroutine(this, LateCall(3f, _descriptor.LockedDoors));
        }

        /// <summary>
        /// Hides the current additional icon while the door warning is up, then after the wait
        /// hides the image and relights that icon if it was lit when the warning came up and was
        /// not cleared during it. Relighting still goes through the engine/key gate.
        /// </summary>
        IEnumerator<float> LateCall(float seconds, Image image) {
            // Visibility is read back from alpha, which SetActive keeps at 0 or 1. TryGetValue
            // handles CurrentId before any additional call has set it, when it still holds the
            // enum's default.
            bool wasLit = _additionalBreakdowns.TryGetValue(CurrentId, out BreakdownSettings current)
                && current.Sprite && current.Sprite.color.a > 0;
            if (wasLit)
                SetActive(current.Sprite, false);
            yield return TellaDor.Services.CoroutineUtils.WaitForSeconds(seconds);
            SetActive(image, false);
            // _currentValue is read after the wait, so a false value that arrives during the wait
            // cancels the relight.
            if (wasLit && _currentValue)
                SetAdditionalBreakdownState(CurrentId, true);
        }


        /// <summary>
        /// Hides every main and additional icon and the door warning. A pending LateCall is left
        /// running and can still relight an icon.
        /// </summary>
        public virtual void ShutoffAdditiontalBreakdowns() {
            foreach (var b in _breakdowns)
                if (b.Value.Sprite)
                    SetActive(b.Value.Sprite, false);

            foreach (var b in _additionalBreakdowns)
                if (b.Value.Sprite)
                    SetActive(b.Value.Sprite, false);

            if (_descriptor.LockedDoors)
                SetActive(_descriptor.LockedDoors, false);
        }

        public void SetActive(Graphic graphic, bool set) {
            // Only alpha changes: 1 shows and 0 hides. The RGB channels are kept and the
            // GameObject stays active.
            var spriteColor = graphic.color;
            spriteColor.a = set ? 1 : 0;
            graphic.color = spriteColor;
        }

        internal void StopCoroutines() {
            // Stops every coroutine owned by this instance, which means any pending LateCall; the
            // door image keeps whatever alpha it had.
            _coroutineService.StopAllCoroutines(this);
        }
    }
}

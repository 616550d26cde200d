using System.Collections.Generic;
using TellaDor.Services;
using UnityEngine.UI;

namespace TellaDor.HUD {
    /// <summary>
    /// Base of the HUD panels: keeps the icons that map plainly on/off to a data bus key, and shows
    /// them only while the engine runs or the key is in state 0 with the engine off.
    /// </summary>
    public abstract class GenericPanelHandler {
        readonly Dictionary<DataBusKey, Image> _sprites = new Dictionary<DataBusKey, Image>();

        /// <summary>
        /// Set by the screen before it calls InitializeComponent.
        /// </summary>
        protected internal DataBus databus;
        protected internal ICoroutineService coroutineService;
        protected internal VehicleService vehicleService;

        public bool Initialized { get; protected set; }

        protected virtual bool IsEngineRunning { get; set; }

        /// <summary>
        /// -1 until a key state arrives.
        /// </summary>
        protected virtual int KeyState { get; set; } = -1;

        bool IsGateOpen => IsEngineRunning || (KeyState == 0 && !IsEngineRunning);

        /// <summary>
        /// Registers the icons and hides them; the bus is subscribed to when the screen opens and
        /// left when it closes.
        /// </summary>
        public virtual void InitializeComponent(IHScreen screen, IHComponentDescriptor descriptor) {
            InitDict();
            SetInitialValues();
            screen.OnOpened += SubscribeToBus;
            screen.OnClosed += Close;
        }

        protected abstract void InitDict();

        protected void AddSprite(DataBusKey key, Image image) {
            _sprites.Add(key, image);
        }

        protected virtual void SetInitialValues() {
            ForceDisplayIndicators(false);
        }

        protected virtual void SubscribeToBus() {
            databus.SubscribeOnChangeValue(DataBusKey.EngineRunning, OnEngineRunning);
            databus.SubscribeOnChangeValue(DataBusKey.KeyState, OnKeyState);
            foreach (DataBusKey key in _sprites.Keys)
                databus.SubscribeOnChangeValue(key, ApplyOnPanel);
        }

        protected virtual void UnsubscribeToBus() {
            databus.UnsubscribeOnChangeValue(DataBusKey.EngineRunning, OnEngineRunning);
            databus.UnsubscribeOnChangeValue(DataBusKey.KeyState, OnKeyState);
            foreach (DataBusKey key in _sprites.Keys)
                databus.UnsubscribeOnChangeValue(key, ApplyOnPanel);
        }

        protected virtual void Close() {
            UnsubscribeToBus();
        }

        protected virtual void OnEngineRunning(DataBusObject dataBusObject) {
            IsEngineRunning = (bool) dataBusObject.Value;
            UpdateIndicators();
        }

        void OnKeyState(DataBusObject dataBusObject) {
            KeyState = (int) dataBusObject.Value;
            UpdateIndicators();
        }

        /// <summary>
        /// Shows the registered icons from the bus's values while the gate is open, else hides
        /// every icon again.
        /// </summary>
        void UpdateIndicators() {
            if (IsGateOpen)
                DisplayIndicators(true);
            else
                SetInitialValues();
        }

        /// <summary>
        /// Shows each registered icon whose key is true on the bus, when state is true.
        /// </summary>
        protected virtual void DisplayIndicators(bool state) {
            foreach (KeyValuePair<DataBusKey, Image> sprite in _sprites)
                SetActive(sprite.Value, state && true.Equals(databus.GetValue(sprite.Key)));
        }

        /// <summary>
        /// Sets every registered icon to state, whatever the bus's values.
        /// </summary>
        protected virtual void ForceDisplayIndicators(bool state) {
            foreach (Image image in _sprites.Values)
                SetActive(image, state);
        }

        /// <summary>
        /// Shows the icon registered for the key when the value is true and the gate is open, else
        /// hides it.
        /// </summary>
        protected void ApplyOnPanel(DataBusObject dataBusObject) {
            if (_sprites.TryGetValue(dataBusObject.Key, out Image image))
                SetActive(image, (bool) dataBusObject.Value && IsGateOpen);
        }

        /// <summary>
        /// Shows or hides by alpha only (1 or 0).
        /// </summary>
        public void SetActive(Graphic graphic, bool set) {
            var spriteColor = graphic.color;
            spriteColor.a = set ? 1 : 0;
            graphic.color = spriteColor;
        }
    }
}

using System;
using TellaDor.Services;

namespace TellaDor.HUD {
    public interface IHScreen {
        event Action OnOpened;
        event Action OnClosed;
    }

    /// <summary>
    /// The HUD screen: starts its panels with the data bus, the vehicle service and its own
    /// coroutine service, opens and closes them, and runs the coroutine clock.
    /// </summary>
    public class HScreen : IHScreen {
        readonly DataBus _databus;
        readonly VehicleService _vehicleService;
        readonly CoroutineService _coroutineService = new CoroutineService();

        public HScreen(DataBus databus, VehicleService vehicleService) {
            _databus = databus;
            _vehicleService = vehicleService;
        }

        public event Action OnOpened;
        public event Action OnClosed;

        public void AddPanel(GenericPanelHandler panel, IHComponentDescriptor descriptor) {
            panel.databus = _databus;
            panel.coroutineService = _coroutineService;
            panel.vehicleService = _vehicleService;
            panel.InitializeComponent(this, descriptor);
        }

        public void Open() {
            OnOpened?.Invoke();
        }

        public void Close() {
            OnClosed?.Invoke();
        }

        /// <summary>
        /// Unity would call this each frame with the frame's time.
        /// </summary>
        public void Update(float deltaTime) {
            _coroutineService.Update(deltaTime);
        }
    }
}

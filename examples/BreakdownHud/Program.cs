using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TellaDor.HUD;
using TellaDor.Services;
using UnityEngine.UI;
using VehicleDynamics;

namespace BreakdownHud {
    /// <summary>
    /// Plays the host's part around the breakdown panel: the scene's icons, the vehicle with its
    /// doors and ramp, the simulator writing to the data bus, and the frame clock.
    /// </summary>
    public class BreakdownHudHost {
        readonly HDES_Breakdown _descriptor = new HDES_Breakdown();
        readonly DataBus _databus = new DataBus();
        readonly DoorCollection _doors = new DoorCollection(4);
        readonly RampControl _ramp = new RampControl();
        readonly HScreen _screen;

        /// <summary>
        /// Puts an icon in every slot of the descriptor but the unassigned ones, and opens the
        /// screen with the panel on it.
        /// </summary>
        public BreakdownHudHost(params string[] unassigned) {
            foreach (FieldInfo slot in typeof(HDES_Breakdown).GetFields())
                if (Array.IndexOf(unassigned, slot.Name) < 0)
                    slot.SetValue(_descriptor, new Image());

            _screen = new HScreen(_databus, new VehicleService(new Vehicle(_doors, _ramp)));
            _screen.AddPanel(new HCOM_BreakdownHandler(), _descriptor);
            _screen.Open();
        }

        /// <summary>
        /// Carries out one input line: `KEY VALUE`, `door N`, `ramp`, `wait SECONDS` or `close`.
        /// </summary>
        public void Apply(string line) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0]) {
                case "door":
                    _doors.FailToClose(int.Parse(words[1]));
                    break;
                case "ramp":
                    _ramp.FailToRetract();
                    break;
                case "wait":
                    _screen.Update(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "close":
                    _screen.Close();
                    break;
                default:
                    DataBusKey key = Enum.Parse<DataBusKey>(words[0]);
                    object value = key == DataBusKey.KeyState ? int.Parse(words[1]) : bool.Parse(words[1]);
                    _databus.SetValue(key, value);
                    break;
            }
        }

        /// <summary>
        /// The descriptor's names of the icons now shown.
        /// </summary>
        public List<string> VisibleIcons() {
            List<string> names = new List<string>();
            foreach (FieldInfo slot in typeof(HDES_Breakdown).GetFields())
                if (slot.GetValue(_descriptor) is Image image && image.color.a > 0)
                    names.Add(slot.Name);
            return names;
        }
    }

    static class Program {
        static void Main(string[] args) {
            BreakdownHudHost host = new BreakdownHudHost(args);
            Console.WriteLine("start: " + string.Join(" ", host.VisibleIcons()));
            string line;
            while ((line = Console.ReadLine()) != null) {
                if (line.Trim().Length == 0)
                    continue;

                try {
                    host.Apply(line);
                    Console.WriteLine(line.Trim() + ": " + string.Join(" ", host.VisibleIcons()));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException
                    || e is IndexOutOfRangeException) {
                    Console.WriteLine(line.Trim() + ": not understood (" + e.Message + ")");
                }
            }
        }
    }
}

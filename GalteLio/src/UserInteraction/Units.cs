using System.Collections.Generic;
using System.Linq;

namespace GalteLio.UserInteraction
{
    /// <summary>
    /// A time value in nanoseconds shown to the user as a number in one of several units. Setting
    /// TimeInNanoSeconds selects the largest unit that holds the value as a whole number; setting
    /// Time keeps the selected unit.
    /// </summary>
    public class Units
    {
        private readonly List<Unit> units = new List<Unit>();
        private Unit selected;
        private long timeInNanoSeconds;

        public void Add(Unit unit)
        {
            units.Add(unit);
            if (selected == null)
            {
                selected = unit;
            }
        }

        public List<string> UnitNames => units.Select(u => u.Name).ToList();

        /// <summary>
        /// The name of the selected unit.
        /// </summary>
        public string Unit => selected?.Name;

        /// <summary>
        /// Selects the unit of this name; the nanoseconds stay, so Time changes.
        /// </summary>
        public string SelectedUnit
        {
            get => Unit;
            set => selected = units.FirstOrDefault(u => u.Name == value) ?? selected;
        }

        /// <summary>
        /// The value in the selected unit, cut to a whole number.
        /// </summary>
        public long Time
        {
            get => timeInNanoSeconds / selected.NanoSeconds;
            set => timeInNanoSeconds = value * selected.NanoSeconds;
        }

        public long TimeInNanoSeconds
        {
            get => timeInNanoSeconds;
            set
            {
                timeInNanoSeconds = value;
                if (value != 0)
                {
                    selected = units.Where(u => value % u.NanoSeconds == 0).OrderByDescending(u => u.NanoSeconds).FirstOrDefault()
                               ?? units.OrderBy(u => u.NanoSeconds).First();
                }
            }
        }
    }
}

namespace BranelorUserControls.DisplayLayoutControl
{
    /// <summary>
    /// One cell of a display layout: the electrode shown there (ID, hardware ID, group, name) at
    /// its row and column; an empty cell has electrode and hardware ID -1.
    /// </summary>
    public class DisplayLayoutItem
    {
        public int ElectrodeID { get; set; } = -1;

        public int HardwareID { get; set; } = -1;

        public int Row { get; set; }

        public int Column { get; set; }

        public int Group { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsEmpty => ElectrodeID == -1 && HardwareID == -1;

        public static DisplayLayoutItem CreateEmptyLayoutItem(int row, int column)
        {
            return new DisplayLayoutItem { Row = row, Column = column };
        }

        public DisplayLayoutItem Copy()
        {
            return (DisplayLayoutItem)MemberwiseClone();
        }
    }
}

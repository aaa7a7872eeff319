/*
 * Holds a display's grid position (row and column) and a hardware number; the private setters mean
 * the three values cannot change after the constructor assigns them.
 */
namespace ExampleUserControls.Utilities
{
    public class DisplayIdent
    {
        public int DisplayRow { get; private set; }

        public int DisplayColumn { get; private set; }

        public int HardwareID { get; private set; }

        public DisplayIdent(int displayRow, int displayColumn, int hardwareID)
        {
            HardwareID = hardwareID;
            DisplayColumn = displayColumn;
            DisplayRow = displayRow;
        }

        public override string ToString()
        {
            return $"Row: {DisplayRow}, Col: {DisplayColumn}, ID: {HardwareID}";
        }
    }
}

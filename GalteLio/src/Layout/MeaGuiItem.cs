namespace GalteLio.Layout
{
    /// <summary>
    /// An MEA layout as an entry of a selection list.
    /// </summary>
    public class MeaGuiItem
    {
        public MeaGuiItem((string meaID, string meaName, string iconFile, int numArrays) layout)
        {
            MeaID = new MeaIdentifier(layout.meaID, layout.meaName);
            IconFile = layout.iconFile;
            NumberOfArrays = layout.numArrays;
        }

        public MeaIdentifier MeaID { get; }

        public string IconFile { get; }

        public int NumberOfArrays { get; }

        public override string ToString()
        {
            return MeaID.MeaName;
        }
    }
}

namespace GalteLio.Layout
{
    /// <summary>
    /// Names an MEA layout by its id and its display name.
    /// </summary>
    public class MeaIdentifier
    {
        public MeaIdentifier()
        {
            MeaID = string.Empty;
            MeaName = string.Empty;
        }

        public MeaIdentifier(string meaID, string meaName)
        {
            MeaID = meaID;
            MeaName = meaName;
        }

        public string MeaID { get; set; }

        public string MeaName { get; set; }

        public MeaIdentifier Copy()
        {
            return new MeaIdentifier(MeaID, MeaName);
        }

        public override string ToString()
        {
            return MeaName;
        }
    }
}

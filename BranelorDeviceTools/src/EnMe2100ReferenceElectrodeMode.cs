namespace Branelor.DeviceTools
{
    /// <summary>
    /// Whether the channels of an ME2100 headstage are referenced locally (Off) or have the
    /// reference electrode subtracted (SubtractOn).
    /// </summary>
    public enum EnMe2100ReferenceElectrodeMode
    {
        Off,
        SubtractOn,
        Unused0,
        Unused1,
        ChannelLocalReferenced = Off,
        ReferenceElectrode = SubtractOn
    }
}

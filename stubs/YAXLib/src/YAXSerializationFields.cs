// Stand-in for YAXLib's YAXSerializationFields (YAXLib is not served by any registry here).
namespace YAXLib
{
    /// <summary>
    /// Which members of a type are written: its public properties, or only the members that carry
    /// <see cref="YAXSerializableFieldAttribute"/>.
    /// </summary>
    public enum YAXSerializationFields
    {
        PublicPropertiesOnly,
        AttributedFieldsOnly
    }
}

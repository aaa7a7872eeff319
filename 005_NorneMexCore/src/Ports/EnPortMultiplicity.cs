namespace NorneMex.Core.Ports
{
    /// <summary>
    /// How many connections a port takes.
    /// </summary>
    public enum EnPortMultiplicity
    {
        /// <summary>One connection at most.</summary>
        Single,

        /// <summary>One connection at most, which the instrument needs to work.</summary>
        RequiredWritableSingle,

        /// <summary>Any number of connections.</summary>
        Multi,

        /// <summary>Any number of connections.</summary>
        Unlimited,
    }
}

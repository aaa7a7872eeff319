namespace NorneMex.Core.Ports
{
    /// <summary>
    /// How many connections a port takes.
    /// </summary>
    public enum EnPortMultiplicity
    {
        /// <summary>One connection at most.</summary>
        Single,

        /// <summary>Needed for the instrument to work; any number of connections, as the recorder writes every stream it is given.</summary>
        RequiredWritableSingle,

        /// <summary>Any number of connections.</summary>
        Multi,

        /// <summary>Any number of connections.</summary>
        Unlimited,
    }
}

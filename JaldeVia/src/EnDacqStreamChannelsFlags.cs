namespace JaldeVia
{
    /// <summary>
    /// The kinds of stream whose data of the current block has been sent, as indexes into the
    /// flags; NB_FLAGS is their number.
    /// </summary>
    internal enum EnDacqStreamChannelsFlags
    {
        IS_ELECTRODE,
        IS_ANALOG,
        IS_DIGITAL,
        IS_STG,
        IS_QUALITY,
        NB_FLAGS
    }
}

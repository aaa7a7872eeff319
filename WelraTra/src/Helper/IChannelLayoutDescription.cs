namespace WelraTra.Helper {
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Describes channel layout. The layout describes where and how channels are placed
  /// on an matrix display. A Channel can occur more than once! Channels must be integer!
  /// </summary>
  public interface IChannelLayoutDescription {
    /// <summary>
    /// Gets Rows of the matrix.
    /// </summary>
    int Rows { get; }

    /// <summary>
    /// Gets Columns of the matrix.
    /// </summary>
    int Cols { get; }

    /// <summary>
    /// Gets a read only collection of channels.
    /// </summary>
    List<int> Channels { get; }

    /// <summary>
    /// Gets the Display Name of a channel.
    /// </summary>
    /// <param name="channel">The Channel.</param>
    /// <returns>Display Name</returns>
    string GetDisplayNameOfChannel(int channel);

    /// <summary>
    /// Gets a value indicating whether there exists a slot for the given channel.
    /// </summary>
    /// <param name="channel">the Channel.</param>
    /// <returns>True if there exists a channel, false otherwise.</returns>
    bool ContainsChannel(int channel);

    /// <summary>
    /// Gets the row/column of the given channel the channel.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <returns>Row/Column of channel empty if channel does not exist.</returns>
    List<Tuple<int, int>> GetSlotOfChannel(int channel);

    /// <summary>
    /// gets the Channel for the given slot.
    /// </summary>
    /// <param name="x">Row.</param>
    /// <param name="y">Column</param>
    /// <returns>Null if Slot is empty, otherwise the channel number.</returns>
    int? GetChannelForSlot(int x, int y);
  }
}

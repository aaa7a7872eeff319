namespace WelraTra.Helper {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Defines the layout of multiple channels.
  /// </summary>
  public class ChannelLayoutDescription : IChannelLayoutDescription {
    private int rows;
    private int cols;

    /// <summary>Maps a Channel number to the slots in the viewport and this slot is
    /// representatives by a Row Column value</summary>
    private Dictionary<int, List<Tuple<int, int>>> channelSlotLayout;

    /// <summary>Maps a Channel number to a display name.</summary>
    private Dictionary<int, string> channelDisplayNames;

    /// <summary>
    /// Supports XAML declaration. Needs for SetAllData
    /// </summary>
    public ChannelLayoutDescription() {
    }

    /// <summary>
    /// Creates a new Instance
    /// </summary>
    /// <param name="rows"> rows of the Viewport.</param>
    /// <param name="cols">cols of the Viewport.</param>
    /// <param name="channelSlotLayout">The Layout which assigns channels to slots (They must not overlap</param>
    /// <param name="channelDisplayNames">Display names of the given channels (Optional). If set it must contain all ChannelsNumbers</param>
    public ChannelLayoutDescription(int rows, int cols, Dictionary<int, List<Tuple<int, int>>> channelSlotLayout, Dictionary<int, string> channelDisplayNames = null) {
      this.rows = rows;
      this.cols = cols;
      this.channelSlotLayout = new Dictionary<int, List<Tuple<int, int>>>();
      this.channelDisplayNames = new Dictionary<int, string>();

      // Each channel's slot list is copied into a fresh list, so later changes to the caller's
      // dictionary or lists do not alter this layout.
      foreach (var entry in channelSlotLayout) {
        this.channelSlotLayout.Add(entry.Key, new List<Tuple<int, int>>());
        foreach (var tuple in entry.Value) {
          var row = tuple.Item1;
          var col = tuple.Item2;

          // Only values above the bound are rejected, so a row equal to rows is accepted and
          // negative rows are never checked; slots are not checked for overlap here either.
          if (row > rows) {
            throw new IndexOutOfRangeException(
              string.Format("Channel layout has more rows than given maximal row (maximal rows {0}, found row of channel {1}",
              this.rows, row));
          }

          if (col > cols) {
            throw new IndexOutOfRangeException(
              string.Format("Channel layout has more columns than given maximal cols (maximal cols {0}, found col of channel {1}",
              this.cols, col));
          }

          this.channelSlotLayout[entry.Key].Add(new Tuple<int, int>(row, col));
        }
      }

      // When names are given they are copied as they are, without checking that every laid-out
      // channel has one; without names each channel is named by its number, e.g. channel 3 becomes
      // "3".
      if (channelDisplayNames != null) {
        foreach (var entry in channelDisplayNames) {
          this.channelDisplayNames[entry.Key] = entry.Value;
        }
      } else {
        foreach (int channel in channelSlotLayout.Keys) {
          this.channelDisplayNames[channel] = channel.ToString();
        }
      }
    }

    /// <summary>
    /// Use this method to set all Data of the Interface. Needed for XAML Instantiation
    /// </summary>
    /// <param name="rows">Number of Rows.</param>
    /// <param name="cols">Number of Columns.</param>
    /// <param name="channelSlotLayout">layout of channels.</param>
    /// <param name="channelDisplayNames">Display names of the channels. (Can be null)</param>
    public void SetAllData(int rows, int cols, Dictionary<int, List<Tuple<int, int>>> channelSlotLayout, Dictionary<int, string> channelDisplayNames = null) {
      this.rows = rows;
      this.cols = cols;
      // Unlike the constructor, this keeps the caller's dictionaries by reference and does no
      // range checks, so later changes by the caller show through.
      this.channelSlotLayout = channelSlotLayout;
      // May be null, in which case GetDisplayNameOfChannel returns an empty string for every
      // channel.
      this.channelDisplayNames = channelDisplayNames;
    }

    /// <summary>
    /// Gets Row of the MatrixLayout
    /// </summary>
    public int Rows {
      get { return this.rows; }
    }

    /// <summary>
    /// Gets the number of Columns of the Matrix Layout
    /// </summary>
    public int Cols {
      get { return this.cols; }
    }

    /// <summary>
    /// Gets a read only collection of channels.
    /// </summary>
    public List<int> Channels {
      get {
        // Returns a new list on each call, so adding to it does not change the layout.
        return this.channelSlotLayout.Keys.ToList();
      }
    }

    /// <summary>
    /// Gets the Display Name of a channel or empty string if the display names are not given.
    /// </summary>
    /// <param name="channel">The Channel.</param>
    /// <returns>Display Name</returns>
    public string GetDisplayNameOfChannel(int channel) {
      if (this.channelDisplayNames != null && this.channelDisplayNames.ContainsKey(channel)) {
        return this.channelDisplayNames[channel];
      } else {
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets a value indicating whether there exists a slot for the given channel.
    /// </summary>
    /// <param name="channel">the Channel.</param>
    /// <returns>True if there exists a channel, false otherwise.</returns>
    public bool ContainsChannel(int channel) {
      return this.channelSlotLayout.ContainsKey(channel);
    }

    /// <summary>
    /// Gets the row/column of the given channel the channel.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <returns>Row/Column of channel empty if channel does not exist.</returns>
    public List<Tuple<int, int>> GetSlotOfChannel(int channel) {
      if (this.channelSlotLayout.ContainsKey(channel)) {
        // Returns the stored list itself, not a copy, so a caller that changes it changes this
        // layout.
        return this.channelSlotLayout[channel];
      } else {
        return new List<Tuple<int, int>>();
      }
    }

    /// <summary>
    /// gets the Channel for the given slot.
    /// </summary>
    /// <param name="x">Row.</param>
    /// <param name="y">Column</param>
    /// <returns>Null if Slot is empty, otherwise the channel number.</returns>
    public int? GetChannelForSlot(int x, int y) {
      // Returns the first channel found in dictionary order that has this slot; if slots overlap,
      // which channel wins is not defined.
      foreach (var channel in this.channelSlotLayout) {
        if (channel.Value.Any(t => (t.Item1 == x && t.Item2 == y))) {
          return channel.Key;
        }
      }

      return null;
    }

    /// <summary>
    /// If possible, returns a human readable representation of the object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() {
      var result = new StringBuilder();
      result.Append("Rows: ").Append(this.rows).Append(Environment.NewLine);
      result.Append("Cols: ").Append(this.cols).Append(Environment.NewLine);
      // The layout is null only after the parameterless constructor with no SetAllData call.
      if (this.channelSlotLayout != null) {
        foreach (var channel in this.channelSlotLayout) {
          var ch = channel.Key;
          foreach (var tuple in channel.Value) {
            // Shows an empty name when display names were left null by SetAllData or a channel has
            // no name entry.
            result.Append(ch.ToString()).Append(" - ").Append(this.GetDisplayNameOfChannel(ch)).Append(": ");
            result.Append("(").Append(tuple.Item1).Append(", ").Append(tuple.Item2).Append(")").Append(Environment.NewLine);
          }
        }
      } else {
        result.Append("Slots: empty").Append(Environment.NewLine);
      }

      return result.ToString();
    }
  }
}

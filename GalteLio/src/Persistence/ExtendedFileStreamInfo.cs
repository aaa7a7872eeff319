using NorneMex.Core.Streams;
using System;

namespace GalteLio.Persistence
{
  /// <summary>
  /// File stream info that also carries an optional second stream ID, which takes part in equality
  /// and hashing.
  /// </summary>
  public class ExtendedFileStreamInfo : FileStreamInfo
  {
    /// <summary>
    /// Contains the stream id of a second stream,
    /// in the only case so far that this is needed, it is the matching noise buffer
    /// </summary>
    public StreamID SecondStreamID { get; set; }

    #region Equality members

    protected bool Equals(ExtendedFileStreamInfo other)
    {
      return base.Equals(other) && Equals(SecondStreamID, other.SecondStreamID);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type match, so a base FileStreamInfo never equals an ExtendedFileStreamInfo even
      // when the shared fields agree.
      if (obj.GetType() != this.GetType()) return false;
      return Equals((ExtendedFileStreamInfo) obj);
    }

    public override int GetHashCode()
    {
      // Multiply-xor hash; unchecked lets the multiplication wrap around instead of throwing on
      // overflow. A null SecondStreamID adds 0.
      unchecked
      {
        return (base.GetHashCode() * 397) ^
               (SecondStreamID != null ? SecondStreamID.GetHashCode() : 0);
      }
    }
    #endregion
  }
}

namespace WelraTra.Helper {
  using System;
  using System.Collections.Generic;
  using System.Windows;

  /// <summary>
  /// Describes interface for defining different layouts of matrix channels (on displays).
  /// </summary>
  public interface IChannelLayout : IChannelLayoutDescription {
    /// <summary>
    /// Gets or sets the Separation Gap (in pixel).
    /// </summary>
    double SeparationGap { get; set; }

    /// <summary>
    /// Gets the Size of the viewport of the channels.
    /// </summary>
    Size ChannelViewport { get; }

    /// <summary>
    /// Gets the offsets of the given channel for each occurence of the channel.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <returns>The offsets of a channel or an empty list if channel does not exist.</returns>
    List<Tuple<double, double>> GetOffsetOfChannelInViewport(int channel);

    /// <summary>
    /// Gets the channel number for the given point.
    /// </summary>
    /// <param name="point">The point in the viewport.</param>
    /// <returns>Null if no channel is at the point, otherwise the channel number.</returns>
    int? GetChannelForViewPortLocation(Point point);

    /// <summary>
    /// Gets the offsets for each row in the rendering viewport.
    /// </summary>
    /// <returns>An Enumarable which gives each row in the viewport.</returns>
    List<double> GetRowOffsetsInViewport();

    /// <summary>
    /// Gets the offsets for each column in the rendering viewport.
    /// </summary>
    /// <returns>An Enumarable which gives each column in the viewport.</returns>
    List<double> GetColumnOffsetsInViewport();

    /// <summary>
    /// The method to calculate the offsets for the viewport.
    /// </summary>
    /// <param name="viewport">The bounds of the viewport.</param>
    void MapToViewport(Size viewport);
  }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// This class is used to keep track when the sourced data has finished or currently finishes.
    /// Depending on if the data stream of a port provides progress information, it is saved seperately.
    /// </summary>
    public class ProgressHandler
    {
        /// <summary>
        /// All three dictionaries hold the same keys. AddStream and RemoveStream change them
        /// together, and StreamProgress indexes doesNotSendProgress with keys from
        /// progressDictionary, so it relies on that.
        /// </summary>
        private readonly Dictionary<StreamID, long> progressDictionary;
        private readonly Dictionary<StreamID, bool> streamFinished;
        private readonly Dictionary<StreamID, bool> doesNotSendProgress;
        private readonly object syncLock;

        #region Constructor

        /// <summary>
        /// Setup a new ProgressHandler class used to keep track of correctly sourced stream data and its progress.
        /// </summary>
        public ProgressHandler()
        {
            this.progressDictionary = new Dictionary<StreamID, long>();
            this.streamFinished = new Dictionary<StreamID, bool>();
            this.doesNotSendProgress = new Dictionary<StreamID, bool>();
            this.syncLock = new object();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Add a stream.
        /// </summary>
        /// <param name="streamSettings">The streamSettings.</param>
        public void AddStream(StreamSettings streamSettings)
        {
            // A second add of an existing ID is ignored, and the settings from the first add
            // remain.
            lock (this.syncLock)
            if (!this.StreamExists(streamSettings.StreamID))
            {
                // New streams start at progress 0, so until they report they hold the minimum at
                // 0.
                this.progressDictionary.Add(streamSettings.StreamID, 0);
                this.streamFinished.Add(streamSettings.StreamID, false);
                this.doesNotSendProgress.Add(streamSettings.StreamID, streamSettings.DoesNotSendProgress);
            }
        }

        /// <summary>
        /// Removes a stream.
        /// </summary>
        /// <param name="streamID">The streamID.</param>
        public void RemoveStream(StreamID streamID)
        {
            lock (this.syncLock)
            if (this.StreamExists(streamID))
            {
                this.progressDictionary.Remove(streamID);
                this.streamFinished.Remove(streamID);
                this.doesNotSendProgress.Remove(streamID);
            }
        }

        /// <summary>
        /// Updates the value whether the stream does sent progress or not.
        /// </summary>
        /// <param name="streamID">The id of the stream.</param>
        /// <param name="doesNotSend">True, if the stream will not send progress.</param>
        public void UpdateDoesNotSendProgress(StreamID streamID, bool doesNotSend)
        {
            lock (this.syncLock)
            if (this.StreamExists(streamID))
            {
                // Changing the flag moves the stream into or out of the set used by
                // GetMinimalProgress on its next call.
                this.doesNotSendProgress[streamID] = doesNotSend;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Checks if the stream with the given id exists in the progress dictionary.
        /// </summary>
        /// <param name="streamID">The stream id.</param>
        /// <returns>True, if the stream exists in the progress dictionary, else false.</returns>
        private bool StreamExists(StreamID streamID)
        {
            // Matching uses Equals on each key in turn rather than a hash lookup, so a check costs
            // one comparison per tracked stream.
            return this.progressDictionary.Keys.Any(id => id.Equals(streamID));
        }
        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Sets the progress for a given stream ID.
        /// </summary>
        /// <param name="progressEventArgs">The progress event arguments.</param>
        public void SetProgress(ProgressEventArgs progressEventArgs)
        {
            lock (this.syncLock)
                if (this.StreamExists(progressEventArgs.StreamID))
                {
                    // The value is replaced, not compared, so a smaller TimestampTo moves the
                    // stream's progress back. Unknown IDs are ignored.
                    this.progressDictionary[progressEventArgs.StreamID] = progressEventArgs.TimestampTo;
                }
        }

        /// <summary>
        /// Sets the stream finished.
        /// </summary>
        /// <param name="streamID">The stream identifier.</param>
        public void SetStreamFinished(StreamID streamID)
        {
            lock (this.syncLock)
            {
                List<StreamID> keys = this.streamFinished.Keys.Where(a => a.Equals(streamID)).ToList();
                // Keys are unique, so the count is 0 or 1. An unknown ID leaves everything
                // unchanged.
                if (keys.Count == 1)
                {
                    this.streamFinished[keys.First()] = true;
                }
            }
        }

        /// <summary>
        /// Gets whether a stream has finished its current process.
        /// </summary>
        /// <param name="streamID">The stream identifier.</param>
        /// <returns>True, if the stream has finished its process, else false.</returns>
        public bool IsStreamFinished(StreamID streamID)
        {
            lock (this.syncLock)
            {
                List<StreamID> keys = this.streamFinished.Keys.Where(a => a.Equals(streamID)).ToList();
                if (keys.Count == 1)
                {
                    return this.streamFinished[keys.First()];
                }
            }

            // An ID that was never added, or was removed, reads as not finished.
            return false;
        }

        /// <summary>
        /// Returns whether any of the streams in the progress dictionary do send progress or not.
        /// </summary>
        /// <returns>True, if any of the streams does send progress, else false.</returns>
        public bool DoesAnyStreamSendProgress()
        {
            // Any returns false on an empty collection, so with no streams this reports that none
            // sends progress.
            lock (this.syncLock)
                return this.doesNotSendProgress.Any(a => !a.Value);
        }

        #endregion Public methods

        #region Public methods

        /// <summary>
        /// Returns the minimum progress of all currently tracked streams. To be accurate, all
        /// active streams should be added to the list of monitored streams.
        /// </summary>
        /// <returns>Minimum progress in microseconds.</returns>
        public long GetMinimalProgress()
        {
            // long.MaxValue marks that no progressing stream was seen. If it survives to the end,
            // the method returns 0, whether the handler is empty or every stream is flagged as not
            // sending progress.
            long minimalProgress = long.MaxValue;

            lock (this.syncLock)
            {
                // Iterate through streams that progress.
                if (this.progressDictionary.Count > 0)
                {
                    // Only streams that send progress count. For example, progress 500 and 1200
                    // from sending streams and 50 from a non-sending one gives 500.
                    Dictionary<StreamID, long> filteredProgression =
                        this.progressDictionary.Where(this.StreamProgress)
                                               .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    if (filteredProgression.Count > 0)
                    {
                        long currentProgress = filteredProgression.Values.Min();

                        if (currentProgress < minimalProgress)
                        {
                            minimalProgress = currentProgress;
                        }
                    }
                    else
                    {
                        Trace.TraceWarning("GetMinimalProgress called with no valid stream, progress keeps being 0");
                    }
                }
            }

            // A stream whose recorded progress is itself long.MaxValue also ends up here and
            // yields 0.
            if (minimalProgress == long.MaxValue)
            {
                // No active streams, this can happen when all streams that were active at start have finished,
                // before any of this method is called. In that case, return 0.
                minimalProgress = 0;
            }

            return minimalProgress;
        }

        /// <summary>
        /// Reset the timestamps of all streams to zero.
        /// </summary>
        public void ResetProgressTimestamps()
        {
            // Zero is the same value AddStream gives new streams.
            this.ResetProgressTimestamps(0);
        }

        /// <summary>
        /// Reset the timestamps of all streams to a given time.
        /// </summary>
        /// <param name="currentTimeStampInMicroSeconds">Time in microseconds to set all timestamps to.</param>
        public void ResetProgressTimestamps(long currentTimeStampInMicroSeconds)
        {
            lock (this.syncLock)
            {
                // The keys are copied first because assigning through the indexer while
                // enumerating Keys throws InvalidOperationException on .NET Framework.
                var keys = this.progressDictionary.Keys.ToList();
                foreach (var streamID in keys)
                {
                    // Only progress is reset. The finished flags are left as they are and need
                    // ResetStreamsFinished.
                    this.progressDictionary[streamID] = currentTimeStampInMicroSeconds;
                }
            }
        }

        /// <summary>
        /// Resets all streams to unfinished.
        /// </summary>
        public void ResetStreamsFinished()
        {
            lock (this.syncLock)
            {
                // The keys are copied for the same reason as in ResetProgressTimestamps: the loop
                // writes into the dictionary it would otherwise enumerate.
                var keys = this.streamFinished.Keys.ToArray();
                foreach (var streamID in keys)
                {
                    this.streamFinished[streamID] = false;
                }
            }
        }

        /// <summary>
        /// Indicates whether all sources added to the instance have been closed.
        /// </summary>
        public bool StreamsFinished()
        {
            lock (this.syncLock)
            {
                // All returns true on an empty collection, so a handler with no streams reports
                // every stream as finished.
                return this.streamFinished.Values.All(a => a);
            }
        }
        #endregion Public methods

        /// <summary>
        /// Determines wether the given progress information corresponds to a stream, that provides progress.
        /// </summary>
        /// <param name="kvp">The given key for the progress.</param>
        /// <returns>True if the stream provides progress, else false.</returns>
        private bool StreamProgress(KeyValuePair<StreamID, long> kvp)
        {
            // This throws KeyNotFoundException if a progress key has no entry here. The paired add
            // and remove keep that from happening.
            return !this.doesNotSendProgress[kvp.Key];
        }
    }
}

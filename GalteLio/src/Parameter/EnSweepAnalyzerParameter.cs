namespace GalteLio.Parameter
{
    /// <summary>
    /// All available sweep analyzer parameters, i.e.the result of a sweep stream.
    /// </summary>
    public enum EnSweepAnalyzerParameter
    {
        /// <summary>
        /// <span>Minimum value of analysis interval in <c>µV</c></span><br/>
        /// Minimize the sweep analyzer sample deviation in selected sweep segment or channel set.<br/><br/>
        /// The result is the minimum value in selected interval.
        /// If the InputStartOffset provides the first value, the minimum becomes zero, and must not be used.
        /// </summary>
        [ParameterDescription("Minimum", 1, "µV", 1)]
        Minimum = 0,

        /// <summary>
        /// <span>Maximum value of analysis interval in <c>µV</c></span><br/>
        /// Maximize the sweep analyzer sample deviation in selected sweep segment or channel set.<br/><br/>
        /// The result is the maximum value in selected interval.
        /// If the InputStartOffset provides the first value, the maximum becomes zero, and must not be used.
        /// </summary>
        [ParameterDescription("Maximum", 1, "µV", 1)]
        Maximum = 1,

        /// <summary>
        /// <span>Difference between minimum and maximum value in <c>µV</c></span><br/>
        /// Peak to Peak Amplitude of sweep segment or complete sweep channel set difference between minimum (<see cref="Minimum"/>)
        /// and maximum (<see cref="Maximum"/>) of selected sweep segment or complete sweep channel set.
        /// </summary>
        [ParameterDescription("Peak-Peak Amplitude", 1, "µV", 1)]
        PeakPeak = 2,

        /// <summary>
        /// <span>Time of minimum value in <c>ms</c></span><br/>
        /// Get sweep segment or complete sweep channel set time of gradient minimum.<br/>
        /// Therefore only the samples between defined InputStartOffset and InputEndOffset are taken into account.
        /// </summary>
        [ParameterDescription("T-Min", 1000, "ms", 1)]
        TimeMinimum = 3,

        /// <summary>
        /// <span>Time of maximum value in <c>ms</c></span><br/>
        /// Get sweep segment or complete sweep channel set time of gradient maximum.<br/>
        /// Therefore only the samples between defined InputStartOffset and InputEndOffset are taken into account.
        /// </summary>
        [ParameterDescription("T-Max", 1000, "ms", 1)]
        TimeMaximum = 4,

        /// <summary>
        /// <span>Average Gradient in <c>V/s</c></span><br/>
        /// Get sweep segment or complete sweep channel set average gradient.<br/>
        /// </summary>
        [ParameterDescription("Slope", 1000000, "V/s", 1)]
        Slope = 5,

        /// <summary>
        /// <span>Average Gradient between 10% (<see cref="Minimum"/> + 10% of amplitude) and 90%
        /// (<see cref="Minimum"/> + 90% of amplitude) of amplitude in <c>V/s</c></span><br/>
        /// Get sweep segment or complete sweep channel set average slope.<br/>
        /// Therefore only the samples between defined InputStartOffset and InputEndOffset are taken into account.
        /// </summary>
        [ParameterDescription("Slope 10%-90%", 1000000, "V/s", 1)]
        Slope1090 = 6,

        /// <summary>
        /// <span>Average Gradient between 20% (<see cref="Minimum"/> + 20% of amplitude) and 80%
        /// (<see cref="Minimum"/> + 80% of amplitude) of amplitude in <c>V/s</c></span><br/>
        /// Get sweep segment or complete sweep channel set average slope.<br/>
        /// Therefore only the samples between defined InputStartOffset and InputEndOffset are taken into account.
        /// </summary>
        [ParameterDescription("Slope 20%-80%", 1000000, "V/s", 1)]
        Slope2080 = 7,

        /// <summary>
        /// <span>Average Gradient between 30% (<see cref="Minimum"/> + 30% of amplitude) and 70%
        /// (<see cref="Minimum"/> + 70% of amplitude) of amplitude in <c>V/s</c></span><br/>
        /// Get sweep segment or complete sweep channel set average slope.<br/>
        /// Therefore only the samples between defined InputStartOffset and InputEndOffset are taken into account.
        /// </summary>
        [ParameterDescription("Slope 30%-70%", 1000000, "V/s", 1)]
        Slope3070 = 8,

        /// <summary>
        /// <span>Area in <c>µV*ms</c></span><br/>
        /// Area under (or above) the signal curve. The result is the sum of all measured values between InputStartOffset and
        /// InputEndOffset multiplied with sweep stream sampling interval.
        /// </summary>
        [ParameterDescription("Area", 1, "µV*ms", 1)]
        Area = 9,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Minimum</span>
        /// </summary>
        [ParameterDescription("Ratio Minimum", 1000, "", 1)]
        PairedPulseMinimum = 10,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Maximum</span>
        /// </summary>
        [ParameterDescription("Ratio Maximum", 1000, "", 1)]
        PairedPulseMaximum = 11,

        /// <summary>
        /// <span>Ratio of <c>1st</c> to <c>2nd</c> Peak-Peak Amplitude</span>
        /// </summary>
        [ParameterDescription("Ratio Peak-Peak Amplitude", 1000, "", 1)]
        PairedPulsePeakPeak = 12,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> T-Min</span>
        /// </summary>
        [ParameterDescription("Ratio T-Min", 1000, "", 1)]
        PairedPulseTimeMinimum = 13,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> T-Max</span>
        /// </summary>
        [ParameterDescription("Ratio T-Max", 1000, "", 1)]
        PairedPulseTimeMaximum = 14,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Slope</span>
        /// </summary>
        [ParameterDescription("Ratio Slope", 1000, "", 1)]
        PairedPulseSlope = 15,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Slope 10%-90%</span>
        /// </summary>
        [ParameterDescription("Ratio Slope 10%-90%", 1000, "", 1)]
        PairedPulseSlope1090 = 16,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Slope 20%-80%</span>
        /// </summary>
        [ParameterDescription("Ratio Slope 20%-80%", 1000, "", 1)]
        PairedPulseSlope2080 = 17,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Slope 30%-70%</span>
        /// </summary>
        [ParameterDescription("Ratio Slope 30%-70%", 1000, "", 1)]
        PairedPulseSlope3070 = 18,

        /// <summary>
        /// <span>Ratio of the <c>1st</c> to <c>2nd</c> Area</span>
        /// </summary>
        [ParameterDescription("Ratio Area", 1000, "", 1)]
        PairedPulseArea = 19
    }
}

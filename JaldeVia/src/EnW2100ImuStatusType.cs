namespace JaldeVia
{
    /// <summary>
    /// The IMU sensors of a W2100 headstage that are switched on.
    /// </summary>
    public enum EnW2100ImuStatusType
    {
        Off,
        Accel,
        Gyro,
        AccelGyro
    }
}

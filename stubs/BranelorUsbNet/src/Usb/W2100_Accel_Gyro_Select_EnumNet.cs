// Stand-in for the device library's enum of the IMU sensors of a W2100 headstage that are on.
namespace Branelor.Usb
{
    public enum W2100_Accel_Gyro_Select_EnumNet
    {
        AccelGyro,
        Accel,
        Gyro,
        Off
    }
}

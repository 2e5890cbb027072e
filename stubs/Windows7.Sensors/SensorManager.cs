// Stand-in for the Windows7.Sensors library, which is not to be had here; only the members that
// FlipController uses are here. Nothing here raises SensorEnter by itself: the sensor platform does
// that on Windows, and a test raises it as the platform would.
namespace Windows7.Sensors
{
    public delegate void SensorEnterEventHandler(Sensor sensor, SensorState state);

    public static class SensorManager
    {
        public static event SensorEnterEventHandler SensorEnter;
    }

    public class Sensor
    {
        public string FriendlyName { get; }
    }

    public enum SensorState
    {
        Ready,
        NotAvailable,
    }
}

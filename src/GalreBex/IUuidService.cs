namespace GalreBex
{
    public interface IUuidService
    {
        /// <summary>
        /// A stable identifier of this device.
        /// </summary>
        string DeviceID { get; }
    }
}

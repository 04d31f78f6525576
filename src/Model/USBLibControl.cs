using NORSAVEX.Utility;

namespace NORSAVEX.Model
{
    /// <summary>
    /// The USB library: finds a device by its vendor and product ids.
    /// </summary>
    public class USBLibControl
    {
        private delegate bool USB_FindDevice(int vendorId, int productId);

        private readonly USB_FindDevice _findDevice;

        public USBLibControl(UnmanagedLibLoader loader)
        {
            _findDevice = loader.GetFunction<USB_FindDevice>();
        }

        public ReturnTyp FindDevice(int vendorId, int productId)
        {
            return _findDevice(vendorId, productId).ToValue();
        }
    }
}

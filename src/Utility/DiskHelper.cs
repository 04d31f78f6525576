/*
 * Reports whether the drive holding the application's base directory is a fixed, removable or RAM
 * drive, finding it among the listed drives by its root path.
 */
using System.IO;
using System.Linq;

namespace NORSAVEX.Utility
{
    public static class DiskHelper
    {
        public static bool CheckDiskAvailable()
        {
            string drivePath = Path.GetPathRoot(System.AppDomain.CurrentDomain.BaseDirectory);
            DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault(p => p.Name == drivePath);

            if (driveInfo == null)
                return false;

            return driveInfo.DriveType == DriveType.Fixed ||
                driveInfo.DriveType == DriveType.Removable ||
                driveInfo.DriveType == DriveType.Ram;
        }
    }
}

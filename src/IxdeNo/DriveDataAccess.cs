/*
 * Maps a logical drive name to an identifier of the physical disk that holds it, using WMI. It
 * walks each disk drive, then that drive's partitions, then the logical disks on each partition.
 * It returns as soon as a logical disk's DeviceID equals the requested name.
 */
using System;
using System.Management;

namespace IxdeNo
{
    class DriveDataAccess
    {
        /// <summary>
        /// Finds the physical disk that holds the given logical drive and
        /// returns the last segment of its PNP device ID.
        /// </summary>
        /// <param name="driveName">"C:"</param>
        public static string getDriveSerialNumber(string driveName)
        {
            // One searcher serves all three levels; its QueryString is replaced with an
            // ASSOCIATORS query before each nested Get.
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive"))
            {
                ManagementObjectCollection moc, moc2;
                foreach (ManagementObject mo in mos.Get())
                {
                    string deviceId = mo.GetPropertyValue("DeviceID").ToString();
                    mos.Query.QueryString = "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + deviceId + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    moc = mos.Get();
                    if (moc.Count != 0)
                    {
                        foreach (ManagementObject mo2 in moc)
                        {
                            string partId = mo2.GetPropertyValue("DeviceID").ToString();
                            mos.Query.QueryString = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partId + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
                            moc2 = mos.Get();
                            if (moc2.Count != 0)
                            {
                                foreach (ManagementObject mo3 in moc2)
                                {
                                    string thisDrive = mo3.GetPropertyValue("DeviceID").ToString();
                                    string pnpDeviceId = mo.GetPropertyValue("PNPDeviceID").ToString();
                                    // The match is an exact, case-sensitive string comparison, so
                                    // the name must be given the way WMI reports it, such as C:.
                                    if (thisDrive == driveName)
                                    {
                                        // Keeps only the text after the last backslash of the
                                        // disk's PNP ID. If there is no backslash, LastIndexOf
                                        // gives -1 and the whole ID is returned.
                                        int backslashLoc = pnpDeviceId.LastIndexOf('\\');
                                        return pnpDeviceId.Substring(backslashLoc + 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty; // couldn't find the right drive name.
        }
    }
}

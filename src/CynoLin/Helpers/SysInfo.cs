/*
 * Builds machine identifiers from WMI hardware data by hashing it with MD5 and splitting the
 * uppercase hex digest into dash-separated groups. The current ID hashes the serial of the first
 * disk drive that reports one. The older ID hashes machine name, user name and a processor ID,
 * which falls back to BIOS and baseboard serials. The lookup helpers swallow query errors and fall
 * back to empty or prefix-only strings, and those strings are still hashed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CynoLin.Helpers
{
    internal static class SysInfo
    {
        public static string GetApplicationID()
        {
            // Yields 35 characters, four groups of 8 hex digits joined by dashes, as traced in
            // Separate.
            return Separate(ToMD5Hash(GetPrimaryStorageID()), 8, '-');
        }

        public static string GetBackCompatibleAppID()
        {
            // The three values are joined without delimiters before hashing, then split into eight
            // groups of 4, giving 39 characters.
            return Separate(ToMD5Hash(Environment.MachineName + Environment.UserName + GetCPU_ID()), 4, '-');
        }

        private static string GetPrimaryStorageID()
        {
            ManagementScope scope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
            // Connect runs outside the try, so a connection failure propagates to the caller; only
            // errors from the disk query are swallowed.
            scope.Connect();

            try
            {
                using (ManagementClass diskDrive = new ManagementClass(scope, new ManagementPath("Win32_DiskDrive"), new ObjectGetOptions()))
                {
                    // Returns the serial of the first drive that reports one, in enumeration
                    // order, and skips drives whose serial is null.
                    foreach (ManagementObject drive in diskDrive.GetInstances())
                        if (drive.Properties["SerialNumber"].Value != null)
                            return drive["SerialNumber"].ToString();
                }
            }
            catch
            { }

            // Reached when no drive has a serial or the query failed; GetApplicationID still
            // hashes the empty string.
            return String.Empty;
        }

        private static string GetUniversallyUniqueIdentifier()
        {
            ManagementScope scope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
            scope.Connect();

            try
            {
                using (ManagementClass systemProduct = new ManagementClass(scope, new ManagementPath("Win32_ComputerSystemProduct"), new ObjectGetOptions()))
                {
                    foreach (ManagementObject product in systemProduct.GetInstances())
                        if (product.Properties["UUID"].Value != null)
                            return product.Properties["UUID"].Value.ToString();
                }
            }
            catch
            { }

            return String.Empty;
        }

        private static string ToMD5Hash(string value)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Unicode hashes UTF-16 little-endian bytes, so the same text in another
            // encoding gives a different digest.
            byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes(value));

            StringBuilder sb = new StringBuilder();

            // X2 gives two uppercase hex digits per byte, so the 16-byte digest becomes 32
            // characters.
            foreach(byte b in hash)
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        private static string Separate(string value, int index, char separator = '-')
        {
            if (index <= 0)
                return value;

            // len is the final length including one trailing separator, and lenEx steps past a
            // group plus its inserted separator; for 32 characters with index 8, len is 36 and
            // inserts land at 8, 17, 26 and 35.
            int len = value.Length + value.Length / index;
            int lenEx = index + 1;

            for (int i = 0; i < len; i++)
            {
                // Each insertion lengthens value, so index moves on by lenEx to the next group
                // boundary; the insertion at 35 appends a separator at the very end.
                if (i == index && len > index)
                {
                    value = value.Insert(index, separator.ToString());
                    index += lenEx;
                }
            }
            // Drops that trailing separator, giving 8-8-8-8 (35 characters); with index 4 the same
            // steps yield eight groups of 4. value must be non-empty, since Last throws on an
            // empty string.
            if (char.ToUpperInvariant(value.Last()) == char.ToUpperInvariant(separator))
                value = value.Remove(value.Length - 1);
            return value;
        }

        private static string GetCPU_ID()
        {
            string cpuProcessorID = string.Empty;

            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                // Every processor is visited and the last one's value is kept; an exception leaves
                // whatever was set before it.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    PropertyData d = mo.Properties["processorID"];
                    // A null processorID falls back to the BIOS serial followed by the baseboard
                    // serials.
                    cpuProcessorID = d.Value != null ? d.Value.ToString() : GetBIOS_ID() + GetMotherBoard_ID();
                }
            }
            catch { }
            return cpuProcessorID;
        }

        private static string GetBIOS_ID()
        {
            string biosSerialNumber = "BIOS:"; //In case CPU ID fails we may not get even the BIOS Serial Number.
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BIOS");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    PropertyData d = mo.Properties["SerialNumber"];
                    // A found serial replaces the whole default, prefix included; with several
                    // BIOS entries the last non-null one wins.
                    if (d.Value != null)
                        biosSerialNumber = d.Value.ToString();
                }
            }
            catch { }
            return biosSerialNumber;
        }

        private static string GetMotherBoard_ID()
        {
            string motherBoardSerialNumber = "MB:"; //Incase CPU ID fails we may get only the Mother Board serial number.
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    PropertyData d = mo.Properties["SerialNumber"];
                    // Unlike the BIOS lookup, serials are appended after the prefix, so several
                    // boards are joined in enumeration order.
                    if (d.Value != null)
                        motherBoardSerialNumber += (d.Value.ToString());
                }
            }
            catch { }
            return motherBoardSerialNumber;
        }
    }
}

using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This machine's hardware id, read through WMI (Windows only)
/// </summary>
public static class MachineIdentity
{
    /// <summary>
    /// Returns the hardware id: the hex SHA-1 of the processor id, board serial and BIOS serial
    /// </summary>
    public static string GetMachineId()
    {
        StringBuilder source = new StringBuilder();
        source.Append(ReadProperty("Win32_Processor", "ProcessorId"));
        source.Append(ReadProperty("Win32_BaseBoard", "SerialNumber"));
        source.Append(ReadProperty("Win32_BIOS", "SerialNumber"));
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(source.ToString())));
    }

    private static string ReadProperty(string wmiClass, string property)
    {
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
        {
            foreach (ManagementBaseObject item in searcher.Get())
            {
                object value = item[property];
                if (value != null)
                {
                    return value.ToString().Trim();
                }
            }
        }
        return string.Empty;
    }
}

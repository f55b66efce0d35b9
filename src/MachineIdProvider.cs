/*
 * Builds a machine identifier from the CPU ProcessorId and the Windows MachineGuid. The two
 * strings are joined and hashed with SHA-256 to give 64 uppercase hex characters.
 */
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Text;

namespace BRAVITRA
{
    public static class MachineIdProvider
    {
        public static string ObterIdMaquina()
        {
            string cpuId = GetCpuId();
            string machineGuid = GetMachineGuid();

            string combo = cpuId + machineGuid;

            using (SHA256 sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(combo));
                return ByteArrayToHex(hash);
            }
        }

        /// <summary>
        /// Reads only the first processor returned by WMI. Any failure, or a missing value, gives
        /// an empty string, so an empty part still contributes to the hash.
        /// </summary>
        private static string GetCpuId()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                foreach (var obj in searcher.Get())
                {
                    return obj["ProcessorId"]?.ToString() ?? "";
                }
            }
            catch { }
            return "";
        }

        private static string GetMachineGuid()
        {
            try
            {
                // Returns the default "" when the value is absent, and null, mapped to "", when
                // the key is absent.
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "")?.ToString() ?? "";
            }
            catch { }
            return "";
        }

        /// <summary>
        /// "X2" writes two uppercase hex digits per byte, so the 32-byte SHA-256 hash becomes 64
        /// characters.
        /// </summary>
        private static string ByteArrayToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}

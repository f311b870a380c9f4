using System;
using System.Security.Cryptography;
using System.Text;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Names this machine for the licence server: a hash of the machine name, the user domain, the processor count
    /// and the operating system. It identifies the machine only; it checks and grants nothing.
    /// </summary>
    internal static class HardwareIDGenerator
    {
        public static string Value()
        {
            string machine = string.Join("|", Environment.MachineName, Environment.UserDomainName,
                Environment.ProcessorCount.ToString(), Environment.OSVersion.VersionString);
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(machine));
            return Convert.ToHexString(hash, 0, 16);
        }

        /// <summary>
        /// The hash the registration request carries for the registration details it is given.
        /// </summary>
        public static string GetHash(string value)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}

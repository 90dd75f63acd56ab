/*
 * Turns a MAC address string into a masked, MAC-shaped string. The address bytes are folded into a
 * 32-bit hash, and the hash is printed as six colon-separated hex bytes.
 */
using System;
using System.Net.NetworkInformation;

namespace Tallatix.InternetUpdate.BL.Feedback
{
	public class MacAdressHandling
	{
		/// <summary>
		/// Each byte is added after a 5-bit left shift, so the bits of neighbouring bytes overlap
		/// and high bits fall off the uint. For example, 01-00-00-00-00-00 gives 1 &lt;&lt; 25 =
		/// 33554432.
		/// </summary>
		private static uint CalculateHash(byte[] macAdress) {
			if (macAdress.Length != 6) {
				throw new InvalidOperationException("maxAdress array size must be six bytes");
			}
			uint hash = 0;
			for (int part = 0; part < 6; part++) {
				hash <<= 5;
				hash += macAdress[part];
			}
			return hash;
		}

		private static string MacAddressToString(byte[] bytes) {
			string result = String.Empty;
			for (int i = 0; i < bytes.Length; i++) { 
				result += bytes[i].ToString("X2");
				if (i != bytes.Length - 1) {
					result += ":";
				}
			}
			return result;
		}

		public static string GetHashedMacAdress(string macAdress) {
			// Colons are turned into hyphens because PhysicalAddress.Parse accepts
			// hyphen-separated addresses.
			macAdress = macAdress.Replace(':', '-');
			PhysicalAddress physicalAddress = PhysicalAddress.Parse(macAdress);
			uint hash = MacAdressHandling.CalculateHash(physicalAddress.GetAddressBytes());
			byte[] hashBytes = new byte[6];
			// The hash is written low byte first into the first four bytes, and the last two stay
			// zero. For example, "00:00:00:00:00:01" hashes to 1 and returns "01:00:00:00:00:00".
			for (int i = 0; i < 4; i++)
			{
				hashBytes[i] = (byte)(hash & 0xFF);
				hash >>= 8;
			}
			return MacAdressHandling.MacAddressToString(hashBytes);
		}
	}
}

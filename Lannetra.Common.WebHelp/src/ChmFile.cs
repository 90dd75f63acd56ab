using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lannetra.Common.WebHelp;

/// <summary>
/// Reads the names in the directory of a compiled help file (ITSF header, ITSP directory, PMGL listing chunks).
/// </summary>
internal static class ChmFile
{
	public static bool ContainsTopic(string chmFilePath, string topic)
	{
		string name = "/" + (topic ?? "").Split('#')[0].Replace('\\', '/').TrimStart('/');
		return ReadNames(chmFilePath).Contains(name, StringComparer.OrdinalIgnoreCase);
	}

	private static List<string> ReadNames(string chmFilePath)
	{
		var names = new List<string>();
		byte[] data = File.ReadAllBytes(chmFilePath);
		if (Encoding.ASCII.GetString(data, 0, 4) != "ITSF")
		{
			throw new InvalidDataException("no compiled help file: " + chmFilePath);
		}
		long directoryOffset = BitConverter.ToInt64(data, 0x48);
		if (Encoding.ASCII.GetString(data, (int)directoryOffset, 4) != "ITSP")
		{
			throw new InvalidDataException("no help file directory: " + chmFilePath);
		}
		int headerLength = BitConverter.ToInt32(data, (int)directoryOffset + 0x08);
		int chunkSize = BitConverter.ToInt32(data, (int)directoryOffset + 0x10);
		int chunkCount = BitConverter.ToInt32(data, (int)directoryOffset + 0x2C);
		for (int chunk = 0; chunk < chunkCount; chunk++)
		{
			int start = (int)directoryOffset + headerLength + chunk * chunkSize;
			if (Encoding.ASCII.GetString(data, start, 4) != "PMGL")
			{
				continue;
			}
			int end = start + chunkSize - BitConverter.ToInt32(data, start + 4);
			int position = start + 0x14;
			while (position < end)
			{
				int nameLength = (int)ReadEncInt(data, ref position);
				names.Add(Encoding.UTF8.GetString(data, position, nameLength));
				position += nameLength;
				ReadEncInt(data, ref position); // section
				ReadEncInt(data, ref position); // offset
				ReadEncInt(data, ref position); // length
			}
		}
		return names;
	}

	/// <summary>7 bits per byte, most significant first; a set high bit means more bytes follow.</summary>
	private static long ReadEncInt(byte[] data, ref int position)
	{
		long value = 0;
		byte b;
		do
		{
			b = data[position++];
			value = (value << 7) | (long)(b & 0x7F);
		} while ((b & 0x80) != 0);
		return value;
	}
}

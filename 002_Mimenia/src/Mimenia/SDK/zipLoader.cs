using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Mimenia.SDK
{
	// Packs a profile (key -> text) into a zip archive, one entry per key, and reads it back.
	// The sole (the profile's salt: "CityBuilderFile" for the local profile, the user id for
	// others) signs the archive, so an archive only loads with the sole it was made with.
	public class zipLoader
	{
		private const string SignEntry = "#sign";

		// What the last LoadZip read; null until a load succeeds.
		public Dictionary<string, string> loaded;

		public byte[] getZip(string _sole, Dictionary<string, string> _data)
		{
			using (var stream = new MemoryStream())
			{
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					if (_data != null)
					{
						foreach (var pair in _data)
						{
							WriteEntry(archive, pair.Key, pair.Value ?? string.Empty);
						}
					}
					WriteEntry(archive, SignEntry, Sign(_sole, _data));
				}
				return stream.ToArray();
			}
		}

		public bool LoadZip(byte[] _zip, string _sole)
		{
			loaded = null;
			if (_zip == null || _zip.Length == 0)
				return false;

			try
			{
				var data = new Dictionary<string, string>();
				string sign = null;
				using (var archive = new ZipArchive(new MemoryStream(_zip), ZipArchiveMode.Read))
				{
					foreach (var entry in archive.Entries)
					{
						using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
						{
							var text = reader.ReadToEnd();
							if (entry.FullName == SignEntry)
								sign = text;
							else
								data[entry.FullName] = text;
						}
					}
				}

				// A missing or foreign signature means the archive was changed or made for another
				// profile.
				if (sign == null || sign != Sign(_sole, data))
					return false;

				loaded = data;
				return true;
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}

		private static void WriteEntry(ZipArchive _archive, string _name, string _text)
		{
			var entry = _archive.CreateEntry(_name, CompressionLevel.Optimal);
			using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
			{
				writer.Write(_text);
			}
		}

		private static string Sign(string _sole, Dictionary<string, string> _data)
		{
			var keys = new List<string>();
			if (_data != null)
				keys.AddRange(_data.Keys);
			keys.Sort(string.CompareOrdinal);

			var text = new StringBuilder(_sole ?? string.Empty);
			foreach (var key in keys)
			{
				text.Append('\n').Append(key).Append('=').Append(_data[key] ?? string.Empty);
			}

			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
			}
		}
	}
}

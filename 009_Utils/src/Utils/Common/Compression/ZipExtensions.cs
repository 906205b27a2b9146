/*
 * Unpacks a zip archive held in a byte array into a directory, reading entry names with code page
 * 866 and copying each file out in 2048-byte chunks. Every entry path goes through GetEntryPath,
 * which refuses any path that resolves outside the target directory.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace Utils.Common.Compression
{
	public static class ZipExtensions
	{
		public static void ExtractZipTo(this byte[] data, string directory)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (directory == null) throw new ArgumentNullException("directory");

			using (var source = new MemoryStream(data))
			using (var zinput = new ZipInputStream(source, StringCodec.FromCodePage(866)))
			{
				var entry = zinput.GetNextEntry();

				while (entry != null)
				{
					if (entry.IsDirectory)
					{
						Directory.CreateDirectory(GetEntryPath(directory, entry.Name));
					}
					else if (entry.IsFile)
					{
						var entryPath = GetEntryPath(directory, entry.Name);
						var entryDirectory = Path.GetDirectoryName(entryPath);

						// Creates parent folders for files whose directory has no entry of its
						// own.
						if (!string.IsNullOrEmpty(entryDirectory) && Directory.Exists(entryDirectory) == false)
							Directory.CreateDirectory(entryDirectory);

						using (var bw = File.Create(entryPath))
						{
							var bw_data = new byte[2048];

							while (true)
							{
								// Read returns 0 at the end of the current entry, which ends this
								// file.
								var size = zinput.Read(bw_data, 0, bw_data.Length);
								if (size <= 0)
									break;
								bw.Write(bw_data, 0, size);
							}
						}
					}

					entry = zinput.GetNextEntry();
				}
			}
		}

		/// <summary>
		/// With root C:\out, ..\x.txt resolves to C:\x.txt and throws, while a\b.txt gives
		/// C:\out\a\b.txt. The separator in the prefix stops C:\outside from matching, matching
		/// ignores case, and an empty directory means the current one.
		/// </summary>
		static string GetEntryPath(string directory, string name)
		{
			var root = Path.GetFullPath(directory.Length == 0 ? "." : directory)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var path = Path.GetFullPath(Path.Combine(root, name));
			var trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			if (!string.Equals(trimmed, root, StringComparison.OrdinalIgnoreCase)
				&& !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new IOException("Zip entry '" + name + "' is outside of the target directory.");

			return path;
		}
	}
}

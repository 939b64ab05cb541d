using Jalmemex.AdvancedPackageManager.Model;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
	/// <summary>
	/// Main implementation of <see cref="IPackageReader"/>, taking care of the zip manipulation
	/// </summary>
	public class PackageReader : IPackageReader, IDisposable
	{
		/// <summary>
		/// Resource name of the package manifest
		/// </summary>
		protected const string PACKAGE_MANIFEST_FILE = "package.json";

		private ZipFile zipFile;
		private SortedDictionary<string, ZipEntry> zipEntries = new SortedDictionary<string, ZipEntry>();
		private Package packageManifest = null;
		private bool disposed = false;

		/// <summary>
		/// Construct a package reader from a block of data
		/// </summary>
		/// <param name="location">Location of package zip</param>
		public PackageReader(Uri location)
		{
			zipFile = ZipFile.Read(location.LocalPath);

			// A failed construction closes the zip again.
			try
			{
				foreach (ZipEntry entry in zipFile.Entries)
				{
					// Add throws on a duplicate entry name, so an archive with two entries of the same
					// name fails construction.
					zipEntries.Add(entry.FileName, entry);
				}

				// Runs last because it looks the manifest up in the entry map.
				ReadPackageManifest();
			}
			catch
			{
				zipFile.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Returns package manifest
		/// </summary>
		/// <returns>Returns package manifest as read from the package zip</returns>
		public Package GetPackageManifest()
		{
			return packageManifest;
		}

		/// <summary>
		/// Extract single file from archive
		/// </summary>
		/// <param name="fileName">Name of file within archive</param>
		/// <param name="targetDirectory">Extraction target directory</param>
		public void ExtractFile(string fileName, string targetDirectory)
		{
			if (zipEntries.ContainsKey(fileName))
			{
				ZipEntry entry = zipEntries[fileName];

				ExtractEntry(entry, targetDirectory);
			}
			else
			{
				throw new PackageException("File name '" + fileName + "' not found in zip");
			}
		}

		/// <summary>
		/// Extract all files in directory from archive
		/// </summary>
		/// <param name="directory">Directory with archive to be extracted (e.g. "files")</param>
		/// <param name="targetDirectory">Extraction target directory</param>
		public void ExtractDirectory(string directory, string targetDirectory)
		{
			foreach (var pair in zipEntries)
			{
				// The trailing slash keeps "files" from matching "files2/..."; an empty directory
				// name matches entries starting with "/".
				if (pair.Key.StartsWith(directory + "/"))
				{
					ExtractEntry(pair.Value, targetDirectory);
				}
			}
		}

		private static void ExtractEntry(ZipEntry entry, string targetDirectory)
		{
			// An empty or null target means the current directory; a trailing separator is added
			// so the prefix check below cannot match a sibling such as "out2" for "out".
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
			// Entry names containing ".." can resolve outside the target; such entries are
			// rejected before anything is written.
			if (!entryPath.StartsWith(basePath, StringComparison.Ordinal))
			{
				throw new PackageException("File name '" + entry.FileName + "' resolves outside of the target directory");
			}

			entry.Extract(targetDirectory);

			// Entries zipped on Unix keep their file mode in the upper half of the attributes; without
			// it an installed executable could not be started there.
			int mode = ((int)entry.Attributes >> 16) & 0x1FF;
			if (!OperatingSystem.IsWindows() && mode != 0 && !entry.IsDirectory)
			{
				File.SetUnixFileMode(entryPath, (UnixFileMode)mode);
			}
		}

		/// <summary>
		/// Dispose of all resources held by the reader
		/// </summary>
		public void Close()
		{
			if (zipFile != null)
			{
				// Clearing the map stops later extracts from using entries of the disposed
				// archive; they report "not found" instead.
				zipEntries.Clear();
				zipFile.Dispose();
				zipFile = null;
			}
		}

		private void ReadPackageManifest()
		{
			if (zipEntries.ContainsKey(PACKAGE_MANIFEST_FILE))
			{
				var entry = zipEntries[PACKAGE_MANIFEST_FILE];

				using (MemoryStream stream = new MemoryStream())
				{
					entry.Extract(stream);

					// Extract leaves the position at the end, so it must be rewound before
					// reading.
					stream.Seek(0, SeekOrigin.Begin);

					using (StreamReader streamReader = new StreamReader(stream))
					{
						packageManifest = Newtonsoft.Json.JsonConvert.DeserializeObject<Package>(streamReader.ReadToEnd());
					}
				}
			}
			
			// Also reached when the manifest exists but deserializes to null, for example a JSON
			// "null" body.
			if (packageManifest == null)
			{
				throw new PackageException("No valid package manifest file '" + PACKAGE_MANIFEST_FILE + "' found in zip");
			}
		}

		/// <summary>
		/// Standard <see cref="IDisposable"/> implementation
		/// </summary>
		/// <param name="disposing">True when called from <see cref="Dispose()"/></param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				Close();

				disposed = true;
			}
		}

		/// <summary>
		/// Standard <see cref="IDisposable"/> implementation
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}
	}
}

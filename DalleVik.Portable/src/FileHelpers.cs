using System;
using System.IO;
using Acr.XamForms.Mobile.IO;

namespace DalleVik.Portable
{
	/**
	 * Helps deal with accessing FileSystem elements without having to go through the same old steps
	 * like get a path or a file......
	 */
	public class FileHelpers
	{
		private IFileSystem fileSystem;

		public FileHelpers(IFileSystem fileSystem)
		{
			this.fileSystem = fileSystem;
		}

		private DalleVik.Portable.Services.IXamarinEssentialsService essentials;

		public FileHelpers(DalleVik.Portable.Services.IXamarinEssentialsService essentials)
		{
			this.essentials = essentials;
		}

		/**
		 * The file of that name in the app's data folder, or null when there is none.
		 */
		public FileInfo GetExistingFile(string fileName)
		{
			var file = new FileInfo(Path.Combine(essentials.AppDataDirectory, fileName));
			return file.Exists ? file : null;
		}

		/**
		 * Makes a file name acceptable to the file system.
		 */
		public static string GetLegalFileName(string fileName)
		{
		    // Each invalid character becomes '-', and so does each space, so "my photo.jpg"
		    // becomes "my-photo.jpg".
		    foreach (char c in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(c, '-');
			}
			fileName = fileName.Replace(' ', '-');
			return fileName;
		}

		/**
		 * Given a temp file spec, this will copy it into the cache directory.
		 * The source file will be deleted.
		 * 
		 * @param fileSpecSource This is the file spec to the temp file.
		 * 
		 * @return This returns the file spec to the file in the cache directory.
		 */
		public string MoveFile(string fileSpecSource, IDirectory destinationDirectory)
		{
			IFile tempFile = fileSystem.GetFile(fileSpecSource);
			// Move it into the cache directory.
			string fileSpecDestination = Path.Combine(destinationDirectory.FullName, Path.GetFileName(tempFile.FullName));
			IFile destinationTempFile = fileSystem.GetFile(fileSpecDestination);
			if (String.Equals(tempFile.FullName, destinationTempFile.FullName))
			    return fileSpecDestination;
			// Deleting first lets the move replace a cached file with the same name.
			if (destinationTempFile.Exists)
			    destinationTempFile.Delete();
			tempFile.MoveTo(fileSpecDestination);
			
			return fileSpecDestination;
		}

		/**
		 * Caches the file to the app's cache folder.
		 * 
		 * This will move the file if it is not already in the cache folder.
		 * 
		 * @param tempFile This is the full file spec to either a cached file, or a temporary file.
		 * 
		 * @return This returns the key for the file.  It is used by GetCachePath().
		 */
		public string CacheFile(string tempFile)
		{
			// A bare file name with no directory part is taken as an existing cache key and
			// returned unchanged. Any other path is moved into fileSystem.Public, and its file
			// name becomes the key, so "/tmp/a.jpg" becomes "a.jpg".
			if (!String.Equals(Path.GetFileName(tempFile), tempFile))
			{
				// Otherwise it is a tmp fpath.
				string fileSpecCache = MoveFile(tempFile, fileSystem.Public);
				tempFile = Path.GetFileName(fileSpecCache);
			}
			return tempFile;
		}

		/**
		 * This adds on the cache paths to the key.
		 * 
		 * @param imageKey This is the key from CacheFile().
		 * 
		 * @return This is the full file spec.
		 */
		public string GetCachePath(string imageKey)
		{
			// Must name the same folder that CacheFile moves files into, or keys would not
			// resolve.
			return Path.Combine(fileSystem?.Public.FullName ?? essentials.CacheDirectory, imageKey);
		}

		
		/**
		 * Tells if a file is cached.
		 */
		public bool CacheFileExists(string imageKey)
		{
		    IFile file = fileSystem.GetFile(GetCachePath(imageKey));
		    return file.Exists;
		}
	}
}

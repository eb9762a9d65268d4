using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Services;
using Ionic.Zip;

namespace ObmeMex.WebServices
{
	/// <summary>
	/// Class that handles media manipulation for admin site media manager 
	/// </summary>
	public class MediaManager
	{
		private const string TemplateExtension = ".ascx";
		private const string ContainerExtension = ".ascx";
		
		private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();


		/// <summary>
		/// Returns array of application relative paths to all templates.
		/// </summary>
		/// <returns>String array of template application relative paths.</returns>
		public string[] GetTemplates()
		{
			// Both folders are searched recursively and filtered on the same .ascx extension. The
			// returned entries are mapped physical paths, not application relative paths.
			var result = GetFiles(_mediaService.GetAppRelativeTemplateFolderPath(), TemplateExtension);
			return result;
		}


		/// <summary>
		/// Returns array of application relative paths to all Containers.
		/// </summary>
		/// <returns>String array of container application relative paths.</returns>
		public string[] GetContainers()
		{
			var result = GetFiles(_mediaService.GetAppRelativeContainerFolderPath(), ContainerExtension);
			return result;
		}

		/// <summary>
		/// Returns file contents if the path is a valid media item path.
		/// </summary>
		/// <param name="path">Physical path to media item.</param>
		/// <returns>Bytes of the media item.</returns>
		public byte[] GetFile(string path)
		{
			byte[] result = null;
			if (IsMediaItem(path))
			{
				result = File.ReadAllBytes(path);
			}
			return result;
		}

		#region Private implementation

		/// <summary>
		/// Gets the names of the file that reside in specific directory with certain extension.
		/// </summary>
		/// <param name="appRelativePath">Application relative path to search directory.</param>
		/// <param name="extension">Extension that the method should filter on.</param>
		/// <returns>String array with the absolute paths of the files.</returns>
		private string[] GetFiles(string appRelativePath, string extension)
		{
            // MapPath goes through HttpContext.Current, so this only works while an HTTP request
            // is being served.
            var mappedPath = MapPath(appRelativePath);
			string[] result = null;
			var files = Directory.GetFiles(mappedPath, "*", SearchOption.AllDirectories);
			if (string.IsNullOrEmpty(extension))
			{
				result = files;
			}
			else
			{
				var temp = new List<string>();

				foreach (var file in files)
				{
					// InvariantCulture comparison is case-sensitive, so a file ending in ".ASCX"
					// is not returned.
					if (file.EndsWith(extension, StringComparison.InvariantCulture))
					{
						temp.Add(file);
					}
				}
				result = temp.ToArray();
			}
			return result;
		}

        /// <summary>
        /// Map to server path
        /// </summary>
        private string MapPath(string virtualPath)
		{
			return HttpContext.Current.Server.MapPath(virtualPath);
		}

		#endregion

		#region New implementation

		/// <summary>
		/// Save a file or zip file to the given physical path.
		/// </summary>
		/// <param name="fileContents">Contents of the file.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="physicalPath">Physical path for the file.</param>
		public void SaveFile(byte[] fileContents, string fileName, string physicalPath)
		{
			// The folder and the combined path are both checked. Path.Combine returns fileName
			// alone when it is rooted, and fileName may contain "..", so checking only the folder
			// would not confine the write.
			if (IsMediaItem(physicalPath))
			{
				var filePath = Path.Combine(physicalPath, fileName);
				if (IsMediaItem(filePath))
				{
					// File.Create overwrites an existing file of the same name without warning.
					using (var stream = File.Create(filePath))
					{
						stream.Write(fileContents, 0, fileContents.Length);
					}
				}
			}
		}

		/// <summary>
		/// Checks that the item in the path is valid media item.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns>true if the item in the path is media item.</returns>
		private bool IsMediaItem(string path)
		{
			var result = false;
			//We cant call onto SiteService because it will be application relative paths
			//When MediaManger needs some wrapping next layer and it may be needed to call
			//onto SiteService then its "co-location" can no longer be assmumed.
			var mediaFolderPath = MapPath(_mediaService.GetAppRelativePublicSiteMediaFolderPath());
			if (!string.IsNullOrEmpty(path))
			{
				// GetFullPath resolves ".." segments first, so a path that climbs out of the media
				// folder is compared by where it really lands.
				var fullPath = Path.GetFullPath(path);
				// Trailing separators are trimmed so the folder compares equal whether or not the
				// configured path ends with one.
				var fullMediaFolderPath = Path.GetFullPath(mediaFolderPath)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				// A separator is appended before the prefix test so a sibling such as "media2"
				// does not count as being inside "media". The comparison ignores case.
				if (string.Equals(fullPath, fullMediaFolderPath, StringComparison.OrdinalIgnoreCase) ||
					fullPath.StartsWith(fullMediaFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
					result = true;
				}
			}
			return result;			
		}


		/// <summary>
		/// Deletes directory if it is media item
		/// </summary>
		/// <param name="path">Directory path</param>
		public void DeleteDirectory(string path)
		{
			if (IsMediaItem(path))
			{
				// The delete is recursive and removes all contents. The media root itself passes
				// the check, so it can be deleted too.
				Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// Deletes file if it is media item
		/// </summary>
		/// <param name="path">Path to the file.</param>
		public void DeleteFile(string path)
		{
			if (IsMediaItem(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Creates all directories and subdirectories in the specified path unless they already exist.
		/// </summary>
		/// <param name="path">Specifies the directory that should be created.</param>
		public void CreateDirectory(string path)
		{
			if (IsMediaItem(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Renames file in given location.
		/// </summary>
		/// <param name="sourcePath">Old file path.</param>
		/// <param name="destinationPath">New file path.</param>
		public void RenameFile(string sourcePath, string destinationPath)
		{
			// Both ends must lie inside the media folder. MoveTo throws if the destination already
			// exists.
			if (IsMediaItem(sourcePath) && IsMediaItem(destinationPath))
			{
				var file = new FileInfo(sourcePath);
				file.MoveTo(destinationPath);
			}
		}

		/// <summary>
		/// Returns the directories and files from specified directory path.
		/// </summary>
		/// <param name="path">Directory physical path.</param>
		/// <returns>MediaPathEntry array with the directories and files from the directory.</returns>
		public MediaPathEntry[] GetDirectories(string path)
		{
			var result = new List<MediaPathEntry>();
			// A null or empty path means the media root. Any other path must pass the media check,
			// otherwise an empty array is returned.
			if ((IsMediaItem(path)) || (string.IsNullOrEmpty(path)))
			{
				if (string.IsNullOrEmpty(path))
				{
					path = MapPath(_mediaService.GetAppRelativePublicSiteMediaFolderPath());
				}
				var dirs = Directory.GetDirectories(path);
				foreach (var dir in dirs)
				{
					var info = new DirectoryInfo(dir);
					result.Add(new MediaPathEntry() {Name = info.Name, Path = info.FullName});
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns the files from a specified directory path.
		/// </summary>
		/// <param name="path">Directory physical path.</param>
		/// <returns>MediaPathEntry array with the files from the directory.</returns>
		public MediaPathEntry[] GetFiles(string path)
		{
			var result = new List<MediaPathEntry>();
			if (IsMediaItem(path))
			{
				var files = Directory.GetFiles(path);
				foreach (var file in files)
				{
					var info = new FileInfo(file);
					result.Add(new MediaPathEntry() { Name = info.Name, Path = info.FullName });
				}
			}
			return result.ToArray();
		}

        /// <summary>
        /// pageIndex is 1-based, and 0 or negative is treated as the first page. Example: pageSize
        /// 20, pageIndex 3 skips 40 files. Returns null when the path is rejected.
        /// </summary>
        public MediaPathInfo GetFiles(string path, int pageSize, int pageIndex, string searchText)
        {
            MediaPathInfo mediaPathInfo = null;
            if (IsMediaItem(path))
            {
                var skipItems = 0;
                if(pageIndex>0)
                {
                    skipItems = pageSize * (pageIndex - 1);
                }

                mediaPathInfo = new MediaPathInfo();
                var searchPattern = "*.*";
                if(!string.IsNullOrEmpty(searchText))
                {
                    // searchText becomes a substring wildcard, e.g. "logo" gives "*logo*".
                    searchPattern = "*" + searchText + "*";
                }
                var allFiles = Directory.GetFiles(path,searchPattern); 
                // TotalCount counts every matching file before paging, so callers can work out the
                // page count.
                mediaPathInfo.TotalCount = allFiles.Length;

                var results = new List<MediaPathEntry>();
                var files = allFiles.Skip(skipItems).Take(pageSize).Select(p => p);
                for (var i = 0; i < files.Count(); i++)
                {
                    FileInfo info = new FileInfo(files.ElementAt(i));
                    var mpE = new MediaPathEntry() { Name = info.Name, Path = info.FullName };
                    results.Add(mpE);
                    // MediaItems is only assigned inside the loop, so it stays null when the
                    // requested page holds no files.
                    mediaPathInfo.MediaItems = results.ToArray();
                }
            }
            return mediaPathInfo;
        }

		#endregion


		/// <summary>
		/// Creates default media for the specified site.
		/// </summary>
		/// <param name="siteCode">Site's site code.</param>
		public void CreateMediaFolder(string siteCode)
		{
			var mediaFolderPath = MapPath(_mediaService.GetAppRelativePublicSiteMediaFolderPath());
			// siteCode is combined under the media root and then checked, so a rooted or ".."
			// siteCode that escapes the folder creates nothing.
			var newSiteMediaPath = Path.Combine(mediaFolderPath, siteCode);
			if (IsMediaItem(newSiteMediaPath))
			{
				CreateDirectory(newSiteMediaPath);
				var defaultSitePath = MapPath(_mediaService.GetAppRelativePublicSiteDefaultMediaFolderPath());
				// The default site's media is seeded into the new site folder.
				CopyContentRecursively(defaultSitePath, newSiteMediaPath);
			}
		}

		/// <summary>
		/// Copy all contents recursively from the source folder path to the destination path.
		/// </summary>
		/// <param name="sourceFolderPath">Source folder path</param>
		/// <param name="destinationFolderPath">Destination folder path.</param>
		private void CopyContentRecursively(string sourceFolderPath, string destinationFolderPath)
		{
			if (!Directory.Exists(destinationFolderPath))
			{
				Directory.CreateDirectory(destinationFolderPath);
			}
			//Copy all the files.
			var files = Directory.GetFiles(sourceFolderPath);
			foreach (var file in files)
			{
				var info = new FileInfo(file);
				// CopyTo without overwrite throws if the destination file already exists, which
				// aborts the rest of the copy.
				info.CopyTo(Path.Combine(destinationFolderPath, info.Name));
			}

			//Copy folders recursively
			var directories = Directory.GetDirectories(sourceFolderPath);
			foreach (var dir in directories)
			{
				var info = new DirectoryInfo(dir);
				// Subfolders are copied depth-first, and the destination folder is created at the
				// start of each call.
				CopyContentRecursively(dir, Path.Combine(destinationFolderPath, info.Name));
			}
		}

		/// <summary>
		/// Returns the available css classes from the content master css.
		/// </summary>
		/// <param name="siteCode">Site code.</param>
		/// <returns>String with css classes.</returns>
		public string[] GetArticleCssClasses(string siteCode)
		{

			var articleStyleFileName = "Article.css";
			var articleStyleFilePath = Path.Combine(MapPath(_mediaService.GetAppRelativePublicSiteStyleMediaFolderPath(siteCode)), articleStyleFileName);
			// Falls back to the default site's Article.css when the site has none. The result is
			// an empty array when neither file exists.
			if (!File.Exists(articleStyleFilePath))
			{
				//Use the one from default site
				articleStyleFilePath = Path.Combine(MapPath(_mediaService.GetAppRelativePublicSiteDefaultMediaFolderPath()), articleStyleFileName);
			}

			var cssClasses = new List<string>();
			if (File.Exists(articleStyleFilePath))
			{
				using (TextReader reader = new StreamReader(articleStyleFilePath))
				{
					// Line breaks are removed so each rule is matched on a single line.
					var content = reader.ReadToEnd().Replace("\n", string.Empty).Replace("\r", string.Empty);
					var regex =
						new Regex(
							@"\.(?<class>([A-Za-z]+)([ ]*)?){((\s*([^:]+)\s*:\s*([^;]+?)\s*;\s*)*?)}");
					var matches = regex.Matches(content);
					regex.GetGroupNames();
					foreach (Match match in matches)
					{
						cssClasses.Add(match.Groups["class"].Value);
					}
				}
			}
			return cssClasses.ToArray();
		}

        /// <summary>
        /// Saves the Zip file to the media folder
        /// </summary>
        /// <param name="physicalPath">Path of the media folder</param>
        /// <param name="fileContent">bytes array of the files to be saved</param>
        public void SaveZipFileMedia(string physicalPath, byte[] fileContent)
        {
            try
            {
                if (IsMediaItem(physicalPath))
                {
                    var memoryStream = new MemoryStream(fileContent);
                    using (var zipFile = ZipFile.Read(memoryStream))
                    {
                        foreach (var entry in zipFile)
                        {
                            // Each entry is checked against its extracted location, so entries
                            // whose names point outside the media folder are skipped.
                            if (IsMediaItem(Path.Combine(physicalPath, entry.FileName)))
                            {
                                entry.Extract(physicalPath, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures are logged and swallowed, so the caller gets no signal that
                // extraction failed or stopped partway.
                Log.Error(ex,"Error saving zip file");
            }
        }
	}

   
}

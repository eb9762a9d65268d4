using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.WebServices
{
	/// <summary>
	/// Web service for managing media files.
	/// </summary>
	[WebService(Namespace = "http://services.example/VerticalPlatform/Public/Services/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class VpFileService : WebService
	{
		/// <summary>
		/// Every file operation below delegates to MediaManager. Paths are physical server paths,
		/// and MediaManager confines them to the public media folder.
		/// </summary>
		readonly MediaManager _mediaManager = new MediaManager();

		/// <summary>
		/// Returns application relative paths to template for current site.
		/// </summary>
		/// <returns>String array of template application relative paths.</returns>
		[WebMethod]
		public string[] GetTemplates()
		{
			// These paths come from the template folder and are not limited to the media folder.
			return _mediaManager.GetTemplates();
		}
		/// <summary>
		/// Returns application relative paths to containers for current site.
		/// </summary>
		/// <returns>String array of container application relative paths.</returns>
		[WebMethod]
		public string[] GetContainers()
		{
			return _mediaManager.GetContainers();
		}

		/// <summary>
		/// Returns file contents if the path is a valid media item path.
		/// </summary>
		/// <param name="path">Physical path to media item.</param>
		/// <returns>Bytes of the media item.</returns>
		[WebMethod]
		public byte[] GetFile(string path)
		{
			return _mediaManager.GetFile(path);
		}


		/// <summary>
		/// Renames the file in path.
		/// </summary>
		/// <param name="sourcePath">Old file path.</param>
		/// <param name="destinationPath">New file path.</param>
		[WebMethod]
		public void RenameFile(string sourcePath, string destinationPath)
		{
			_mediaManager.RenameFile(sourcePath, destinationPath);
		}

		/// <summary>
		/// Create media folder .
		/// </summary>
		[WebMethod]
		public void CreateMediaFolder(string siteCode)
		{
			_mediaManager.CreateMediaFolder(siteCode);
		}
		


		/// <summary>
		/// Upload file into the media repository. The save location is specific to site.
		/// </summary>
		/// <param name="fileContent">Contents of the file to be saved.</param>
		/// <param name="fileName">Name of the file to be saved.</param>
		/// <param name="physicalPath">Directory physical path to the file.</param>
		[WebMethod]
		public void UploadFile(byte[] fileContent, string fileName, string physicalPath)
		{
			// Writes nothing when either the folder or the combined file path falls outside the
			// media folder.
			_mediaManager.SaveFile(fileContent, fileName, physicalPath);
		}

		/// <summary>
		/// Upload the file into media path and extract files from zip file
		/// </summary>
		/// <param name="physicalPath">Physical path </param>
		/// <param name="fileContent">byte array of file contents</param>
		[WebMethod]
		public void UploadZipFileAndExtractMedia(string physicalPath,byte[] fileContent)
		{
			// Failures are logged, not returned to the caller.
			_mediaManager.SaveZipFileMedia(physicalPath, fileContent);
		}

		/// <summary>
		/// Create directory to the physical path.
		/// </summary>
		/// <param name="path">Physical path of the directory to be created.</param>
		[WebMethod]
		public void CreateDirectory(string path)
		{
			_mediaManager.CreateDirectory(path);
		}

		/// <summary>
		/// Delete a directory on physical path.
		/// </summary>
		/// <param name="path">Directory path.</param>
		[WebMethod]
		public void DeleteDirectory(string path)
		{
			// The delete is recursive.
			_mediaManager.DeleteDirectory(path);
		}
		/// <summary>
		/// Deletes a file on physical path
		/// </summary>
		/// <param name="path">Path to file to be removed.</param>
		[WebMethod]
		public void DeleteFile(string path)
		{
			_mediaManager.DeleteFile(path);
		}
		/// <summary>
		/// Returns the directories on a directory that represents the physical path.
		/// </summary>
		/// <param name="path">Physical path to a directory.</param>
		/// <returns>MediaPathEntry array with directories from the specified directory path.</returns>
		[WebMethod]
		public MediaPathEntry[] GetDirectories(string path)
		{
			// Pass an empty path to list the media root.
			return _mediaManager.GetDirectories(path);
		}

		/// <summary>
		/// Returns the files from a directory that represents the physical path.
		/// </summary>
		/// <param name="path">Physical path to a directory.</param>
		/// <returns>MediaPathEntry array with files from the specified directory path.</returns>
		[WebMethod]
		public MediaPathEntry[] GetFiles(string path)
		{
			return _mediaManager.GetFiles(path);
		}

        /// <summary>
        /// Returns the filtered files from a directory that represents the physical path.
        /// </summary>
        /// <param name="path">Physical path to a directory.</param>
        /// <returns>MediaPathInfo with filtered files from the specified directory path.</returns>        
        [WebMethod]
        public MediaPathInfo GetFilteredFiles(string path, int pageSize, int pageIndex, string searchText)
        {
            // pageIndex is 1-based. The result is null for a path outside the media folder.
            return _mediaManager.GetFiles(path,pageSize,pageIndex,searchText);
        }

        /// <summary>
        /// Returns a configuration object from web.config file
        /// </summary>
        /// <returns>Configuration object</returns>
        [WebMethod]
        public ConfigInformation GetConfigurations()
        {
            return VerticalPlatform.Core.Constants.Configuration.GetConfiguration();
        }


		[WebMethod]
		public String[] GetArticleCssClasses(string siteCode)
		{
			return _mediaManager.GetArticleCssClasses(siteCode);
		}
	}
}

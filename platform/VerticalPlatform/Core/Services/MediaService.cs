using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Paths of the sites' media files, kept under ~/Media/{site}/.</summary>
	public class MediaService
	{
		/// <summary>The URL folder of a site's media of one content type: /Media/{siteId}/{type}s/.</summary>
		public string GetContentTypeMediaPath(Site site, ContentType contentType)
		{
			return VirtualPathUtility.ToAbsolute("~/Media/" + site.Id + "/" + contentType + "s/");
		}

		/// <summary>The URL of a site's media file of one content type; empty when the file is not there.</summary>
		public string GetContentImage(Site site, ContentType contentType, string fileName)
		{
			string url = GetContentTypeMediaPath(site, contentType) + fileName;
			return System.IO.File.Exists(HostingEnvironment.MapPath(url)) ? url : string.Empty;
		}

		/// <summary>The URL of a content type's default image (default.jpg in its media folder); empty when the file is not there.</summary>
		public string GetDefaultContentImage(Site site, ContentType contentType)
		{
			return GetContentImage(site, contentType, "default.jpg");
		}

		/// <summary>The app-relative path of a site's public document; empty when the file is not there.</summary>
		public string GetAppRelativePublicSiteDocumentPath(string siteCode, string fileName)
		{
			string path = "~/Media/" + siteCode + "/Documents/" + fileName;
			return System.IO.File.Exists(HostingEnvironment.MapPath(path)) ? path : string.Empty;
		}

		public string GetCountryFlagImage(string isoCode, Site site)
		{
			return VirtualPathUtility.ToAbsolute("~/Media/Flags/" + isoCode + ".png");
		}

		/// <summary>The URL of a content item's image in one size ({id}_{size}.jpg); empty when the file is not there.</summary>
		public string GetContentImage(Site site, ContentType contentType, int contentId, ThumbImagesSize size)
		{
			return GetContentImage(site, contentType, GetContentImageFileName(contentId, size));
		}

		/// <summary>The folder of the page templates (.ascx).</summary>
		public string GetAppRelativeTemplateFolderPath()
		{
			return "~/Templates/";
		}

		/// <summary>The folder of the module containers (.ascx, one subfolder each).</summary>
		public string GetAppRelativeContainerFolderPath()
		{
			return "~/Containers/";
		}

		/// <summary>The media folder that holds every site's media folder.</summary>
		public string GetAppRelativePublicSiteMediaFolderPath()
		{
			return "~/Media/";
		}

		/// <summary>The default site's media folder, copied for a new site.</summary>
		public string GetAppRelativePublicSiteDefaultMediaFolderPath()
		{
			return "~/Media/Default/";
		}

		public string GetAppRelativePublicSiteStyleMediaFolderPath(string siteCode)
		{
			return "~/Media/" + siteCode + "/Styles/";
		}

		/// <summary>The URL of an image by its code in one size ({code}_{size}.jpg); empty when the file is not there.</summary>
		public string GetContentImage(Site site, ContentType contentType, string imageCode, ThumbImagesSize size)
		{
			return GetContentImage(site, contentType, imageCode + "_" + size + ".jpg");
		}

		/// <summary>The URL of an article list image by its code in a custom size ({code}_{size}.jpg, size as "120x90" or a ThumbImagesSize number).</summary>
		public string GetArticleListCustomSizeImage(Site site, ContentType contentType, string imageCode, string size)
		{
			int number;
			return GetContentImage(site, contentType, imageCode + "_" + (int.TryParse(size, out number) ? ((ThumbImagesSize)number).ToString() : size) + ".jpg");
		}

		/// <summary>The pixel size of a custom image size ("120x90"); empty when it is not one.</summary>
		public System.Drawing.Size GetCustomThumbImageSize(string size)
		{
			string[] parts = (size ?? string.Empty).ToLowerInvariant().Split('x');
			int width, height;
			return parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height) ? new System.Drawing.Size(width, height) : System.Drawing.Size.Empty;
		}

		/// <summary>The pixel size of the image sizes: Small 75x75, _200X150 200x150, Medium 150x150.</summary>
		public System.Drawing.Size GetImageDimensions(ThumbImagesSize size)
		{
			switch (size)
			{
				case ThumbImagesSize.Small: return new System.Drawing.Size(75, 75);
				case ThumbImagesSize._200X150: return new System.Drawing.Size(200, 150);
				case ThumbImagesSize.Medium: return new System.Drawing.Size(150, 150);
				default: return System.Drawing.Size.Empty;
			}
		}

		/// <summary>The absolute URL (on the site's primary host) of the article's thumbnail image ({code}_Medium.jpg) for sharing; empty when there is none.</summary>
		public string GetArticleThumbnailImageForSharing(Site site, ContentType contentType, string imageCode)
		{
			string url = GetContentImage(site, contentType, imageCode, ThumbImagesSize.Medium);
			object host = string.IsNullOrEmpty(url) ? null : VerticalPlatform.Core.Data.Db.Scalar("SELECT HttpAliasName FROM HttpAlias WHERE SiteId = @site ORDER BY IsPrimary DESC, Id LIMIT 1", "@site", site.Id);
			return host == null ? string.Empty : "http://" + host + url;
		}

		/// <summary>The file name of a content item's image in one size: {id}_{size}.jpg.</summary>
		public string GetContentImageFileName(int contentId, ThumbImagesSize size)
		{
			return contentId + "_" + size + ".jpg";
		}

		/// <summary>The URL of a content item's image in its original size ({id}.jpg); empty when the file is not there.</summary>
		public string GetContentImage(Site site, ContentType contentType, int contentId)
		{
			return GetContentImage(site, contentType, contentId + ".jpg");
		}

		/// <summary>The size of that name (any case); Medium when there is none.</summary>
		public ThumbImagesSize GetThumbImageSize(string sizeName)
		{
			ThumbImagesSize size;
			return Enum.TryParse(sizeName, true, out size) ? size : ThumbImagesSize.Medium;
		}

		/// <summary>The sizes images of the content type are kept in.</summary>
		public List<ThumbImagesSize> GetImageSizesForContentType(ContentType contentType)
		{
			return Enum.GetValues(typeof(ThumbImagesSize)).Cast<ThumbImagesSize>().ToList();
		}

		public ThumbImagesSize GetDefaultImagesSizeForContentType(ContentType contentType)
		{
			return ThumbImagesSize.Medium;
		}

		/// <summary>The app-relative path of a site's public image in one size: ~/Media/{siteCode}/Images/{name}_{size}.jpg.</summary>
		public string GetPublicSiteMediaContentImageAppPath(string siteCode, string imageName, ThumbImagesSize size)
		{
			return "~/Media/" + siteCode + "/Images/" + imageName + "_" + size + ".jpg";
		}

		/// <summary>The app-relative path of the site's default product image.</summary>
		public string GetProductDefaultImage(int siteId)
		{
			return "~/Media/" + siteId + "/Products/default.jpg";
		}
	}
}

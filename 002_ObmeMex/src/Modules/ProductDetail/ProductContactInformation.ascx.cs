/*
 * Shows the contact block for the manufacturer of the product named by the "pid" query value.
 * OnLoad loads that vendor and its parent, reads the vendor's show/hide parameters, and applies
 * module settings that limit display by vendor rank. If the control is still not empty, it writes
 * HTML through an HtmlTextWriter over a StringWriter into the literal controls, builds
 * click-through tracking code, and registers page scripts under fixed keys so each is added once
 * per page. The rendering steps share Vendor, ParentVendor, Product, the _show flags and
 * _vendorLinkUrl, which is set while the profile link is written and read later for the logo link,
 * so their call order matters.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Entities;

using ServiceFactory = VerticalPlatform.Core.Services.ServiceFactory;
using System.IO;
using System.Linq;
using MelraDex.Web;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;


namespace ObmeMex.Modules.ProductDetail
{
	public partial class ProductContactInformation : ModuleBase
	{
		#region Constants
		/// <summary>
		/// CSS classes for the inner div of each social link; RenderWebSites picks one according to
		/// the website's ContactType.
		/// </summary>
		private const string FacebookCSSClass = "fw_facebook";
		private const string TwitterCSSClass = "fw_twitter";
		private const string LinkedInCSSClass = "fw_linkedin";
		private const string GooglePlusCSSClass = "fw_googleplus";
		private const string YouTubeCSSClass = "fw_youtube";
		#endregion
		#region Private Members

		// The  services
		private readonly VerticalPlatform.Core.Services.ProductService _productService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ProductService>();
		/// <summary>
		/// Turns a website's UrlId into the Url record whose text becomes the href and whose name
		/// becomes the link text.
		/// </summary>
		private readonly VerticalPlatform.Core.Services.UrlService _urlService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.UrlService>();
		private readonly VerticalPlatform.Core.Services.CategoryService _categoryService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.CategoryService>();
		/// <summary>
		/// Issues click-through link ids, used both as website anchor ids and as the token passed
		/// to the client-side contact-info tracking call.
		/// </summary>
		private readonly VerticalPlatform.Core.Services.LeadService _leadService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.LeadService>();
		/// <summary>
		/// Used only by GetArticleTypeName to get the article type name for the tab script.
		/// </summary>
		private VerticalPlatform.Core.Services.ArticleService _articleService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ArticleService>();

		#endregion
		/// <summary>
		/// Cache for CategoryId; zero means it has not been read yet or could not be parsed.
		/// </summary>
		private int _categoryId;
		/// <summary>
		/// Cache for ProductId; while it is zero the query string is parsed again on every access.
		/// </summary>
		private int _productId;
		/// <summary>
		/// Set when there is no manufacturer, when the rank filter rejects the vendor, or when the
		/// vendor has no contact records. The last case is set inside RenderContactInfo, after
		/// OnLoad has already passed its emptiness check.
		/// </summary>
		private bool _isEmpty;
		/// <summary>
		/// Filled by SetVendorProfileLink while contact info is rendered and read afterwards by
		/// DisplayVendorImage as the logo's href; if it is still empty, the logo anchor has no
		/// href.
		/// </summary>
		private string _vendorLinkUrl;
		/// <summary>
		/// Thumbnail unless the module setting names another ThumbImagesSize member.
		/// </summary>
		private ThumbImagesSize _imageSize;
		/// <summary>
		/// Raw "ppim" value; CreateClickThroughTrackingCode reads the part after the first
		/// underscore as the position number.
		/// </summary>
		private string _matrixPosition;
		/// <summary>
		/// All four flags start false; LoadVendorContactInformationParameters sets them to true and
		/// then clears each one that a vendor parameter turns off.
		/// </summary>
		private bool _showAddress;
		private bool _showEmail;
		private bool _showPhoneNumbers;
		private bool _showWebsite;
		/// <summary>
		/// Collects tracking script between BeginTrackingScript and EndTrackingScript in
		/// CreateClickThroughTrackingCode; AddStartupScripts reads the result, so it must run
		/// afterwards.
		/// </summary>
		private VerticalPlatform.Core.Web.UI.ClickThroughTrackingCodeBuilder clickThroughTracking = new VerticalPlatform.Core.Web.UI.ClickThroughTrackingCodeBuilder();

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
		{
			get
			{
				return _isEmpty;
			}
		}

		/// <summary>
		/// Gets the matrix position.
		/// </summary>
		/// <value>The matrix position.</value>
		private string MatrixPosition
		{
			get
			{
				// Tests the cached field, not ProductId, so "ppim" is read only after ProductId
				// has already filled the cache; otherwise the last stored value, possibly null, is
				// returned.
				if (_productId > 0)
				{
					if (!String.IsNullOrEmpty(Request.QueryString["ppim"]))
					{
						_matrixPosition = Request.QueryString["ppim"];
					}
				}
				return _matrixPosition;
			}
		}

		private bool FeaturedItemRenderedOutsideFeaturedBlock
		{
			get
			{
				// True whenever "firofb" is present and non-empty, whatever its value; the result
				// is passed to the tracking object.
				var result = false;
				if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
				{
					result = true;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets a matrix position
		/// </summary>
		/// <value>The matrix vendor position.</value>
		private int MatrixVendorPosition
		{
			get
			{
				// Returns 0 when "vpim" is absent or not an integer; for example "3" gives 3 and
				// "abc" gives 0.
				if (!String.IsNullOrEmpty(Request.QueryString["vpim"]))
				{
					int vendorMatrixPosition;
					if (int.TryParse(Request.QueryString["vpim"], out vendorMatrixPosition))
					{
						return vendorMatrixPosition;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Gets the category id.
		/// </summary>
		/// <value>The category id.</value>
		private int CategoryId
		{
			get
			{
				// "ncatid" takes precedence: "catid" is tried only when "ncatid" is empty. If
				// "ncatid" is present but not numeric, TryParse leaves the field at 0 and "catid"
				// is not consulted.
				if (_categoryId == 0)
				{
					if (!String.IsNullOrEmpty(Request.QueryString["ncatid"]))
					{
						if (int.TryParse(Request.QueryString["ncatid"], out _categoryId))
						{
							return _categoryId;
						}
					}
					else if (!String.IsNullOrEmpty(Request.QueryString["catid"]))
					{
						// TryParse writes straight into the field, so a failed parse leaves it at
						// 0 and the next access tries again.
						if (int.TryParse(Request.QueryString["catid"], out _categoryId))
						{
						}
					}
				}
				return _categoryId;
			}
		}

		/// <summary>
		/// Gets the product id.
		/// </summary>
		/// <value>The product id.</value>
		private int ProductId
		{
			get
			{
				int productId = 0;
				if (_productId == 0)
				{
					if (!String.IsNullOrEmpty(Request.QueryString["pid"]))
					{
						// A "pid" of "0" or a non-numeric value leaves the cache at 0, so
						// ProductId yields 0.
						if (int.TryParse(Request.QueryString["pid"], out productId))
						{
							_productId = productId;
						}
					}
				}
				return _productId;
			}
		}

		private int ArticleTypeId
		{
			get
			{
				int articleTypeId = 0;
				int tempvalue = 0;
				// Not cached: "atid" is parsed on every access and yields 0 when it is absent or
				// invalid.
				if (!String.IsNullOrEmpty(Request.QueryString["atid"]))
				{
					if (int.TryParse(Request.QueryString["atid"], out tempvalue))
					{
						articleTypeId = tempvalue;
					}
				}
				return articleTypeId;
			}
		}

		/// <summary>
		/// Gets the Vendor
		/// </summary>
		/// <value>The Vendor.</value>
		private Vendor Vendor { get; set; }

		/// <summary>
		/// Vendor itself when it has no parent, otherwise the parent loaded by id. The name,
		/// profile link, contact records and logo come from it, while rank, visibility parameters,
		/// the office-order parameter and tracking use Vendor.
		/// </summary>
		private Vendor ParentVendor { get; set; }

		/// <summary>
		/// Gets the Product.
		/// </summary>
		/// <value>The Product.</value>
		private Product Product { get; set; }

		/// <summary>
		/// Returns the ModuleInstanceId of the TabContainer that is this control's parent's naming
		/// container. Returns 0 when there is no such container or when reading the id throws
		/// ModuleException, which is logged; 0 makes AddClientScript skip the tab script.
		/// </summary>
		private int GetTabContainerinstanceId()
		{
			int tabContainerInstanceId = 0;
			var parent = this.Parent.NamingContainer as Containers.TabContainer.TabContainer;
			if (parent != null)
			{
				try
				{
					tabContainerInstanceId = parent.ModuleInstanceId;
				}
				catch (ModuleException exception)
				{
					VerticalPlatform.Core.Log.Error(exception);
				}

			}
			return tabContainerInstanceId;
		}
		#region Web Form Events

		protected override void OnLoad(System.EventArgs e)
		{
			var watch = new System.Diagnostics.Stopwatch();
			watch.Start();
			base.OnLoad(e);

			// Get data from service
			Vendor = _productService.GetManufacturer(ProductId);
			// Without a manufacturer the parent lookup and the parameter loading are skipped,
			// because both read Vendor's members.
			if (Vendor == null)
			{
				_isEmpty = true;
			}
			else
			{
				GetParentVendor();
			}
			// The product is loaded in every case; the rank filter below applies only when both
			// Vendor and Product exist.
			Product = _productService.GetProduct(ProductId);
			if (Vendor != null)
			{
				LoadVendorContactInformationParameters();
			}

			// Check for css image size setting
			string imageSize = GetSetting("VendorContactInformationThumbnailImageSize", string.Empty);
			_imageSize = ThumbImagesSize.Thumbnail;

			// parse image size
			if (!String.IsNullOrEmpty(imageSize))
			{
				// Enum.Parse throws when the setting does not name a ThumbImagesSize member; the
				// comparison is case-sensitive.
				_imageSize = (ThumbImagesSize)Enum.Parse(typeof(ThumbImagesSize), imageSize);
			}

			// Check for Vendor Rank and Product Rank settings
			bool onlyMinimizedVendors = (GetSetting("ContactInformationOnlyForMinimizedVendors", "False") == "True");
			bool onlyStandardVendors = (GetSetting("ContactInformationOnlyForStandardVendors", "False") == "True");
			bool onlyFeaturedVendors = (GetSetting("ContactInformationOnlyForFeaturedVendors", "False") == "True");


			bool onlyNoneRankedVendors = GetSetting("ContactInformationOnlyForNoneRankedVendors", "False") == "True";

			// With no rank setting on, every vendor is shown. Otherwise only ranks whose setting
			// is on pass: for example, with only Standard set, Rank 2 is shown and Rank 3 empties
			// the control. Ranks outside 0–3 hit the default case and stay visible.
			bool showAll = (!onlyMinimizedVendors && !onlyStandardVendors && !onlyNoneRankedVendors && !onlyFeaturedVendors);

			// if Vendor and Product rank setting is not set for all, then check for rank
			if (Vendor != null && Product != null && !showAll)
			{
				// Hide the contact info if the vendor rank is not one of the selected ranks
				switch (Vendor.Rank)
				{
					case 0:
						if (!onlyNoneRankedVendors)
						{
							_isEmpty = true;
						}
						break;
					case 1:
						if (!onlyMinimizedVendors)
						{
							_isEmpty = true;
						}
						break;
					case 2:
						if (!onlyStandardVendors)
						{
							_isEmpty = true;
						}
						break;
					case 3:
						if (!onlyFeaturedVendors)
						{
							_isEmpty = true;
						}
						break;
					default:
						break;
				}
			}

			// Order matters: RenderContactInfo fills the literals and _vendorLinkUrl, and
			// CreateClickThroughTrackingCode must run before AddStartupScripts reads the tracking
			// code.
			if (!_isEmpty)
			{
                // Render the contact info
				RenderContactInfo();

				// Create the ClickThroughTracking code
				CreateClickThroughTrackingCode();

				// Add client side scripts and startup scripts
				AddStartupScripts();
				AddClientScript();

			}

			// Notify the dependent modules as the vendor object is initialized here
			UpdateDependentModules();

			watch.Stop();
			LogTime((int)watch.ElapsedMilliseconds, "Load");
		}

		private void AddStartupScripts()
		{
			// If the builder produced no tracking code, nothing is registered, including the
			// contact-info tracking call built below.
			var trackingScript = clickThroughTracking.GetTrackingCode();
			string contactinfoclassname = "";
			// With the setting on, a click-through id is created for the product and passed to the
			// client function with true; otherwise false and an empty token are passed.
			if (GetSetting("ContactInformationTabClickThroughTracking", "False") == "True")
			{
				var ciClickThroughToken = _leadService.CreateClickthroughLinkId(Product.Id, 0, ModuleInstanceId, true, false);
				contactinfoclassname = "VP.ProductContactInformation.ContactInfoClickThroughTracking('" + ModuleInstanceId + "',true,'" + ciClickThroughToken + "');";
			}
			else
			{
				contactinfoclassname = "VP.ProductContactInformation.ContactInfoClickThroughTracking('" + ModuleInstanceId + "',false," + "''" + ");\n";
			}

			if (!String.IsNullOrEmpty(trackingScript))
			{
				string key = "ContactInformation";
				// The key is fixed, so only the first instance on a page registers its script;
				// later instances add nothing.
				if (!SiteContext.Current.PageScripts.ContainsKey(key))
				{
					// On document ready the script creates the client-side
					// VP.ProductContactInformation object, binds clickThroughTrack to
					// ".contactInfo" elements and runs the contact-info tracking call; the
					// tracking code follows after the ready handler.
					string scriptText = "$(document).ready(function(){$(document).ready(function(){ var productContactInfo = new VP.ProductContactInformation();});$(\".contactInfo\").clickThroughTrack({});" + contactinfoclassname + "});" + trackingScript;
					SiteContext.Current.PageScripts.Add(key, scriptText);
				}
			}
		}

		private void RenderContactInformation(ContactInformation contact, HtmlTextWriter writer)
		{
			// The link and vendor name come from ParentVendor. The heading is always written; the
			// other sections need a non-null contact and appear in the order address, phone,
			// email, profile link, websites.
			var vendorProfileLink = UrlBuilder.GetVendorDetailPageUrl(ParentVendor.Id);

			// Vendor Name
			RenderVendorName(writer,vendorProfileLink);

			if (contact != null)
			{
				// Address Detail
				RenderAddressDetails(contact, writer);

				// Phone
				RenderPhoneInformation(contact, writer);

				// Email
				RenderEmail(contact, writer);

				// Set the vendor profile link
				SetVendorProfileLink(contact, writer, vendorProfileLink);

				// Web Sites
				RenderWebSites(contact, writer);
			}
		}

		private void RenderEmail(ContactInformation contact, HtmlTextWriter writer)
		{
			// Nothing is written when there are no emails or _showEmail is off. Otherwise one div
			// lists each non-null email, HTML-encoded and followed by a line break; entries
			// without an Email are skipped.
			if (contact.Emails != null && contact.Emails.Count > 0)
			{
				if (_showEmail)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "email");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.Write("Email");
					writer.Write(": ");

					foreach (EmailInformation emailInformation in contact.Emails)
					{
						if (emailInformation.Email != null)
						{
							writer.Write(HttpUtility.HtmlEncode(emailInformation.Email.EmailAddress));
							writer.WriteBreak();
						}
					}
					writer.RenderEndTag();
				}
			}
		}

		private void RenderContactInfo()
		{
			// Get the contact information of the vendor
			var contactService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ContactService>();
			// Records are fetched for ParentVendor at the current user's location. With two or
			// more, index 0 is treated as the local office and index 1 as the international
			// office; any further records are not shown.
			var contactCollection = contactService.GetVendorContactInformation(ContactEntityType.Vendor, ParentVendor.Id, SiteContext.Current.CurrentUser.Location);

			// One writer serves both columns, so its StringBuilder is cleared between them;
			// otherwise the second column would repeat the first column's markup.
			var stringWriter = new StringWriter(CultureInfo.CurrentCulture);
			var writer = new HtmlTextWriter(stringWriter);

			// if vendor contains international and local office, render it accordingly
			var displayCountryNameAsLocalOfficeTitle = GetSetting("ContactInformationShowCountryNameForLocalOffice", "False") == "True";
			if (contactCollection.Count > 1)
			{
				// This is read from Vendor, not ParentVendor; the value "1" puts the international
				// office in the first column.
				var vendorParameter = _productService.GetVendorParameter(Vendor.Id, ParameterType.VendorInternationalOfficeFirst);
				// When the local office is titled with a country name, the international title is
				// shortened to "International".
				var title = "International Office";
				if (displayCountryNameAsLocalOfficeTitle)
				{
					title = "International";
				}

				if (vendorParameter != null && vendorParameter.ParameterValue == "1")
				{
					// Only the local office column may swap its title for the country name; the
					// international column always passes false.
					ltlContactInfoFirstColumn.Text = RenderContactInfoWithTitle(title, contactCollection[1], writer, false, stringWriter);
					var sbuilder = stringWriter.GetStringBuilder();
					sbuilder.Remove(0, sbuilder.Length);
					ltlContactInfoSecondColumn.Text = RenderContactInfoWithTitle("Local Office", contactCollection[0], writer, displayCountryNameAsLocalOfficeTitle, stringWriter);
				}
				else
				{
					ltlContactInfoFirstColumn.Text = RenderContactInfoWithTitle("Local Office", contactCollection[0], writer, displayCountryNameAsLocalOfficeTitle, stringWriter);
					var sbuilder = stringWriter.GetStringBuilder();
					sbuilder.Remove(0, sbuilder.Length);
					ltlContactInfoSecondColumn.Text = RenderContactInfoWithTitle(title, contactCollection[1], writer, false, stringWriter);
				}
			}
			else if (contactCollection.Count > 0)
			{
				RenderContactInformation(contactCollection[0], writer);
				ltlContactInfoFirstColumn.Text = stringWriter.ToString();
			}
			else
			{
				// No contact records empties the control, but DisplayVendorImage below still runs.
				_isEmpty = true;
			}

			stringWriter.Dispose();
			writer.Dispose();

			//Display the vendor image
			DisplayVendorImage();
		}

		/// <summary>
		/// Writes a contactTitle div and the full contact block into the shared writer and returns
		/// the whole buffer, so the caller must clear it before each call.
		/// </summary>
		private string RenderContactInfoWithTitle(string title, ContactInformation contactInfo, HtmlTextWriter writer, bool displayCountryNameAsLocalOfficeTitle, StringWriter stringWriter)
		{
			// Title
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "contactTitle");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			if (displayCountryNameAsLocalOfficeTitle)
			{
				// Uses the current user's country, not the contact record's country.
				writer.Write(HttpUtility.HtmlEncode(SiteContext.Current.CurrentUser.Country.Name));
			}
			else
			{
				writer.Write(title);
			}
			writer.RenderEndTag();

			RenderContactInformation(contactInfo, writer);
			return stringWriter.ToString();
		}

		private void RenderVendorName(HtmlTextWriter writer,string url)
		{
			// Vendor Name
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "fn org");
			writer.RenderBeginTag(HtmlTextWriterTag.H5);
			writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Id, "lnkVendorProfile");
			writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Href, url);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.Write(HttpUtility.HtmlEncode(ParentVendor.Name));
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void GetParentVendor()
		{
			// Called only after Vendor is known to be non-null.
			if (Vendor.ParentVendorId.HasValue == false)
			{
				ParentVendor = Vendor;
			}
			else
			{
				ParentVendor = _productService.GetVendor(Vendor.ParentVendorId.Value);
			}
		}

		private void DisplayVendorImage()
		{
			//Display the vendor image
			var stringWriter = new StringWriter(CultureInfo.CurrentCulture);
			var writer = new HtmlTextWriter(stringWriter);

			// The literal is left unchanged when there is no image or the image path is empty. The
			// href comes from _vendorLinkUrl, so this must run after the contact markup has been
			// written.
			if (ParentVendor != null && ParentVendor.HasImage)
			{
				//Link to Vendor Detail
                var mediaService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.MediaService>();
				var imagePath = mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Company, ParentVendor.Id, _imageSize);

				if (!String.IsNullOrEmpty(imagePath))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Id, "lnkVendor");
					if (!string.IsNullOrEmpty(_vendorLinkUrl))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Href, _vendorLinkUrl);
					}

					writer.RenderBeginTag(HtmlTextWriterTag.A);

					writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorImage");
					writer.AddAttribute(HtmlTextWriterAttribute.Id, "imgVendor");
                    writer.AddAttribute("itemprop", "logo");
					writer.AddAttribute(HtmlTextWriterAttribute.Src, imagePath);
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, ParentVendor.Name);
					writer.AddAttribute(HtmlTextWriterAttribute.Title, ParentVendor.Name);

					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();

					writer.RenderEndTag();

					ltlVendorImage.Text = stringWriter.ToString();
				}
			}
			stringWriter.Dispose();
			writer.Dispose();
		}

		private void RenderAddressDetails(ContactInformation contact, HtmlTextWriter writer)
		{
			// The adr div always opens and closes, so an empty div is written when there is no
			// address or addresses are hidden.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "adr");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			if (contact.Addresses != null)
			{
				if (contact.Addresses.Count > 0)
				{
					if (_showAddress)
					{
						// Only the first address is used.
						var address = contact.Addresses[0];

						if (address.Address != null)
						{
							if (!String.IsNullOrEmpty(address.Address.Address1))
							{
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "address1");
								writer.RenderBeginTag(HtmlTextWriterTag.Div);
								writer.Write(HttpUtility.HtmlEncode(address.Address.Address1));
								writer.RenderEndTag();
							}
							if (!String.IsNullOrEmpty(address.Address.Address2))
							{
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "address2");
								writer.RenderBeginTag(HtmlTextWriterTag.Div);
								writer.Write(HttpUtility.HtmlEncode(address.Address.Address2));
								writer.RenderEndTag();
							}

							// The locality line appears when any of city, state or postal code is
							// set, and then all three spans are written, even empty ones. ", "
							// goes between city and state only when both are set; a space follows
							// when either is set. For example, city "Lyon" with postal code
							// "69001" and no state gives "Lyon 69001".
							if (!String.IsNullOrEmpty(address.Address.City) || !String.IsNullOrEmpty(address.Address.State) || !String.IsNullOrEmpty(address.Address.PostalCode))
							{
								// City
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "locality");
								writer.RenderBeginTag(HtmlTextWriterTag.Span);
								writer.Write(HttpUtility.HtmlEncode(address.Address.City));
								writer.RenderEndTag();
								if (!String.IsNullOrEmpty(address.Address.City) && !String.IsNullOrEmpty(address.Address.State))
								{
									writer.Write(", ");
								}

								// State
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "region");
								writer.AddAttribute(HtmlTextWriterAttribute.Title, address.Address.State);
								writer.RenderBeginTag(HtmlTextWriterTag.Span);
								writer.Write(HttpUtility.HtmlEncode(address.Address.State));
								writer.RenderEndTag();
								if (!String.IsNullOrEmpty(address.Address.City) || !String.IsNullOrEmpty(address.Address.State))
								{
									writer.Write(" ");
								}
								

								// Postal Code
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "postal-code");
								writer.RenderBeginTag(HtmlTextWriterTag.Span);
								writer.Write(HttpUtility.HtmlEncode(address.Address.PostalCode));
								writer.RenderEndTag();
								writer.WriteBreak();
							}

							// Country
							var country = ServiceFactory.CreateService<VerticalPlatform.Core.Services.LocationService>().GetCountry(address.Address.Country);
							if (country != null)
							{
								writer.AddAttribute(HtmlTextWriterAttribute.Class, "country");
								writer.RenderBeginTag(HtmlTextWriterTag.Div);
								writer.Write(HttpUtility.HtmlEncode(country.Name));
								writer.RenderEndTag();
							}
						}
					}
				}
			}
			
			writer.RenderEndTag();
		}

		private void RenderPhoneInformation(ContactInformation contact, HtmlTextWriter writer)
		{
			if (contact.Phones != null)
			{
				if (contact.Phones.Count > 0)
				{
					if (_showPhoneNumbers)
					{
						// The div and its "Phone:" label are written whenever the list is
						// non-empty, even if every entry is filtered out below.
						writer.AddAttribute(HtmlTextWriterAttribute.Class, "tel");
						writer.RenderBeginTag(HtmlTextWriterTag.Div);

						// Display the "Type" - i.e. "Phone"
						writer.AddAttribute(HtmlTextWriterAttribute.Class, "type");
						writer.RenderBeginTag(HtmlTextWriterTag.Span);
						writer.Write("Phone");
						writer.RenderEndTag();
						writer.Write(": ");

						//Display the phone number 
						foreach (PhoneInformation phoneInformation in contact.Phones)
						{
							// Only entries whose ContactType is Phone are listed.
							if (phoneInformation.Phone != null && phoneInformation.Phone.ContactType == VerticalPlatform.Core.Data.Entities.ContactType.Phone)
							{
								writer.Write(HttpUtility.HtmlEncode(phoneInformation.Phone.Number));
								writer.WriteBreak();
							}
						}
						writer.RenderEndTag();
					}
				}
			}
		}

		/// <summary>
		/// Renders the web sites.
		/// </summary>
		/// <param name="contact">The contact.</param>
		/// <param name="writer">The writer.</param>
		private void RenderWebSites(ContactInformation contact, HtmlTextWriter writer)
		{
			if (contact.Websites != null)
			{
				if (contact.Websites.Count > 0)
				{
					if (_showWebsite)
					{
						// Each website with a UrlId that resolves to a Url becomes one row; the
						// ContactType chooses between a plain website link and a social link, and
						// other types write nothing.
						foreach (WebsiteInformation websiteInformation in contact.Websites)
						{
							if (websiteInformation.Website != null)
							{
								if (websiteInformation.Website.UrlId != null)
								{
									var url = _urlService.GetUrlByUrlId(websiteInformation.Website.UrlId.Value);
									if (url != null)
									{
										switch (websiteInformation.Website.ContactType)
										{
											case VerticalPlatform.Core.Data.Entities.ContactType.Website:
												// Click Through Token
												var clickThroughTokenInformation =
													_leadService.CreateClickthroughLinkId(Product.Id, 0, ModuleInstanceId, true, false);

												writer.AddAttribute(HtmlTextWriterAttribute.Class, "website");
												writer.RenderBeginTag(HtmlTextWriterTag.Div);
												writer.Write("Website: ");

												writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
												// rel="nofollow" is added only when UrlHelper judges
												// the URL external.
												if (UrlHelper.IsExternalUrl(url.UrlText)) writer.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
												writer.AddAttribute(HtmlTextWriterAttribute.Href, url.UrlText);
												writer.AddAttribute(HtmlTextWriterAttribute.Class, "fn url external clickthrough");
												writer.AddAttribute(HtmlTextWriterAttribute.Title, ParentVendor.Name);
												writer.AddAttribute(HtmlTextWriterAttribute.Id, clickThroughTokenInformation);
												writer.RenderBeginTag(HtmlTextWriterTag.A);
												writer.Write(HttpUtility.HtmlEncode(url.UrlName));
												writer.RenderEndTag();

												writer.RenderEndTag();

												break;
											case VerticalPlatform.Core.Data.Entities.ContactType.Facebook:
												// The link text of each social network comes from a
												// module setting, with a default text.
												RenderSocialLink(writer, ProductContactInformation.FacebookCSSClass, "Facebook Page", url.UrlText, GetSetting("VendorDetailFacebookText", "find us on facebook"));
												
												break;
											case VerticalPlatform.Core.Data.Entities.ContactType.Twitter:
												RenderSocialLink(writer, ProductContactInformation.TwitterCSSClass, "Twitter Page", url.UrlText, GetSetting("VendorDetailTwitterText", "follow us on twitter"));
												
												break;
											case VerticalPlatform.Core.Data.Entities.ContactType.LinkedIn:
												RenderSocialLink(writer, ProductContactInformation.LinkedInCSSClass, "LinkedIn Page", url.UrlText, GetSetting("VendorDetailLinkedInText", "follow us on LinkedIn"));
												
												break;
											case VerticalPlatform.Core.Data.Entities.ContactType.GooglePlus:
												RenderSocialLink(writer, ProductContactInformation.GooglePlusCSSClass, "GooglePlus Page", url.UrlText, GetSetting("VendorDetailGooglePlusText", "find us on Google+"));
												
												break;
											case VerticalPlatform.Core.Data.Entities.ContactType.YouTube:
												RenderSocialLink(writer, ProductContactInformation.YouTubeCSSClass, "YouTube Page", url.UrlText, GetSetting("VendorDetailYouTubeText", "follow us on YouTube"));
												
												break;
											default:
												break;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Renders the social link.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="title">The title.</param>
		/// <param name="url">The URL.</param>
		/// <param name="linkText">The link text.</param>
		private void RenderSocialLink(HtmlTextWriter writer, string className, string title, string url, string linkText)
		{
			// Writes three nested elements: an outer social_link div, an anchor that opens in a
			// new tab, and an inner div carrying the network class, title and text. The
			// RenderEndTag calls close them in reverse order.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "social_link");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
			writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
			writer.RenderBeginTag(HtmlTextWriterTag.A);

			writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
			writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write(linkText);
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		/// <summary>
		/// Sets the vendor profile link.
		/// </summary>
		/// <param name="contact"></param>
		/// <param name="writer"></param>
		/// <param name="url"></param>
		private void SetVendorProfileLink(ContactInformation contact, HtmlTextWriter writer, string url)
		{
			// The wrapper div is always written, but the anchor only when the URL is non-empty.
			// Writing it also stores the URL in _vendorLinkUrl for DisplayVendorImage. The label
			// is the site parameter value plus " Profile" (for example "Supplier" gives "Supplier
			// Profile"), or "Vendor Profile" when the parameter is missing or empty.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "url vendorProfile");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			if (contact != null)
			{
				if (!string.IsNullOrEmpty(url))
				{
					_vendorLinkUrl = url;

					var siteParameter = ServiceFactory.CreateService<VerticalPlatform.Core.Services.SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.VendorNameForVendorProfilePopup);

					writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
					writer.RenderBeginTag(HtmlTextWriterTag.A);

					if ((siteParameter != null) && (!string.IsNullOrEmpty(siteParameter.ParameterValue)))
					{
						writer.Write(siteParameter.ParameterValue + " Profile");
					}
					else
					{
						writer.Write("Vendor Profile");
					}

					writer.RenderEndTag();
				}
			}

			writer.RenderEndTag();
		}

		/// <summary>
		/// Creates the click through tracking code.
		/// </summary>
		private void CreateClickThroughTrackingCode()
		{
			// The text after the first underscore of "ppim" is parsed; for example "2_5" gives 5,
			// and a non-numeric part leaves 0.
			int matrixPosition = 0;
			if(!string.IsNullOrEmpty(MatrixPosition))
			{
				int.TryParse(MatrixPosition.Split('_')[1], out matrixPosition);
			}
			// Between Begin and End the builder receives one object for the product listing and
			// one for the vendor website action.
			clickThroughTracking.BeginTrackingScript(ModuleInstanceId);

			var category = _categoryService.GetById(CategoryId);
			clickThroughTracking.AddTrackingObject(category, Product, Vendor, matrixPosition, null, 0, FeaturedItemRenderedOutsideFeaturedBlock, MatrixVendorPosition);

			// A placeholder action with id 0 and type Website describes a click on the vendor's
			// website.
			VerticalPlatform.Core.Data.Entities.Action action = new VerticalPlatform.Core.Data.Entities.Action();
			action.Id = 0;
			action.ActionType = ActionType.Website;
			action.Title = "Vendor Website";
			clickThroughTracking.AddTrackingObject(action, true, false);
			clickThroughTracking.EndTrackingScript();
		}

		private void AddClientScript()
		{
			var scriptKey = "ProductDescription";

			// Registered once per page under this key, and only when the control sits inside a tab
			// container.
			if (SiteContext.Current.PageScripts.ContainsKey(scriptKey) == false)
			{
				var tabContainerInstanceId = GetTabContainerinstanceId();

				if (tabContainerInstanceId != 0)
				{
					string articleTypeName = string.Empty;
					if (ArticleTypeId > 0)
					{
						articleTypeName = GetArticleTypeName(ArticleTypeId);
					}
					// Passes the site id, the article type name (empty when "atid" is missing or
					// unknown) and the tab container id to tabContainerDefaultTabSelect on
					// #toggleDescriptionDiv.
					var jsString = "$(document).ready(function() {var taboptions = {siteId : " + SiteContext.Current.Site.Id.ToString() + ",articleType : '" + articleTypeName + "',tabContainerInstanceId : " + tabContainerInstanceId.ToString() + "};$(\"#toggleDescriptionDiv\").tabContainerDefaultTabSelect(taboptions);});";
					SiteContext.Current.PageScripts.Add(scriptKey, jsString);
				}
			}
		}

		private string GetArticleTypeName(int articleTypeId)
		{
			var articleTypeName = string.Empty;
			var articleType = _articleService.GetArticleType(articleTypeId);
			if (articleType != null)
			{
				articleTypeName = articleType.ArticleTypeName;
			}
			return articleTypeName;
		}

		private void LoadVendorContactInformationParameters()
		{
			// Every section is shown by default. Only a parameter whose value is exactly "0" hides
			// its section; a missing parameter or any other value leaves it shown, and only the
			// first parameter of each type is checked.
			_showAddress = true;
			_showEmail = true;
			_showPhoneNumbers = true;
			_showWebsite = true;
			// Load the parameter of Vendor whether to show Address
			VendorParameterCollection vendorParameterCollection = _productService.GetVendorParameters(Vendor.Id.ToString(CultureInfo.InvariantCulture));
			VendorParameter vendorParameter = vendorParameterCollection.Where(v => v.ParameterType == ParameterType.VendorShowAddress).FirstOrDefault();
			if (vendorParameter != null)
			{
				if (vendorParameter.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
				{
					_showAddress = false;
				}
			}

			// Load the parameter of Vendor whether to show Email
			vendorParameter = vendorParameterCollection.Where(v => v.ParameterType == ParameterType.VendorShowEmail).FirstOrDefault();
			if (vendorParameter != null)
			{
				if (vendorParameter.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
				{
					_showEmail = false;
				}
			}

			// Load the parameter of Vendor whether to show Phone number
			vendorParameter = vendorParameterCollection.Where(v => v.ParameterType == ParameterType.VendorShowPhone).FirstOrDefault();
			if (vendorParameter != null)
			{
				if (vendorParameter.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
				{
					_showPhoneNumbers = false;
				}
			}

			// Load the parameter of Vendor whether to show Website
			vendorParameter = vendorParameterCollection.Where(v => v.ParameterType == ParameterType.VendorShowWeb).FirstOrDefault();
			if (vendorParameter != null)
			{
				if (vendorParameter.ParameterValue == 0.ToString(CultureInfo.InvariantCulture))
				{
					_showWebsite = false;
				}
			}
		}
		#endregion

	}
}

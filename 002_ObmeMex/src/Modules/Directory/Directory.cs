/*
 * Renders a category directory as two HTML lists of category links, each entry optionally carrying
 * a nested list of child links, for the site home page, a sub-home, a top-level listing or a
 * single category page. OnLoad runs a fixed sequence: the query string and settings decide the
 * current category, its ancestors, the collection to list and the view mode; further settings fill
 * the digest length and display flags; the title and description are set; and the collection is
 * split into two column writers. In digest view each enabled category is one entry and its
 * children are capped by the digest length, while normal view balances columns by counting each
 * entry together with its enabled children. The fields filled during load are shared state that
 * the breadcrumb and metadata providers read later, so those return their category-based results
 * only after OnLoad has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;

namespace ObmeMex.Modules.Directory
{
	public class Directory : ModuleBase, IBreadcrumbProvider, IContentMetadataProvider
	{
		#region Constants

		/// <summary>
		/// Digest length used when the setting is absent or not an integer; in digest view it caps
		/// how many children each category lists.
		/// </summary>
		private const int DefaultDigestLength = 3;

		#endregion

		#region Member Variables

		private Breadcrumb _breadCrumb = new Breadcrumb();

		/// <summary>
		/// Categories rendered as top-level entries, assigned on every path of
		/// PopulateEntitiesFromQueryString that does not throw; RenderCategories reads it without a
		/// null check.
		/// </summary>
		private CategoryCollection _categories;

		/// <summary>
		/// Category from catid or the sub-home root; stays null for the top-level listing, which
		/// selects the module-level title and the home description.
		/// </summary>
		private Category _category;

		/// <summary>
		/// Ancestors handed to the breadcrumb manager; the grandparent is only looked up once a
		/// parent has resolved.
		/// </summary>
		private Category _parentCategory;

		private Category _grandParentCategory;

		private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();

		private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();

		private SiteService _siteService = ServiceFactory.CreateService<SiteService>();

		private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

		private UrlService _urlService = ServiceFactory.CreateService<UrlService>();

		private PageService _pageService = ServiceFactory.CreateService<PageService>();

		/// <summary>
		/// Selects digest rendering and also changes which child query GetChildCategories runs and
		/// when short names replace link text.
		/// </summary>
		private bool _digestView;

		/// <summary>
		/// Filled in PopulateParameters, which runs after entity population; that is early enough
		/// because it is read only during digest-view rendering.
		/// </summary>
		private int _digestLength;

		private bool _splitChildCategoriesTwoColumns;

		/// <summary>
		/// Set when the current page is the site's home page; it changes the child queries, enables
		/// branch display names on links and hides the current page in the breadcrumb.
		/// </summary>
		private bool _homePage;

		private string _defaultTitlePrefix;

		private bool _displaySubHomePrefix;

		/// <summary>
		/// Product counts need this module flag; the site and category-level settings below only
		/// refine it.
		/// </summary>
		private bool _displayProductCountModuleSetting;

		private bool _checkForCategoryLevelOverrideProductCountDisplay;

		private bool _displayProductCountSiteSetting;

		private SubHome _subHome;

		private bool _displayCategoryImageSetting;

		private bool _displayCategoryShortNameSetting;

		private string _manualCategories = string.Empty;

		#endregion

		#region Properties

		/// <summary>
		/// Literals that receive the markup built during load.
		/// </summary>
		protected Literal ltlDescription;

		protected Literal ltlList;

		#endregion

		#region Event Handling Methods

		protected override void OnLoad(EventArgs e)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			base.OnLoad(e);
			// The order matters: PopulateParameters reads _subHome to pick its digest-length key,
			// SetTitle needs _category and _homePage, and RenderCategories needs _categories and
			// _digestLength.
			PopulateEntitiesFromQueryString();
			PopulateParameters();
			SetTitle();
			SetDirectoryHomeDescription();
			RenderCategories();
			UpdateDependentModules();
			sw.Stop();
			// Logs the whole load's elapsed milliseconds under "Load".
			LogTime((int)sw.ElapsedMilliseconds, "Load", null);
		}

		#endregion

		#region Methods

		private void PopulateEntitiesFromQueryString()
		{
			int pageOid = SiteContext.Current.CurrentPage.Id;
			if (pageOid == SiteContext.Current.Site.HomepageId)
			{
				_homePage = true;
			}

			// An absent or empty catid means a listing page (sub-home or top level) instead of a
			// single category.
			string trunkCategoryId = Request.QueryString["catid"];

			int subhomeId;
			// A missing or non-numeric shid leaves _subHome null.
			if (int.TryParse(Request.QueryString["shid"], out subhomeId))
			{
				_subHome = _categoryService.GetSubHome(SiteContext.Current.Site.Id, subhomeId);
			}

			_defaultTitlePrefix = GetSetting("DirectoryDefaultTitlePrefix", _defaultTitlePrefix);
			_manualCategories = GetSetting("DirectoryManualCategoryListing", string.Empty);
			_displaySubHomePrefix = GetBooleanSetting("DirectoryDisplaySubHomePrefix", _displaySubHomePrefix);

			if (string.IsNullOrEmpty(trunkCategoryId))
			{
				// Sub-home mode needs the exact string "True" and a resolved sub-home; otherwise
				// the trunk listing is shown even when shid was given.
				if (GetSetting("DirectoryEnableSubHome", "False") == "True" && _subHome != null)
				{
					// Digest view is the default: only a value other than the exact string "False"
					// selects normal view.
					if (GetSetting("DirectorySubhomeNormalView", "False") == "False")
					{
						_digestView = true;
					}

					PopulateEntitiesWithSubHomeFiltering();
				}
				else
				{
					if (GetSetting("DirectoryShowTopLevelAsNormalView", "False") == "False")
					{
						_digestView = true;
						// Top-level digest view lists the trunk categories directly, so
						// GetChildCategories is not involved here.
						_categories = _categoryService.GetTrunkCategoriesBySiteIdManualCategoryIds(SiteId, _manualCategories);
					}
					else
					{
						_categories = _categoryService.GetCategoriesWithManualCategoryIds(SiteId, CategoryType.Trunk, _manualCategories);
					}
				}
			}
			else
			{
				// A non-numeric or unknown id gives null, which, like a disabled category, ends in
				// a 404.
				_category = GetCategory(Request.QueryString["catid"]);
				if (_category != null && _category.Enabled)
				{
					_parentCategory = GetCategory(Request.QueryString["pcatid"]);
					if (_parentCategory != null)
					{
						_grandParentCategory = GetCategory(Request.QueryString["gpcatid"]);
					}

					// _digestView is still false on this path, so the children come from a
					// normal-view query chosen by _homePage.
					_categories = GetChildCategories(_category);
				}
				else
				{
					throw new HttpException(404, "Page not found", 404);
				}
			}
		}

		private void PopulateEntitiesWithSubHomeFiltering()
		{
			_category = GetCategory(_subHome.CategoryId.ToString(CultureInfo.InvariantCulture));

			if (_homePage)
			{
				// On the home page the children are restricted to product existence, sorted by
				// display name and uncapped (int.MaxValue); elsewhere products or vendors qualify.
				// Both calls pass the manual category list.
				_categories = _categoryService.GetChildCategoriesByCategoryIdProductExistenceSortedByDisplayNameWithManualCategoryIds(_category.Id, int.MaxValue, _manualCategories);
			}
			else
			{
				_categories = _categoryService.GetChildCategoriesByCategoryIdProductOrVendorExistenceWithCategoryIds(_category.Id, _manualCategories);
			}

			// For a non-trunk sub-home category the ancestors come from the category's fixed URL
			// query string, not from the request.
			FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(ContentType.Category, _category.Id);
			if (!_category.IsTrunk())
			{
				foreach (string queryString in fixedUrl.QueryString.Split('&'))
				{
					// The flag is reset for each pair, and "gpcatid" contains "pcatid", so a
					// gpcatid pair sets the flag itself. For "pcatid=12&gpcatid=5": the first pair
					// sets the parent to 12; the second keeps the parent and sets the grandparent
					// to 5.
					bool parentHasBeenSet = false;
					if (queryString.Contains("pcatid"))
					{
						// The value is the text after the first '='; GetCategory returns null for
						// non-numeric text.
						string[] splitQueryString = queryString.Split('=');
						_parentCategory = queryString.Contains("gpcatid") ? _parentCategory : GetCategory(splitQueryString[1]);
						parentHasBeenSet = true;
					}

					if (queryString.Contains("gpcatid") && parentHasBeenSet)
					{
						string[] splitQueryString = queryString.Split('=');
						_grandParentCategory = GetCategory(splitQueryString[1]);
					}
				}
			}
		}

		private void PopulateParameters()
		{
			string digestLengthSetting;
			// Sub-homes read a separate digest-length key, both defaulting to 3.
			if (_subHome != null)
			{
				digestLengthSetting = GetSetting("DirectorySubhomeDigestLength", DefaultDigestLength.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				digestLengthSetting = GetSetting("DirectoryDigestLength", DefaultDigestLength.ToString(CultureInfo.InvariantCulture));
			}

			int digestLength;
			// A non-integer setting such as "abc" falls back to 3; any parsed integer, zero or
			// negative included, is used as given.
			if (int.TryParse(digestLengthSetting, out digestLength))
			{
				_digestLength = digestLength;
			}
			else
			{
				_digestLength = DefaultDigestLength;
			}

			if (GetSetting("DirectoryEnableProductCount", "False") == "True")
			{
				_displayProductCountModuleSetting = true;
			}

			if (_displayProductCountModuleSetting)
			{
				// The site parameter is consulted only when the module flag is on; its value is
				// parsed as a DisplayStatus name, and a missing parameter leaves the site flag
				// false.
				SiteParameter displaySiteParameter = _siteService.GetSiteParameter(base.SiteId, ParameterType.DisplayProductCount);
				if (displaySiteParameter != null &&
					(DisplayStatus)Enum.Parse(typeof(DisplayStatus), displaySiteParameter.ParameterValue) == DisplayStatus.On)
				{
					_displayProductCountSiteSetting = true;
				}
			}

			if (GetSetting("DirectoryCheckCategoryLevelOverrideProductCountDisplay", "False") == "True")
			{
				// When set, DisplayProductCount lets a category parameter override the site
				// setting.
				_checkForCategoryLevelOverrideProductCountDisplay = true;
			}

			// this is set to true when we want to split the child categories on two columns
			if (GetSetting("DirectoryChildCategoriesTwoColumns", "False") == "True")
			{
				_splitChildCategoriesTwoColumns = true;
			}

			// this is set to true when we want to display category images
			if (GetSetting("DirectoryDisplayCategoryImage", "False") == "True")
			{
				_displayCategoryImageSetting = true;
			}

			// this is set to true when we want to display category short names if they exist
			if (GetSetting("DirectoryDisplayCategoryShortName", "False") == "True")
			{
				_displayCategoryShortNameSetting = true;
			}
		}

		/// <summary>
		/// Prepends to the existing Title: the default prefix when there is no sub-home, otherwise
		/// the sub-home display name if that option is on. Prefix "Suppliers" and Title "Directory"
		/// give "Suppliers Directory".
		/// </summary>
		private void SetTitleFromModuleInstance()
		{
			if (_subHome == null)
			{
				if (!string.IsNullOrEmpty(_defaultTitlePrefix))
				{
					Title =  _defaultTitlePrefix + " " + Title;
				}
			}
			else
			{
				if (_displaySubHomePrefix)
				{
					Title = _subHome.DisplayName + " " + Title;
				}
			}
		}

		private void SetTitleFromCategoryInstance()
		{
			// The description gains a Width145 thumbnail only when the category has an image,
			// images are enabled and a description exists; otherwise the plain description is
			// used.
			if (_category.HasImage && _displayCategoryImageSetting && !string.IsNullOrEmpty(_category.Description))
			{
				StringBuilder sb = new StringBuilder();

				string filePath = this._mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Category, _category.Id, ThumbImagesSize.Width145);
				string altText = _category.Name;

				sb.AppendFormat("<img class=\"directoryImage\" alt=\"{0}\" src=\"{1}\" > {2}", altText, filePath, _category.Description);

				SiteContext.Current.Description = sb.ToString();
			}
			else
			{
				SiteContext.Current.Description = _category.Description;
			}

			// The possibly prefixed name becomes the module Title, while the page title always
			// gets the bare category name.
			string titlePrefix = _category.Name;
			string pageTitle = _category.Name;
			if (_subHome == null)
			{
				if (!string.IsNullOrEmpty(_defaultTitlePrefix))
				{
					titlePrefix = _defaultTitlePrefix + " " + _category.Name;
				}
			}
			else
			{
				// The sub-home prefix is skipped on the sub-home root itself and when the name
				// already starts with the sub-home name, ignoring case: with sub-home "Pumps",
				// "Pumps Centrifugal" stays as is and "Valves" becomes "Pumps Valves".
				if (_displaySubHomePrefix && _subHome.CategoryId != _category.Id && !_category.Name.ToLowerInvariant().StartsWith(_subHome.DisplayName.ToLowerInvariant(), StringComparison.OrdinalIgnoreCase))
				{
					titlePrefix = _subHome.DisplayName + " " + _category.Name;
				}
			}

			this.Title = titlePrefix;
			SiteContext.Current.CurrentPage.Title = pageTitle;
		}

		private void SetTitle()
		{
			// On the home page the module-level title wins even when a sub-home category resolved,
			// so the category description is not set there.
			if (_homePage)
			{
				SetTitleFromModuleInstance();
				return;
			}
			if (_category == null)
			{
				SetTitleFromModuleInstance();
			}
			else
			{
				SetTitleFromCategoryInstance();
			}
		}
		
		private void SetDirectoryHomeDescription()
		{
			// The configured home description only appears on listing pages with no current
			// category.
			if (_category == null)
			{
				string directoryHomeDescription = GetSetting("DirectoryHomeDescription", string.Empty);

				if (!string.IsNullOrEmpty(directoryHomeDescription))
				{
					using (StringWriter descriptionStringWriter = new StringWriter(CultureInfo.CurrentCulture))
					{
						using (HtmlTextWriter descriptionWriter = new HtmlTextWriter(descriptionStringWriter))
						{
							// Div
							descriptionWriter.AddAttribute(HtmlTextWriterAttribute.Class, "directoryDescription");
							descriptionWriter.RenderBeginTag(HtmlTextWriterTag.Div);
							// The setting text is written into the div as markup, without
							// encoding.
							descriptionWriter.Write(directoryHomeDescription);
							descriptionWriter.RenderEndTag();

							ltlDescription.Text = descriptionStringWriter.ToString();
						}
					}
				}
			}
		}

		private void RenderCategories()
		{
			// With no enabled categories the page is a 404 unless a fixed guided browse exists for
			// the current category.
			if (_categories.Count(c => c.Enabled) == 0)
			{
				if (!_categoryService.FixedGuidedBrowseExistsForCategory(_category))
				{
					throw new HttpException(404, "Page not found", 404);
				}
			}

			// Separate writers let the two column lists be built side by side and then joined with
			// a newline.
			StringWriter firstColumnStringWriter = new StringWriter(CultureInfo.CurrentCulture);
			HtmlTextWriter firstColumnWriter = new HtmlTextWriter(firstColumnStringWriter);
			StringWriter secondColumnStringWriter = new StringWriter(CultureInfo.CurrentCulture);
			HtmlTextWriter secondColumnWriter = new HtmlTextWriter(secondColumnStringWriter);
			
			RenderCategories(firstColumnWriter, secondColumnWriter);

			ltlList.Text = firstColumnStringWriter.ToString() + Environment.NewLine + secondColumnStringWriter.ToString();

			firstColumnWriter.Dispose();
			secondColumnWriter.Dispose();
		}

		private void RenderCategories(HtmlTextWriter htmlWriter1, HtmlTextWriter htmlWriter2)
		{
			// Both column lists are always emitted, even when the second stays empty.
			htmlWriter1.AddAttribute(HtmlTextWriterAttribute.Class, "column1");
			htmlWriter1.RenderBeginTag(HtmlTextWriterTag.Ul);

			htmlWriter2.AddAttribute(HtmlTextWriterAttribute.Class, "column2");
			htmlWriter2.RenderBeginTag(HtmlTextWriterTag.Ul);

			if (_digestView)
			{
				RenderDigestViewCategories(htmlWriter1, htmlWriter2);
			}
			else
			{
				RenderNormalViewCategories(htmlWriter1, htmlWriter2);
			}

			htmlWriter1.RenderEndTag();

			htmlWriter2.RenderEndTag();
		}

		private void RenderDigestViewCategories(HtmlTextWriter htmlWriter1, HtmlTextWriter htmlWriter2)
		{
			int cnt = 0;
			// The first rowCount enabled categories go to column 1 and the rest to column 2; 5
			// enabled gives 3 and 2. Disabled entries neither render nor count.
			int rowCount = GetCategoryCountForColumn1();
			for (int i = 0; i < _categories.Count; i++)
			{
				if (_categories[i].Enabled == false) continue;

				if (cnt < rowCount)
				{
					RenderCategory(htmlWriter1, _categories[i]);
					cnt++;
				}
				else
				{
					RenderCategory(htmlWriter2, _categories[i]);
				}
			}
		}

		private void RenderNormalViewCategories(HtmlTextWriter htmlWriter1, HtmlTextWriter htmlWriter2)
		{
			Dictionary<Category, CategoryCollection> subcategoryDictionary = new Dictionary<Category, CategoryCollection>();
			int subcategoryCount = 0;
			foreach (Category trunkCategory in _categories)
			{
				if (trunkCategory.Enabled == false) continue;

				// Each enabled entry weighs 1 plus its enabled children, matching the increment
				// used when filling column 1.
				subcategoryCount++;
				CategoryCollection childCategories = null;
				// Only a leaf whose matrix type links directly to product skips the child query
				// and gets an empty collection.
				if (trunkCategory.MatrixType != MatrixType.DirectLinkToProduct || trunkCategory.IsLeaf() == false)
				{
					childCategories = GetChildCategories(trunkCategory);
					subcategoryCount += childCategories.Count(c => c.Enabled);
				}
				else
				{
					childCategories = new CategoryCollection();
				}

				subcategoryDictionary.Add(trunkCategory, childCategories);
			}

			RenderNormalViewCategories(htmlWriter1, htmlWriter2, subcategoryDictionary, subcategoryCount);
		}

		private void RenderNormalViewCategories(HtmlTextWriter htmlWriter1, HtmlTextWriter htmlWriter2, Dictionary<Category, CategoryCollection> subcategoryDictionary, int totalCount)
		{
			// Always round above if odd number -- Account for the top level trunk category header values in cnt variable
			int rowCount = totalCount % 2 == 0 ? totalCount / 2 : (totalCount + 1) / 2;

			int cnt = 0;
			foreach (KeyValuePair<Category, CategoryCollection> kvp in subcategoryDictionary)
			{
				if (cnt < rowCount)
				{
					this.RenderCategory(htmlWriter1, kvp.Key, kvp.Value);
					cnt += 1 + kvp.Value.Count(c => c.Enabled);
				}
				else
				{
					this.RenderCategory(htmlWriter2, kvp.Key, kvp.Value);
				}
			}
		}

		private void RenderCategory(HtmlTextWriter htmlWriter, Category category)
		{
			CategoryCollection childCategories = null;
			// Digest-view entries skip the child query for any direct-link-to-product category,
			// leaf or not; the children otherwise come capped by _digestLength.
			if (category.MatrixType != MatrixType.DirectLinkToProduct)
			{
				childCategories = GetChildCategories(category);
			}
			else
			{
				childCategories = new CategoryCollection();
			}

			RenderCategory(htmlWriter, category, childCategories);
		}

		private void RenderCategory(HtmlTextWriter htmlWriter, Category category, CategoryCollection childCategories)
		{
			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
			// The entry link is the only one allowed to show a category image.
			RenderCategoryLink(htmlWriter, category, null, true);
			int childCount = childCategories.Count(x => x.Enabled);
			// Half the enabled children rounded up stay in the first child list: 5 children split
			// 3 and 2, while 1 child never opens a second list because the loop ends first.
			int childRowCount = childCount % 2 == 0 ? childCount / 2 : (childCount + 1) / 2;
			int childCntr = 0;
			// Direct-link-to-product categories get no child list even when children were passed
			// in.
			if (category.MatrixType != MatrixType.DirectLinkToProduct)
			{
				if (childCategories.Count(c => c.Enabled) > 0)
				{
					if (_splitChildCategoriesTwoColumns)
					{
						htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "childColumn1");
					}

					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
					foreach (Category subcategory in childCategories)
					{
						if (subcategory.Enabled == false) continue;

						if (_splitChildCategoriesTwoColumns && childCntr == childRowCount)
						{
							htmlWriter.RenderEndTag();
							htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "childColumn2");
							htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
						}

						htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
						RenderCategoryLink(htmlWriter, subcategory, category, false);
						htmlWriter.RenderEndTag();
						childCntr++;
					}
					// Closes whichever child list is open, the first or the childColumn2 one.
					htmlWriter.RenderEndTag();
				}
			}

			htmlWriter.RenderEndTag();
		}

		private void RenderCategoryLink(HtmlTextWriter htmlWriter, Category category, Category parentCategory, bool renderCategoryImage)
		{
			// Records that a branch display name was used, so digest view does not replace it with
			// the short name.
			bool branchDisplayNameDisplayed = false;

			string text = category.Name;

			if (_homePage)
			{
				// On the home page a child link shows the branch display name defined for its
				// parent-child pair, when it has one.
				if ((category.Type != CategoryType.Trunk) && (parentCategory != null))
				{
					CategoryBranch categoryBranch = _categoryService.GetCategoryBranch(parentCategory, category);
					if ((categoryBranch != null) && (!string.IsNullOrEmpty(categoryBranch.DisplayName)))
					{
						text = categoryBranch.DisplayName;
						branchDisplayNameDisplayed = true;
					}
				}
			}

			if (_category != null)
			{
				// We want to check if the current page is a JumpPage and if we are on it and rendering a branch name,
				// then use the JumpPageDisplayName instead of the DisplayName.
				if (_pageService.IsJumpPage(SiteContext.Current.CurrentPage, _category.Type))
				{
					// Top-level entries have no parent argument, so the current category serves as
					// the branch parent. This runs after the home-page check, so a jump-page name
					// overrides a branch name.
					Category parent = parentCategory ?? _category;
					CategoryBranch categoryBranch = _categoryService.GetCategoryBranch(parent, category);
					if ((categoryBranch != null) && (!string.IsNullOrEmpty(categoryBranch.JumpPageDisplayName)))
					{
						text = categoryBranch.JumpPageDisplayName;
					}
				}
			}

			if (!string.IsNullOrEmpty(category.ShortName))
			{
				// The short name applies in digest view without a branch name, or to child links
				// when the short-name setting is on; it overrides every earlier choice.
				if ((!branchDisplayNameDisplayed && _digestView) || (_displayCategoryShortNameSetting && parentCategory != null))
				{
					text = category.ShortName;
				}
			}

			// The title attribute is taken before the product count is appended, so the tooltip
			// never shows the count.
			string encodedText = Server.HtmlDecode(text);
			if (_displayProductCountModuleSetting && category.ProductCount > 0)
			{
				// With the category-level check off the count always shows; with it on
				// DisplayProductCount decides.
				if (_checkForCategoryLevelOverrideProductCountDisplay == false || DisplayProductCount(category) == true)
				{
					text = text + "&nbsp;<span>(" + category.ProductCount + ")</span>";
				}
			}

			bool navigationUrlSet = false;
			// The category's own URL is used when it resolves to non-blank text, honouring its
			// new-window flag; otherwise a generated category URL opens in the same window.
			if (category.UrlId != null)
			{
				Url url = _urlService.GetUrlByUrlId((int) category.UrlId);
				if (url != null && string.IsNullOrWhiteSpace(url.UrlText) == false)
				{
					this.RenderLink(htmlWriter, text, encodedText, url.UrlText, renderCategoryImage, category, url.NewWindow);
					navigationUrlSet = true;
				}
			}

			if (navigationUrlSet == false)
			{
				this.RenderLink(htmlWriter, text, encodedText, UrlProvider.GenerateNavigateUrl(ContentType.Category, category.Id, base.SiteId), renderCategoryImage, category, false);
			}
		}

		private void RenderLink(HtmlTextWriter htmlWriter, string caption, string title, string navigationUrl, bool renderCategoryImage, Category category, bool openInNewWindow)
		{
			// HtmlTextWriter applies queued attributes to the next begin tag, so they must be
			// added before the anchor is opened.
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, navigationUrl);
			if (openInNewWindow)
			{
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
			}

			htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

			if (renderCategoryImage && _displayCategoryImageSetting && category.HasImage)
			{
				ThumbImagesSize size = ThumbImagesSize.Width120;
				// The size setting is an integer cast to ThumbImagesSize; Width120 applies when it
				// is empty.
				string categoryImagesSize = GetSetting("DirectoryCategoryImageSizes", string.Empty);
				if (!string.IsNullOrEmpty(categoryImagesSize))
				{
					size = (ThumbImagesSize)int.Parse(categoryImagesSize);
				}

				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "trunkThumbnail");
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "trunkImage");
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, title);
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Category, category.Id, size));
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
				htmlWriter.RenderEndTag();

				htmlWriter.RenderEndTag(); // Div
			}

			// The caption is written as raw markup because it may carry the product-count span;
			// entry links wrap it in a trunkTitle div.
			if (renderCategoryImage)
			{
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "trunkTitle");
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
				htmlWriter.Write(caption);
				htmlWriter.RenderEndTag(); // Div
			}
			else
			{
				htmlWriter.Write(caption);
			}

			htmlWriter.RenderEndTag(); // A
		}

		/// <summary>
		/// Returns null for null, empty or non-integer text; otherwise whatever the service returns
		/// for the id.
		/// </summary>
		private Category GetCategory(string categoryId)
		{
			Category rtnCategory = null;

			if (!string.IsNullOrEmpty(categoryId))
			{
				int tempId = 0;
				if (int.TryParse(categoryId, out tempId))
				{
					rtnCategory = _categoryService.GetById(tempId);
				}
			}

			return rtnCategory;
		}

		/// <summary>
		/// Digest view returns children capped at _digestLength; normal view uses the uncapped,
		/// display-name-sorted product query on the home page and the product-or-vendor query
		/// elsewhere. None of these take the manual category list.
		/// </summary>
		private CategoryCollection GetChildCategories(Category category)
		{
			CategoryCollection rtnCatCol = null;

			if (_digestView)
			{
				rtnCatCol = _categoryService.GetSelectedChildCategories(category.Id, _digestLength);
			}
			else
			{
				if (_homePage)
				{
					rtnCatCol = _categoryService.GetChildCategoriesByCategoryIdProductExistenceSortedByDisplayName(category.Id, int.MaxValue);
				}
				else
				{
					rtnCatCol = _categoryService.GetChildCategoriesByCategoryIdProductOrVendorExistence(category.Id);
				}
			}

			return rtnCatCol;
		}

		private int GetCategoryCountForColumn1()
		{
			// Half the enabled count rounded up: 7 gives 4, 6 gives 3, 0 gives 0.
			int categoryCount = _categories.Count(c => c.Enabled);
			if (categoryCount % 2 != 0)
			{
				return ((categoryCount + 1)/2);
			}
			return (categoryCount/2);
		}

		private bool DisplayProductCount(Category category)
		{
			// Starts from the site setting; a category parameter of On or Off overrides it, and
			// any other status keeps the site value.
			bool displayProductCount = _displayProductCountSiteSetting;
			CategoryParameter categoryParameter = _categoryService.GetCategoryParameter(category.Id, ParameterType.DisplayProductCount);
			if (categoryParameter != null)
			{
				DisplayStatus categoryDisplayStatus = (DisplayStatus)Enum.Parse(typeof(DisplayStatus), categoryParameter.ParameterValue);
				if (categoryDisplayStatus == DisplayStatus.On)
				{
					displayProductCount = true;
				}
				else if (categoryDisplayStatus == DisplayStatus.Off)
				{
					displayProductCount = false;
				}
			}

			return displayProductCount;
		}

		#endregion

		#region IBreadcrumbProvider Members

		public Breadcrumb GetBreadcrumb()
		{
			if (_category != null)
			{
				// The manager builds links from the resolved category and ancestors and writes a
				// breadcrumb cookie to the response.
				BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);
				breadcrumbManager.PopulateBreadcrumbItems(_category, _parentCategory, _grandParentCategory);
				breadcrumbManager.SetBreadcrumbCookie();
				// Links are appended to the shared _breadCrumb, so each call adds them again.
				_breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
				_breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

				// The home page hides the current page whether or not a category resolved.
				if (_homePage)
				{
					_breadCrumb.IsHideCurrentPage = true;
				}
			}
			else if (_homePage)
			{
				_breadCrumb.IsHideCurrentPage = true;
			}
			return _breadCrumb;
		}

		#endregion

		#region IContentMetadataProvider Members

		public ContentMetadata GetContentMetadata()
		{
			ContentMetadata values = null;
			// Returns null on listing pages without a category; otherwise metadata for the current
			// category and page.
			if (this._category != null)
			{
				ContentService contentService = ServiceFactory.CreateService<ContentService>();
				values = contentService.GetContentMetadata(1, this._category.Id, SiteContext.Current.CurrentPage.Id);
			}
			return values;
		}
		#endregion
	}
}

-- SQLite schema: one table per stored entity; table = entity class name, columns = its properties.

CREATE TABLE Site (
  Id INTEGER PRIMARY KEY,
  Name TEXT,
  Code TEXT,
  HomepageId INTEGER,
  HeaderImage TEXT,
  IsHttps INTEGER NOT NULL DEFAULT 0
);

-- Host names a site answers to (Host header without port).
CREATE TABLE HttpAlias (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  HttpAliasName TEXT NOT NULL,
  IsPrimary INTEGER NOT NULL DEFAULT 0
);

-- ParameterType is the ParameterType enum's number.
CREATE TABLE SiteParameter (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  ParameterType INTEGER NOT NULL,
  ParameterValue TEXT
);

-- Url: the page's friendly URL, an absolute path with a leading slash ("/about-us"); the rewriter
-- matches it (case-insensitive) and UrlProvider generates it. Template: virtual path of the template .ascx.
CREATE TABLE Page (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT NOT NULL,
  Title TEXT,
  Url TEXT,
  Template TEXT,
  TitlePrefix TEXT,
  TitleSuffix TEXT,
  DefaultTitlePrefix TEXT,
  DescriptionPrefix TEXT,
  DescriptionSuffix TEXT,
  LogIntoView INTEGER NOT NULL DEFAULT 0,
  PredefinedPageId INTEGER,
  Enabled INTEGER NOT NULL DEFAULT 1,
  ParentPageId INTEGER,
  NavigationTitle TEXT,
  Visible INTEGER NOT NULL DEFAULT 1,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PageParameter (
  Id INTEGER PRIMARY KEY,
  PageId INTEGER NOT NULL,
  ParameterType INTEGER NOT NULL,
  ParameterValue TEXT
);

-- A module or container kind; Path: virtual path of its .ascx ("~/Containers/DefaultContainer/DefaultContainer.ascx").
CREATE TABLE ModuleDefinition (
  Id INTEGER PRIMARY KEY,
  Name TEXT NOT NULL,
  Path TEXT NOT NULL
);

-- A module or container placed on a page. Top-level instances (ParentId NULL) go into the template's
-- pane whose ID equals Pane; an instance with ParentId goes into that container instance.
CREATE TABLE ModuleInstance (
  Id INTEGER PRIMARY KEY,
  PageId INTEGER NOT NULL,
  ModuleDefinitionId INTEGER NOT NULL,
  ParentId INTEGER,
  Pane TEXT,
  Title TEXT,
  TitleLinkUrl TEXT,
  SortOrder INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1,
  CustomCssClass TEXT
);

CREATE TABLE ModuleInstanceSetting (
  Id INTEGER PRIMARY KEY,
  ModuleInstanceId INTEGER NOT NULL,
  Name TEXT NOT NULL,
  Value TEXT
);

CREATE TABLE SubHome (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT,
  DisplayName TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1,
  CategoryId INTEGER NOT NULL DEFAULT 0
);

-- Search-performance messages queued by MessagingService.
CREATE TABLE SearchPerformance (
  Id INTEGER PRIMARY KEY,
  AllProductsQueryTime INTEGER,
  AllProductsRequestTime INTEGER,
  FeaturedProductsQueryTime INTEGER,
  FeaturedProductsRequestTime INTEGER,
  TotalRenderingTime INTEGER,
  AllProductsQuery TEXT,
  FeaturedProductsQuery TEXT,
  AdditionalParameters TEXT,
  Timestamp TEXT
);

-- Lead actions of a site; ActionType is the ActionType enum's number, Name the lead type ("PrimaryLeadForm").
CREATE TABLE Action (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  ActionType INTEGER NOT NULL,
  Name TEXT,
  Title TEXT,
  AlternateLinkText TEXT
);

-- Type: CategoryType enum's number (1 = Trunk); MatrixType: MatrixType enum's number.
CREATE TABLE Category (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT,
  IsSearchCategory INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1,
  Type INTEGER NOT NULL DEFAULT 0,
  MatrixType INTEGER NOT NULL DEFAULT 0,
  UrlId INTEGER,
  Hidden INTEGER NOT NULL DEFAULT 0,
  ShortName TEXT,
  Description TEXT,
  HasImage INTEGER NOT NULL DEFAULT 0
);

-- Category hierarchy links: CategoryId is a parent of SubcategoryId.
CREATE TABLE CategoryParent (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL,
  SubcategoryId INTEGER NOT NULL,
  DisplayName TEXT,
  JumpPageDisplayName TEXT,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

-- A fixed guided browse (a prebuilt browse page) of a category.
CREATE TABLE FixedGuidedBrowse (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL
);

CREATE TABLE Vendor (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT,
  KeyWords TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1,
  ParentVendorId INTEGER,
  HasImage INTEGER NOT NULL DEFAULT 0,
  Description TEXT,
  InternalName TEXT
);

-- A vendor taking part in an exhibition.
CREATE TABLE ExhibitionVendor (
  Id INTEGER PRIMARY KEY,
  VendorId INTEGER NOT NULL,
  ExhibitionCategoryId INTEGER NOT NULL DEFAULT 0,
  ArticleId INTEGER,
  Booth TEXT,
  LogoName TEXT,
  Created TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- Exhibitions (trade shows), their exhibitor categories and the exhibitors' show specials.
CREATE TABLE Exhibition (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT NOT NULL,
  Title TEXT,
  LogoName TEXT,
  StartDate TEXT NOT NULL,
  EndDate TEXT NOT NULL,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ExhibitionCategory (
  Id INTEGER PRIMARY KEY,
  ExhibitionId INTEGER NOT NULL,
  Name TEXT NOT NULL,
  SortOrder INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ExhibitionVendorSpecial (
  Id INTEGER PRIMARY KEY,
  ExhibitionVendorId INTEGER NOT NULL,
  Title TEXT NOT NULL,
  Description TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- A content item's own URL on a site (absolute path, leading slash); ContentType: ContentType enum's
-- number.
CREATE TABLE FixedUrl (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Url TEXT NOT NULL,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL
);

-- A fixed URL's settings by key ("Password": the password that opens its page).
CREATE TABLE FixedUrlSetting (
  Id INTEGER PRIMARY KEY,
  FixedUrlId INTEGER NOT NULL,
  FixedUrlSettingKey TEXT NOT NULL,
  FixedUrlSettingValue TEXT
);

-- A site's document file; its bytes are at ~/Media/{site code}/Documents/{FileName}.
CREATE TABLE File (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  FileName TEXT NOT NULL
);

-- ContentType/AssociatedContentType are ContentType enum numbers.
CREATE TABLE ContentToContent (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  AssociatedContentType INTEGER NOT NULL,
  AssociatedContentId INTEGER NOT NULL,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ContentToContentSetting (
  Id INTEGER PRIMARY KEY,
  ContentToContentId INTEGER NOT NULL,
  SettingName TEXT NOT NULL,
  SettingValue TEXT
);

CREATE TABLE EmailTemplate (
  Id INTEGER PRIMARY KEY,
  Name TEXT,
  Body TEXT
);

-- HtmlTemplateId/TextTemplateId: EmailTemplate rows.
CREATE TABLE Campaign (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  Name TEXT,
  HtmlTemplateId INTEGER,
  TextTemplateId INTEGER
);

-- Clicks on tracked outbound links (AnalyticsService).
CREATE TABLE PageClickThrough (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  UrlId INTEGER NOT NULL,
  VendorId INTEGER,
  IP TEXT,
  IPNumeric INTEGER
);

-- Content page-view messages queued by MessagingService.
CREATE TABLE ContentPageView (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  ContentTypeId INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  PageId INTEGER NOT NULL DEFAULT 0,
  VendorId INTEGER,
  IP TEXT,
  IPNumeric INTEGER
);

CREATE TABLE Tag (
  Id INTEGER PRIMARY KEY,
  TagName TEXT NOT NULL,
  Enabled INTEGER NOT NULL DEFAULT 1,
  UserId INTEGER NOT NULL DEFAULT 0,
  IsPublicUser INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ContentTag (
  Id INTEGER PRIMARY KEY,
  TagId INTEGER NOT NULL,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  SiteId INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- A submitted lead; LeadFormId: the form it came through.
CREATE TABLE Lead (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  UserId INTEGER NOT NULL DEFAULT 0,
  ContentType INTEGER NOT NULL DEFAULT 0,
  ContentId INTEGER NOT NULL DEFAULT 0,
  LeadFormId INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Url (
  Id INTEGER PRIMARY KEY,
  UrlText TEXT NOT NULL,
  UrlName TEXT,
  NewWindow INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ForumTopic (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL DEFAULT 0,
  Title TEXT
);

CREATE TABLE ForumThread (
  Id INTEGER PRIMARY KEY,
  ForumTopicId INTEGER NOT NULL DEFAULT 0,
  Title TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ForumThreadPost (
  Id INTEGER PRIMARY KEY,
  Subject TEXT
);

-- Products (antibody-search API and the product modules). Rank 3 or 4 marks a featured product.
CREATE TABLE Product (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL DEFAULT 0,
  Name TEXT,
  CatalogNumber TEXT,
  Keywords TEXT,
  Rank INTEGER NOT NULL DEFAULT 0,
  SearchRank INTEGER NOT NULL DEFAULT 0,
  HasImage INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- A vendor making (IsManufacturer) or selling a product.
CREATE TABLE ProductVendor (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  VendorId INTEGER NOT NULL,
  IsManufacturer INTEGER NOT NULL DEFAULT 0,
  IsSeller INTEGER NOT NULL DEFAULT 0,
  LeadEnabled INTEGER NOT NULL DEFAULT 0,
  ShowGetQuote INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ProductCategoryLink (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  CategoryId INTEGER NOT NULL
);

-- ContentType: ContentType enum's number; DisplayOptions: SpecificationDisplayMode bit flags.
CREATE TABLE Specification (
  Id INTEGER PRIMARY KEY,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  SpecificationTypeId INTEGER NOT NULL,
  SpecificationValue TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1,
  DisplayOptions INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE SpecificationType (
  Id INTEGER PRIMARY KEY,
  SpecType TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1,
  IsVisible INTEGER NOT NULL DEFAULT 1,
  SearchEnabled INTEGER NOT NULL DEFAULT 0,
  IsExpandedView INTEGER NOT NULL DEFAULT 0,
  DisplayEmpty INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE CategorySpecificationType (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL,
  SpecificationTypeId INTEGER NOT NULL,
  ShowInMatrix INTEGER NOT NULL DEFAULT 1,
  SpecDisplayLength INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE SearchGroup (
  Id INTEGER PRIMARY KEY,
  Name TEXT
);

CREATE TABLE SearchOption (
  Id INTEGER PRIMARY KEY,
  SearchGroupId INTEGER NOT NULL,
  Name TEXT,
  SortOrder INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ProductSearchOption (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  SearchOptionId INTEGER NOT NULL
);

-- A search group offered by a (search) category.
CREATE TABLE CategorySearchGroup (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL,
  SearchGroupId INTEGER NOT NULL,
  Enabled INTEGER NOT NULL DEFAULT 1,
  Searchable INTEGER NOT NULL DEFAULT 1,
  SearchSortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE CategorySearchAspect (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL,
  AspectName TEXT
);

-- A search option that a search aspect filters by.
CREATE TABLE CategorySearchAspectContent (
  Id INTEGER PRIMARY KEY,
  SearchAspectId INTEGER NOT NULL,
  SearchOptionId INTEGER NOT NULL
);

CREATE TABLE Country (
  Id INTEGER PRIMARY KEY,
  Name TEXT,
  IsoCode TEXT,
  Flag1 INTEGER NOT NULL DEFAULT 0,
  Flag2 INTEGER NOT NULL DEFAULT 0,
  Flag3 INTEGER NOT NULL DEFAULT 0,
  Flag4 INTEGER NOT NULL DEFAULT 0,
  CultureName TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- A vendor's price of a product in a country.
CREATE TABLE ProductPrice (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  VendorId INTEGER NOT NULL,
  CountryId INTEGER NOT NULL,
  Price NUMERIC NOT NULL,
  CurrencyId INTEGER NOT NULL DEFAULT 0
);

-- The URL of an action for one content item (ContentType: ContentType enum's number).
CREATE TABLE ActionUrl (
  Id INTEGER PRIMARY KEY,
  ActionId INTEGER NOT NULL,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  Url TEXT,
  NewWindow INTEGER NOT NULL DEFAULT 0
);

-- A contact record of an entity (ContactEntityType enum's number, EntityId e.g. the vendor's id).
CREATE TABLE Contact (
  Id INTEGER PRIMARY KEY,
  ContactEntityType INTEGER NOT NULL,
  EntityId INTEGER NOT NULL
);

CREATE TABLE Website (
  Id INTEGER PRIMARY KEY,
  ContactId INTEGER NOT NULL,
  UrlId INTEGER,
  ContactType INTEGER NOT NULL DEFAULT 2
);
CREATE TABLE Address (
  Id INTEGER PRIMARY KEY,
  ContactId INTEGER NOT NULL,
  Address1 TEXT,
  Address2 TEXT,
  City TEXT,
  State TEXT,
  PostalCode TEXT,
  Country INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Phone (
  Id INTEGER PRIMARY KEY,
  ContactId INTEGER NOT NULL,
  ContactType INTEGER NOT NULL DEFAULT 1,
  Number TEXT
);
CREATE TABLE Email (
  Id INTEGER PRIMARY KEY,
  ContactId INTEGER NOT NULL,
  EmailAddress TEXT
);

CREATE TABLE CategoryParameter (
  Id INTEGER PRIMARY KEY,
  CategoryId INTEGER NOT NULL,
  ParameterType INTEGER NOT NULL,
  ParameterValue TEXT
);

CREATE TABLE ProductParameter (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  ParameterType INTEGER NOT NULL,
  ParameterValue TEXT
);

CREATE TABLE VendorParameter (
  Id INTEGER PRIMARY KEY,
  VendorId INTEGER NOT NULL,
  ParameterType INTEGER NOT NULL,
  ParameterValue TEXT
);

CREATE TABLE Article (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  TypeId INTEGER NOT NULL DEFAULT 0,
  Title TEXT,
  SubTitle TEXT,
  ShortTitle TEXT,
  Summary TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1,
  DatePublished TEXT,
  ThumbnailImageCode TEXT,
  ArticleTemplateId INTEGER,
  IsArticleTemplate INTEGER NOT NULL DEFAULT 0,
  OpenInNewWindow INTEGER NOT NULL DEFAULT 0,
  IsExternal INTEGER NOT NULL DEFAULT 0,
  ExternalUrlId INTEGER
);

CREATE TABLE ArticleType (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL DEFAULT 0,
  ArticleTypeName TEXT,
  ContentBased INTEGER NOT NULL DEFAULT 0
);

-- MenuActionType: MenuActionType enum number.
CREATE TABLE MenuAction (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  MenuActionType INTEGER NOT NULL,
  MenuActionText TEXT,
  MenuActionCustomCss TEXT,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- An action offered for a content item (ContentType enum's number); IsDefault/IsFeatured pick the item's
-- default and featured actions.
CREATE TABLE ActionContent (
  Id INTEGER PRIMARY KEY,
  ActionId INTEGER NOT NULL,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  Enabled INTEGER NOT NULL DEFAULT 1,
  IsDefault INTEGER NOT NULL DEFAULT 0,
  IsFeatured INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Currency (
  Id INTEGER PRIMARY KEY,
  Symbol TEXT
);

-- A stored form field; FieldType: FieldType enum number.
CREATE TABLE Field (
  Id INTEGER PRIMARY KEY,
  FieldType INTEGER NOT NULL DEFAULT 0,
  FieldText TEXT,
  PredefinedFieldId INTEGER
);

CREATE TABLE FieldOption (
  Id INTEGER PRIMARY KEY,
  FieldId INTEGER NOT NULL,
  FieldOptionValue TEXT,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Salutation (
  Id INTEGER PRIMARY KEY,
  Text TEXT
);

-- A product's literature citation (PublishedDate: yyyy-MM-dd).
CREATE TABLE Citation (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  Title TEXT,
  JournalName TEXT,
  Authors TEXT,
  PublishedDate TEXT,
  PubmedUrl TEXT,
  ArticleUrl TEXT
);

CREATE TABLE AdvertisementType (
  Id INTEGER PRIMARY KEY,
  Name TEXT,
  Width INTEGER NOT NULL DEFAULT 0,
  Height INTEGER NOT NULL DEFAULT 0
);

-- UrlId: the Url row the ad's frame shows.
CREATE TABLE Advertisement (
  Id INTEGER PRIMARY KEY,
  AdvertisementTypeId INTEGER NOT NULL,
  UrlId INTEGER,
  Enabled INTEGER NOT NULL DEFAULT 1
);

-- AuthorType: AuthorType enum number.
CREATE TABLE Author (
  Id INTEGER PRIMARY KEY,
  SiteId INTEGER NOT NULL,
  FirstName TEXT,
  LastName TEXT,
  Email TEXT,
  Degree TEXT,
  Position TEXT,
  Department TEXT,
  Organization TEXT,
  ProfileHtml TEXT,
  SpeakerTitle TEXT,
  AuthorType INTEGER NOT NULL DEFAULT 1,
  HasImage INTEGER NOT NULL DEFAULT 0,
  Enabled INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ArticleAuthor (
  Id INTEGER PRIMARY KEY,
  ArticleId INTEGER NOT NULL,
  AuthorId INTEGER NOT NULL,
  Verified INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE VendorOfficeSetup (
  Id INTEGER PRIMARY KEY,
  VendorId INTEGER NOT NULL,
  ActionId INTEGER NOT NULL,
  SiteId INTEGER NOT NULL,
  Description TEXT
);

CREATE TABLE ContentMetadata (
  Id INTEGER PRIMARY KEY,
  ContentType INTEGER NOT NULL,
  ContentId INTEGER NOT NULL,
  Keywords TEXT,
  Description TEXT,
  Title TEXT
);

-- A section of an article, on page PageNumber of it; TemplateSectionId: the article type template's section it fills.
CREATE TABLE ArticleSection (
  Id INTEGER PRIMARY KEY,
  ArticleId INTEGER NOT NULL,
  TemplateSectionId INTEGER,
  PageNumber INTEGER NOT NULL DEFAULT 1,
  Title TEXT,
  HideWhenEmpty INTEGER NOT NULL DEFAULT 0,
  SortOrder INTEGER NOT NULL DEFAULT 0,
  CssClass TEXT
);

-- ResourceType: ResourceType enum number; Content: the HTML of a text resource.
CREATE TABLE ArticleResource (
  Id INTEGER PRIMARY KEY,
  ArticleSectionId INTEGER NOT NULL,
  ResourceType INTEGER NOT NULL DEFAULT 1,
  Content TEXT,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ArticleResourceAttribute (
  Id INTEGER PRIMARY KEY,
  ArticleResourceId INTEGER NOT NULL,
  ArticleResourceAttributeName TEXT NOT NULL,
  ArticleResourceAttributeValue TEXT
);

-- A vote (1 to 5) on an article, or on one of its sections.
CREATE TABLE ArticleRating (
  Id INTEGER PRIMARY KEY,
  ArticleId INTEGER NOT NULL,
  ArticleSectionId INTEGER,
  UserId INTEGER NOT NULL DEFAULT 0,
  IP TEXT,
  Rating INTEGER NOT NULL
);

-- LinkType, MultimediaType: enum numbers.
CREATE TABLE MultimediaEntry (
  Id INTEGER PRIMARY KEY,
  Title TEXT,
  MediaItemName TEXT,
  ThumbnailImageLink TEXT,
  TargetLink TEXT,
  LinkType INTEGER NOT NULL DEFAULT 0,
  MultimediaType INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ProductMultimediaItem (
  Id INTEGER PRIMARY KEY,
  ProductId INTEGER NOT NULL,
  MultimediaEntryId INTEGER NOT NULL,
  SortOrder INTEGER NOT NULL DEFAULT 0
);

-- PageId: the page that shows articles of the template (NULL: any).
CREATE TABLE ArticleTypeTemplate (
  Id INTEGER PRIMARY KEY,
  ArticleTypeId INTEGER NOT NULL,
  Name TEXT,
  PageId INTEGER
);

CREATE TABLE CustomProperty (
  Id INTEGER PRIMARY KEY,
  PropertyName TEXT,
  SiteId INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ArticleCustomProperty (
  Id INTEGER PRIMARY KEY,
  ArticleId INTEGER NOT NULL,
  CustomPropertyId INTEGER NOT NULL,
  CustomPropertyValue TEXT
);

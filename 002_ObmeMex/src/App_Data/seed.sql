-- The plainest data that starts the program and shows its home page on http://localhost:8080/.
INSERT INTO Site (Id, Name, Code, HomepageId) VALUES (1, 'ObmeMex', '1', 1);
INSERT INTO HttpAlias (SiteId, HttpAliasName, IsPrimary) VALUES (1, 'localhost', 1);
INSERT INTO Page (Id, SiteId, Name, Title, Url, Template) VALUES (1, 1, 'Home', 'Home', '/', '~/Templates/Default.ascx');
INSERT INTO ModuleDefinition (Id, Name, Path) VALUES
  (1, 'DefaultContainer', '~/Containers/DefaultContainer/DefaultContainer.ascx'),
  (2, 'StaticHtml', '~/Modules/StaticHtml/StaticHtml.ascx'),
  (3, 'Footer', '~/Controls/Footer.ascx');
INSERT INTO ModuleInstance (Id, PageId, ModuleDefinitionId, ParentId, Pane, Title) VALUES
  (1, 1, 1, NULL, 'ContentPane', 'Welcome'),
  (2, 1, 2, 1, NULL, 'Welcome'),
  (3, 1, 1, NULL, 'FooterPane', NULL),
  (4, 1, 3, 3, NULL, NULL);
INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES
  (2, 'Html', '<p>Welcome to ObmeMex.</p>'),
  (4, 'FooterText', '<p>ObmeMex</p>');

-- Stand-in for the Jallavik CMS database: cms_updatecontentsearch records that @ContentId in @LanguageId needs its search update.
INSERT INTO content_search_update (ContentId, LanguageId) VALUES (@ContentId, @LanguageId);

-- For each item of @ContentWithLanguage: its latest history status, NULL if never seen, AddedToIndex if deleted since.
SELECT c.ContentId, c.LanguageId,
    CASE h.Status WHEN 'Deleted' THEN 'AddedToIndex' ELSE h.Status END AS Status
FROM ContentWithLanguage c
LEFT JOIN EpiserverFindContentUpdateHistory h ON h.Id =
    (SELECT MAX(x.Id) FROM EpiserverFindContentUpdateHistory x WHERE x.ContentId = c.ContentId AND x.LanguageId = c.LanguageId);

-- Status (Pending, Crawling, Done) and Progress (indexed/ContentCount) of the latest crawl.
SELECT
    CASE WHEN l.ContentCount IS NULL THEN 'Pending' WHEN i.Indexed < l.ContentCount THEN 'Crawling' ELSE 'Done' END AS Status,
    CASE WHEN l.ContentCount IS NULL THEN NULL ELSE MIN(i.Indexed, l.ContentCount) || '/' || l.ContentCount END AS Progress
FROM (SELECT COUNT(*) AS Indexed FROM EpiserverFindContentUpdateHistory h
      WHERE h.Status = 'Indexed' AND h.Id IN (SELECT MAX(Id) FROM EpiserverFindContentUpdateHistory GROUP BY ContentId, LanguageId)) i
LEFT JOIN (SELECT ContentCount FROM EpiserverFindCrawlHistory ORDER BY Id DESC LIMIT 1) l ON 1 = 1;

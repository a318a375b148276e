-- The connector's own tables and its table type ContentWithLanguage (kept as a plain table), in SQLite.
CREATE TABLE IF NOT EXISTS EpiserverFindContentUpdateHistory (
    Id integer PRIMARY KEY AUTOINCREMENT,
    ContentId bigint NOT NULL,
    Status nvarchar(50) NOT NULL,
    LanguageId int NOT NULL
);

CREATE TABLE IF NOT EXISTS EpiserverFindCrawlHistory (
    Id integer PRIMARY KEY AUTOINCREMENT,
    ContentCount int NOT NULL
);

CREATE TABLE IF NOT EXISTS ContentWithLanguage (
    ContentId bigint NOT NULL,
    LanguageId int NOT NULL
);

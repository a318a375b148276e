-- Stand-in for the Jallavik CMS database: the CMS tables the connector uses (search synonyms, content search update requests).
CREATE TABLE IF NOT EXISTS search_synonym (
    SetId uniqueidentifier NOT NULL,
    TermId uniqueidentifier NOT NULL,
    Term nvarchar(255) NOT NULL,
    LanguageId int NOT NULL,
    CustomId nvarchar(4000) NOT NULL
);

CREATE TABLE IF NOT EXISTS content_search_update (
    Id integer PRIMARY KEY AUTOINCREMENT,
    ContentId bigint NOT NULL,
    LanguageId int NOT NULL,
    RequestDate datetime NOT NULL DEFAULT CURRENT_TIMESTAMP
);

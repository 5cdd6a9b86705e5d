CREATE TABLE PlatformExternalItem (
    Id INTEGER PRIMARY KEY,
    CatalogName TEXT,
    CatalogVersion INTEGER NOT NULL DEFAULT 0,
    CompanyCode TEXT,
    ContextData TEXT,
    DependentOf TEXT,
    ErrorMessage TEXT,
    ExecutedBy TEXT,
    IntegrationName TEXT,
    InternalData TEXT NOT NULL DEFAULT '{}',
    InternalIdentifier TEXT,
    OperationUniqueName TEXT,
    RetryCounter INTEGER NOT NULL DEFAULT 0,
    State INTEGER NOT NULL DEFAULT 0,
    Synchronization INTEGER NOT NULL DEFAULT 0,
    UserCode TEXT,
    VersionNumber INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ProcedureProfileCatalog (
    UniqueName TEXT NOT NULL,
    CatalogVersion INTEGER NOT NULL,
    MetaModel TEXT NOT NULL
);

CREATE TABLE StoredQuery (
    Name TEXT PRIMARY KEY,
    Text TEXT NOT NULL
);

-- The pending items (State 0) by Id, numbered from 1; the job reads rows @StartIdx to @EndIdx.
INSERT INTO StoredQuery (Name, Text) VALUES
('PlatformExternalItemGetNextConfiguredCompanyItems',
 'SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY Id) AS RowNumber FROM PlatformExternalItem WHERE State = 0 AND CompanyCode IS NOT NULL) WHERE RowNumber BETWEEN @StartIdx AND @EndIdx'),
('PlatformExternalItemGetNextConfiguredItems',
 'SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY Id) AS RowNumber FROM PlatformExternalItem WHERE State = 0 AND CompanyCode IS NULL) WHERE RowNumber BETWEEN @StartIdx AND @EndIdx');

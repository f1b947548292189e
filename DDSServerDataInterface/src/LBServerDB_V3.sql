-- The server database (LBServerDB_V3): the tables and columns that DDSObjectData's SQL names.
CREATE TABLE IF NOT EXISTS Objects (
    oID INTEGER PRIMARY KEY AUTOINCREMENT,
    oDateCreated DATETIME,
    oLastModified DATETIME,
    oLastAccessed DATETIME,
    oName TEXT,
    oType INTEGER,
    oParentPath TEXT,
    oPolicy TEXT,
    oExtraInfo TEXT,
    oComments TEXT
);
CREATE TABLE IF NOT EXISTS Events (
    lID INTEGER PRIMARY KEY AUTOINCREMENT,
    lObjectID INTEGER,
    lDateCreated DATETIME,
    lErrorNumber INTEGER,
    lLevel INTEGER,
    lTitle TEXT,
    lBody TEXT
);

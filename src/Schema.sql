-- DALTEDOR Private Messenger local database: the tables the program reads and writes.
-- DatabaseHelper runs this script when the database file does not exist yet.

-- settings, licence keys and the key store (SettingsStore, RowCache)
CREATE TABLE IF NOT EXISTS AppSettings (
    SettingKey NVARCHAR(100) NOT NULL PRIMARY KEY,
    SettingValue NVARCHAR(1000)
);

-- network connections of this machine (CacheRepository)
CREATE TABLE IF NOT EXISTS NetworkConnections (
    Description NVARCHAR(256) NOT NULL PRIMARY KEY,
    IPv4_Address NVARCHAR(64),
    External_IPAddress NVARCHAR(64),
    IsSelected INT NOT NULL DEFAULT 0
);

-- contacts (SubscriberDatabase)
CREATE TABLE IF NOT EXISTS Subscribers (
    BPartyNickName NVARCHAR(100) NOT NULL PRIMARY KEY,
    BPartyStatus INT NOT NULL DEFAULT 0,
    BPartyLocalAddress NVARCHAR(256),
    BPartyLocalPort NVARCHAR(256),
    BPartyChannelId NVARCHAR(256),
    BPartyPublicHost NVARCHAR(256),
    BPartyPublicPort NVARCHAR(256),
    BPartyIV NVARCHAR(256),
    RegistrationToken NVARCHAR(1000)
);

-- global configuration (CacheReader)
CREATE TABLE IF NOT EXISTS PM_GLOBAL_CONFIG_ (
    GLOBAL_CONFIG_NAME_ NVARCHAR(100) NOT NULL,
    GLOBAL_CONFIG_VALUE_ NVARCHAR(1000),
    GLOBAL_CONFIG_DESCRIPTION_ NVARCHAR(1000),
    GLOBAL_CONFIG_DATE_CREATED_ INT NOT NULL DEFAULT 0,
    GLOBAL_CONFIG_UPDATED_ NVARCHAR(100)
);

-- message and error log (LocalDatabase, CacheReader)
CREATE TABLE IF NOT EXISTS MSG_MESSAGE (
    MSG_ID_ INTEGER PRIMARY KEY AUTOINCREMENT,
    MSG_TIME_ NVARCHAR(30) NOT NULL,
    MSG_NICK_NAME_ NVARCHAR(100),
    MSG_TEXT_ NVARCHAR(4000),
    MSG_READ_ NCHAR(1) NOT NULL DEFAULT 'N'
);

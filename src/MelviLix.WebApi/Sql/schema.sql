DROP TABLE IF EXISTS Settings;
CREATE TABLE Settings (Name VARCHAR(100) PRIMARY KEY, Value VARCHAR(1000) NOT NULL);
INSERT INTO Settings (Name, Value) VALUES ('MemcachedClusterHosts', 'localhost:11211');

DROP TABLE IF EXISTS Subscriptions;
CREATE TABLE Subscriptions (UserId VARCHAR(100) NOT NULL, ExpiresAt DATE NOT NULL);

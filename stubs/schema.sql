-- Stands in for the host accounting system's SQL Server database:
-- a system database and a company database, with the table of stored
-- attachments (layouts, images) that the engine reads and writes by ODBC.
-- Names match stubs/settings.env. Safe to apply again.

CREATE DATABASE IF NOT EXISTS DYNAMICS;
CREATE DATABASE IF NOT EXISTS TWO;

CREATE TABLE IF NOT EXISTS TWO.coAttachmentItems (
    Attachment_ID varchar(64)  NOT NULL PRIMARY KEY,
    fileName      varchar(255) NOT NULL DEFAULT '',
    BinaryBlob    longblob
);

CREATE USER IF NOT EXISTS 'zalvario'@'localhost' IDENTIFIED BY 'zalvario1';
GRANT ALL PRIVILEGES ON DYNAMICS.* TO 'zalvario'@'localhost';
GRANT ALL PRIVILEGES ON TWO.* TO 'zalvario'@'localhost';
FLUSH PRIVILEGES;

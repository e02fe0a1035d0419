-- Request documents (job R7): a document row has ParentFileID -1, its earlier versions point at it; Content holds the file's bytes.
DROP TABLE IF EXISTS ams_documents;
CREATE TABLE ams_documents (
  `DocumentID` INT NOT NULL AUTO_INCREMENT,
  `ApplicationID` CHAR(36),
  `ParentFileID` INT NOT NULL DEFAULT -1,
  `Name` VARCHAR(255),
  `Size` INT,
  `FileVersion` INT NOT NULL DEFAULT 1,
  `Content` LONGBLOB,
  `UploadedBy` CHAR(36),
  `UploadedDate` DATETIME,
  PRIMARY KEY (`DocumentID`)
);
-- DAR black lists (job I12): DARIntegrationService.SaveBlackList inserts by position in this column order.
DROP TABLE IF EXISTS dar_blacklists;
CREATE TABLE dar_blacklists (
  `BlackListId` CHAR(36) NOT NULL,
  `Name` VARCHAR(255),
  `CreatedDate` DATETIME,
  `LastUpdated` DATETIME,
  `UpdatedBy` CHAR(36),
  `Active` TINYINT(1),
  PRIMARY KEY (`BlackListId`)
);
-- Issue counters of a request start at 0 (IssuesService.CloseIssue counts NewIssues down).
ALTER TABLE ams_application ALTER COLUMN `NewIssues` SET DEFAULT 0;
ALTER TABLE ams_application ALTER COLUMN `TotalIssues` SET DEFAULT 0;
-- DAR application notes history (job I13): EditAppNotes leaves the time of the note to the database.
ALTER TABLE dar_applicationnoteshistory MODIFY `Updated` DATETIME(3) DEFAULT CURRENT_TIMESTAMP(3);
-- Custom reports (job I9): the time a report is saved is the database's.
ALTER TABLE ams_cviews_reports MODIFY `CurrentDate` DATETIME DEFAULT CURRENT_TIMESTAMP;

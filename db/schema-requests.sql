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

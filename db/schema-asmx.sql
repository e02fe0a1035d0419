-- AdminStudio catalog tables the ASMX services read and write (jobs I6, I7): workflow templates are numbered,
-- dates of the workflow tables are OLE automation day numbers (ints), as AddProject writes them.
ALTER TABLE wftbltemplates MODIFY COLUMN `TemplateID` INT NOT NULL, ADD COLUMN IF NOT EXISTS `Name` VARCHAR(255),
  ADD COLUMN IF NOT EXISTS `Description` LONGTEXT, ADD COLUMN IF NOT EXISTS `Children` TEXT;
ALTER TABLE wftbltemplatetasks MODIFY COLUMN `TemplateID` INT;
ALTER TABLE wftbltemplateworkflow MODIFY COLUMN `TemplateID` INT, ADD COLUMN IF NOT EXISTS `TaskID` INT, ADD COLUMN IF NOT EXISTS `NextTaskID` INT;
ALTER TABLE wftbluserworkflows MODIFY COLUMN `DateCreated` INT;
ALTER TABLE wftblworkflowtasks MODIFY COLUMN `DateCompleted` INT;
ALTER TABLE asamsappregistrations MODIFY COLUMN `DateRegistered` DATETIME DEFAULT CURRENT_TIMESTAMP;

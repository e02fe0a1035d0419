-- AdminStudio catalog rows for the ASMX services (jobs I6, I7): schema version, extended attribute schema
-- (Type 0 text, 1 file, 2 list of DefaultValue's ';'-separated choices), a workflow template with its tasks.
INSERT INTO cssysschemainfo (SchemaVersion) SELECT '22.0' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM cssysschemainfo);
INSERT INTO cssysextendedattributeschema (Type, Name, DefaultValue, FileFilter, DefaultFileExtension, Caption, HelpText)
  SELECT * FROM (SELECT 0 t, 'Business Owner' n, '' d, '' f, '' e, 'Business Owner' c, 'Who owns the application' h
    UNION ALL SELECT 1, 'License File', '', 'License files (*.lic)|*.lic', 'lic', 'License File', 'The licence file shipped with it'
    UNION ALL SELECT 2, 'Deployment Ring', 'Pilot;Broad;Critical;', '', '', 'Deployment Ring', 'Where it is rolled out first') s
  WHERE NOT EXISTS (SELECT 1 FROM cssysextendedattributeschema);
INSERT IGNORE INTO wftbltemplates (TemplateID, Name, Description, Children)
  SELECT 1, 'Standard Packaging', 'Repackage, test and release an application.', '1,2,3' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM wftbltemplates WHERE TemplateID = 1);
INSERT INTO wftblcommandlines (CommandLineID, CommandLine, ToolID) SELECT 1, 'Repackager.exe "%SourcePackage%"', 3 FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM wftblcommandlines WHERE CommandLineID = 1);
INSERT INTO wftbltemplatetasks (TemplateID, TaskID, Description, ParentTaskID, TaskType, ToolID, HelpFile, Arguments, Notes, Children, CommandLineID)
  SELECT * FROM (SELECT 1 a, 1 b, 'Repackage the setup' c, 0 d, 1 e, 3 f, '' g, '' h, '' i, 0 j, 1 k
    UNION ALL SELECT 1, 2, 'Test the package', 0, 1, 0, '', '', '', 0, 0
    UNION ALL SELECT 1, 3, 'Release the package', 0, 1, 0, '', '', '', 0, 0) s
  WHERE NOT EXISTS (SELECT 1 FROM wftbltemplatetasks WHERE TemplateID = 1);
INSERT INTO wftbltemplateworkflow (TemplateID, TaskID, NextTaskID) SELECT * FROM (SELECT 1 a, 1 b, 2 c UNION ALL SELECT 1, 2, 3) s
  WHERE NOT EXISTS (SELECT 1 FROM wftbltemplateworkflow WHERE TemplateID = 1);

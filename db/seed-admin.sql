-- Administration jobs (A1-A17): the object type company containers (workflow families, deployment sites) hang under.
INSERT INTO ams_amsobjecttypes (ObjectGUID, ObjectName) SELECT '00000000-0000-0000-0000-000000000010', 'AMS_Company' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_amsobjecttypes WHERE ObjectName = 'AMS_Company');

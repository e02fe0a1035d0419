-- Administration jobs (A1-A17): the object type company containers (workflow families, deployment sites) hang under.
INSERT INTO ams_amsobjecttypes (ObjectGUID, ObjectName) SELECT '00000000-0000-0000-0000-000000000010', 'AMS_Company' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_amsobjecttypes WHERE ObjectName = 'AMS_Company');
-- The permission tasks each kind of role offers (AMS_RoleTypeTasks; RolesType WFM = 1, AES = 2, DAR = 3).
INSERT INTO ams_roletypetasks (RoleTypeID, TaskID) SELECT '1', t.TaskID FROM ams_tasks t
  WHERE t.TaskID NOT IN (23, 24, 25) AND NOT EXISTS (SELECT 1 FROM ams_roletypetasks r WHERE r.RoleTypeID = '1' AND r.TaskID = t.TaskID);
INSERT INTO ams_roletypetasks (RoleTypeID, TaskID) SELECT '3', t.TaskID FROM ams_tasks t
  WHERE t.TaskID IN (23, 24, 25) AND NOT EXISTS (SELECT 1 FROM ams_roletypetasks r WHERE r.RoleTypeID = '3' AND r.TaskID = t.TaskID);

-- Impersonation for file-share access (AMSBusinessLayer.ImpersonateUser): system settings owned by the zero id.
-- LOGGED_IN_USER keeps the identity the web application runs as (no Windows logon here).
INSERT INTO ams_settings (SETTINGCODE, SETTINGVALUE, SETTINGOWNER)
  SELECT 'ImpersonationType', 'LOGGED_IN_USER', '00000000-0000-0000-0000-000000000000' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_settings WHERE SETTINGCODE = 'ImpersonationType' AND SETTINGOWNER = '00000000-0000-0000-0000-000000000000');

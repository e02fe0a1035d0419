-- AIR (DAR) project reports (job I11, ReportService) over a rationalization project's applications: by publisher, by category,
-- the applications with their action and the progress of their request (-1: no request yet), the count per action, and a summary
-- per project (ready to deploy: its request is done).
DELIMITER $$
CREATE OR REPLACE PROCEDURE sp_dar_rpt_ProjByPublishers(p_ProjectId CHAR(36))
  SELECT IFNULL(Publisher, '') AS Publisher, COUNT(*) AS Applications FROM dar_projectapplicationsview
   WHERE ProjectID = p_ProjectId GROUP BY IFNULL(Publisher, '') ORDER BY Applications DESC, Publisher$$
CREATE OR REPLACE PROCEDURE sp_dar_rpt_ProjByCategorys(p_ProjectId CHAR(36))
  SELECT IFNULL(a.Category, '') AS Category, COUNT(*) AS Applications FROM dar_projectapplicationsview p
    LEFT JOIN dar_applicationsview a ON a.SoftwareTitleID = p.SoftwareTitleID AND a.EvidenceID = p.EvidenceID
   WHERE p.ProjectID = p_ProjectId GROUP BY IFNULL(a.Category, '') ORDER BY Applications DESC, Category$$
CREATE OR REPLACE PROCEDURE sp_dar_rpt_ProjDetails(p_ProjectId CHAR(36), p_SelectionId INT)
  SELECT Publisher, Name, Version, SelectedAction, CASE WHEN ApplicationID IS NULL THEN -1 ELSE fn_workflowprogress(ApplicationID) END AS Progress
    FROM dar_projectapplicationsview WHERE ProjectID = p_ProjectId AND (p_SelectionId = -1 OR SelectedActionID = p_SelectionId)
   ORDER BY Publisher, Name, Version$$
CREATE OR REPLACE PROCEDURE sp_dar_rpt_ProjMetrics(p_ProjectId CHAR(36))
  SELECT IFNULL(SelectedActionID, 0) AS SelectedActionId, COUNT(*) AS NoOfApps FROM dar_projectapplicationsview
   WHERE ProjectID = p_ProjectId GROUP BY IFNULL(SelectedActionID, 0) ORDER BY SelectedActionId$$
CREATE OR REPLACE PROCEDURE sp_dar_rpt_ProjSummary()
  SELECT t.ContractID, t.ContractName, t.NoOfApps, t.NoReadyToDeploy,
         CASE WHEN t.NoOfApps = 0 THEN 0 ELSE FLOOR(100 * t.NoReadyToDeploy / t.NoOfApps) END AS PerReadyToDeploy
    FROM (SELECT c.ContractID, c.ContractName, COUNT(p.SoftwareTitleID) AS NoOfApps,
                 IFNULL(SUM(p.ApplicationID IS NOT NULL AND fn_workflowprogress(p.ApplicationID) = 100), 0) AS NoReadyToDeploy
            FROM ams_contracts c LEFT JOIN dar_projectapplicationsview p ON p.ProjectID = c.ContractID
           WHERE c.ContractType IN (2, 3) AND IFNULL(c.IsTestContract, 0) = 0 GROUP BY c.ContractID, c.ContractName) t
   ORDER BY t.ContractName$$
DELIMITER ;

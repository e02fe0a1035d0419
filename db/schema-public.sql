-- Public API (002): AMS_ApplicationItem.IsCondition is an int flag (DataSubmission.UpdateRecord reads it with Convert.ToInt32(text)).
ALTER TABLE ams_applicationitem MODIFY `IsCondition` INT;
-- Application.CopyMinorDueAndRiskPeriods copies the steps' SLA periods onto a new request's items.
ALTER TABLE ams_applicationitem ADD COLUMN IF NOT EXISTS `MinorDuePeriod` INT, ADD COLUMN IF NOT EXISTS `MinorRiskPeriod` INT;

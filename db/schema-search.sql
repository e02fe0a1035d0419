-- The catalog package search's PackageCode criterion (AdminStudio.Search.Criteria.PackageCode) reads this column.
ALTER TABLE cstblpackage ADD COLUMN IF NOT EXISTS `PackageCode` VARCHAR(64);

#!/bin/sh
# Makes the file share root the web application stores request files under (appSetting FileShareRoot):
# the sample folder structure FileShareHelper copies for each new request, with its DirectoryConfig.xml.
#   fileshare/make-share.sh ROOT
set -e
ROOT=${1:?usage: $0 ROOT}
S="$ROOT/_____AMS_System_Uses_This_Folder_Do_Not_Modify/_____Sample_Folder_Structure"
mkdir -p "$S/1_APP_Files" "$S/2_DEP_Files" "$S/3_DOC_Files" "$S/4_CUS_Files" "$S/5_INC_Files" "$S/6_PKG_Files" "$ROOT/ArchivedReports"
cat > "$S/DirectoryConfig.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<DirectoryConfig>
  <InstallationUploadDirectory>1_APP_Files</InstallationUploadDirectory>
  <DependencyUploadDirectory>2_DEP_Files</DependencyUploadDirectory>
  <DocumentUploadDirectory>3_DOC_Files</DocumentUploadDirectory>
  <CustomerDownloadDirectory>4_CUS_Files</CustomerDownloadDirectory>
  <IssueFileUploadDirectory>5_INC_Files</IssueFileUploadDirectory>
  <PackageUploadDirectory>6_PKG_Files</PackageUploadDirectory>
</DirectoryConfig>
XML
echo "file share root: $ROOT"

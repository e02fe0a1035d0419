namespace AMSBusinessLayer
{
	/// <summary>A data value of a template (AMS_DataMinorItemTpl); DataType holds one of DataItemType.</summary>
	public class DataItem
	{
		/// <summary>
		/// These numbers are stored in DataType, so existing values must not be renumbered. Values
		/// 20 to 24 are not assigned here.
		/// </summary>
		public enum DataItemType
		{
			TextBox = 1,
			TextArea = 2,
			DropDownList = 3,
			MultiSelectList = 4,
			CheckBoxList = 5,
			RadioButtons = 6,
			DocumentUpload = 7,
			ApplicationUpload = 8,
			DependencyUpload = 9,
			Date = 10,
			CustomerDownload = 11,
			LdapAttribute = 12,
			TableReference = 13,
			TableReferenceMulti = 14,
			WebService = 15,
			LabelText = 16,
			PackageUpload = 17,
			UncPath = 18,
			PackageID = 19,
			UserInformation = 25
		}
	}
}

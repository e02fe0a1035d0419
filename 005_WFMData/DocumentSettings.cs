using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace WFM.Data
{
    /// <summary>
    /// This class holds the info about business logic for the document settings page
    /// </summary>
    public class DocumentSettings
    {
        /// <summary>
        /// initialize properties
        /// </summary>
        public DocumentSettings()
        {
        }

        /// <summary>
        /// Gets or sets the upload control name.
        /// </summary>
        /// <value>The name of the upload control.</value>
        public string UploadControlName
        {
            // Like the other string properties here, this starts as null because the constructor
            // assigns nothing.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        /// <value>
        /// The controller.
        /// </value>
        public string Controller
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public string Action
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the allower extensions.
        /// </summary>
        /// <value>
        /// The allower extensions.
        /// </value>
        public string[] AllowerExtensions
        {
            // The empty constructor assigns nothing, so this array stays null until a caller sets
            // it, and this class does not check its entries.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size of the max.
        /// </summary>
        /// <value>
        /// The size of the max.
        /// </value>
        public double MaxSize
        {
            // Holds 0 until set. This class fixes no unit for the value and accepts any double,
            // including negative ones.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the upload button caption.
        /// </summary>
        /// <value>
        /// The upload button caption.
        /// </value>
        public string UploadButtonCaption
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow multi select].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow multi select]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowMultiSelect
        {
            // Holds false until a caller sets it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the document reference id.
        /// </summary>
        /// <value>
        /// The document reference id.
        /// </value>
        public string DocumentRefId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [add new version].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [add new version]; otherwise, <c>false</c>.
        /// </value>
        public bool AddNewVersion
        {
            // Holds false until a caller sets it.
            get;
            set;
        }


		/// <summary>
		/// Gets or sets the selected document entity for which you are uploading this document.
		/// </summary>
		/// <value>
		/// The selected document value.
		/// </value>
		public int SelectedDocumentId
		{
			// Holds 0 until set, because the property is a non-nullable int.
			get;
			set;
		}
	
	
    }
}

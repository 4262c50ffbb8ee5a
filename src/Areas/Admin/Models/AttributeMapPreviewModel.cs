using System.Collections.Generic;

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models
{
    /// <summary>
    /// Represents the Amazon listing payload preview
    /// </summary>
    public partial record AttributeMapPreviewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the error
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the product identifier
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the combination text
        /// </summary>
        public string CombinationText { get; set; }

        /// <summary>
        /// Gets or sets the seller SKU
        /// </summary>
        public string SellerSku { get; set; }

        /// <summary>
        /// Gets or sets the submission kind
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// Gets or sets the listing status
        /// </summary>
        public string ListingStatus { get; set; }

        /// <summary>
        /// Gets or sets the product type
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets the language name
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// Gets or sets the language tag
        /// </summary>
        public string LanguageTag { get; set; }

        /// <summary>
        /// Gets or sets the notes
        /// </summary>
        public IList<string> Notes { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the selected rows
        /// </summary>
        public IList<AttributeMapPreviewRowModel> Rows { get; set; } = new List<AttributeMapPreviewRowModel>();

        /// <summary>
        /// Gets or sets the missing required fields
        /// </summary>
        public IList<string> MissingRequired { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the missing conditional fields
        /// </summary>
        public IList<string> MissingConditional { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the warnings
        /// </summary>
        public IList<string> Warnings { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the mapping notes
        /// </summary>
        public IList<string> MappingNotes { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the request JSON
        /// </summary>
        public string RequestJson { get; set; }

        /// <summary>
        /// Gets or sets whether validation has been attempted
        /// </summary>
        public bool Validated { get; set; }

        /// <summary>
        /// Gets or sets the validation status
        /// </summary>
        public string ValidationStatus { get; set; }

        /// <summary>
        /// Gets or sets the validation error text
        /// </summary>
        public string ValidationError { get; set; }

        /// <summary>
        /// Gets or sets the validation issues
        /// </summary>
        public IList<AttributeMapPreviewIssueModel> Issues { get; set; } = new List<AttributeMapPreviewIssueModel>();

        #endregion
    }
}

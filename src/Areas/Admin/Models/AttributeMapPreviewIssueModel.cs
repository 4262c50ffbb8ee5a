namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models
{
    /// <summary>
    /// Represents one read-only validation issue for an Amazon attribute preview
    /// </summary>
    public partial record AttributeMapPreviewIssueModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the issue severity
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Gets or sets the issue code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the issue message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets affected Amazon attribute names
        /// </summary>
        public string Attributes { get; set; }

        #endregion
    }
}

namespace MelveVo.Plugin.Marketplace.Amazon.Areas.Admin.Models
{
    /// <summary>
    /// Represents a selected schema field preview row
    /// </summary>
    public partial record AttributeMapPreviewRowModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the JSON payload
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Gets or sets the source
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets whether the field is required
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets whether a value was mapped
        /// </summary>
        public bool Mapped { get; set; }

        #endregion
    }
}

// Stand-in for nopCommerce's Nop.Core.Domain.Media (Picture, PictureType).
namespace Nop.Core.Domain.Media;

/// <summary>
/// Picture
/// </summary>
public partial class Picture : BaseEntity
{
    public string MimeType { get; set; }
    public string SeoFilename { get; set; }
}

/// <summary>
/// Picture type
/// </summary>
public enum PictureType
{
    Entity = 1
}

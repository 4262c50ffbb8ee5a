// Stand-in for nopCommerce's Nop.Services.Media.IPictureService / PictureService (in memory, over IRepository; no image files).
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

/// <summary>
/// Picture service
/// </summary>
public partial interface IPictureService
{
    Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
    Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true,
        string storeLocation = null, PictureType defaultPictureType = PictureType.Entity);
}

/// <summary>
/// Picture service over the repositories
/// </summary>
public partial class PictureService : IPictureService
{
    protected readonly IRepository<Picture> _pictureRepository;
    protected readonly IRepository<ProductPicture> _productPictureRepository;

    public PictureService(IRepository<Picture> pictureRepository, IRepository<ProductPicture> productPictureRepository)
    {
        _pictureRepository = pictureRepository;
        _productPictureRepository = productPictureRepository;
    }

    public virtual Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0)
    {
        var query = _productPictureRepository.Table.Where(pp => pp.ProductId == productId)
            .OrderBy(pp => pp.DisplayOrder).ThenBy(pp => pp.Id)
            .Join(_pictureRepository.Table, pp => pp.PictureId, p => p.Id, (_, p) => p);
        return Task.FromResult<IList<Picture>>((recordsToReturn > 0 ? query.Take(recordsToReturn) : query).ToList());
    }

    /// <summary>
    /// Gets the picture's URL under the store location (the default picture's when the picture is missing and showDefaultPicture)
    /// </summary>
    public virtual async Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true,
        string storeLocation = null, PictureType defaultPictureType = PictureType.Entity)
    {
        storeLocation ??= "/";
        var picture = await _pictureRepository.GetByIdAsync(pictureId);
        // defaultPictureType and targetSize are ignored for the default picture here, while
        // nopCommerce uses its avatar image for PictureType.Avatar and serves a thumbnail resized
        // to targetSize.
        if (picture == null)
            return showDefaultPicture ? $"{storeLocation}images/default-image.png" : string.Empty;

        var extension = picture.MimeType?.Split('/').Last() ?? "jpeg";
        var size = targetSize > 0 ? $"_{targetSize}" : string.Empty;
        return $"{storeLocation}images/thumbs/{picture.Id:0000000}_{picture.SeoFilename}{size}.{extension}";
    }
}

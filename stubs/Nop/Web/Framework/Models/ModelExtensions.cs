// Stand-in for nopCommerce Nop.Web.Framework.Models.Extensions (grid and paging helpers).
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

/// <summary>
/// Grid model extensions
/// </summary>
public static partial class ModelExtensions
{
    /// <summary>
    /// Fill the grid model with one page of rows
    /// </summary>
    public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
    {
        listModel.Data = dataFillFunction().ToList();
        listModel.Draw = searchModel?.Draw;
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;
        listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
        return listModel;
    }

    /// <summary>
    /// Fill the grid model with one page of rows made asynchronously
    /// </summary>
    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
    {
        var data = new List<TModel>();
        await foreach (var item in dataFillFunction())
            data.Add(item);

        return listModel.PrepareToGrid(searchModel, objectList, () => data);
    }

    /// <summary>
    /// Cut a list into the page the search model asks for
    /// </summary>
    public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel)
    {
        return new PagedList<T>(list, searchModel.Page - 1, searchModel.PageSize);
    }
}

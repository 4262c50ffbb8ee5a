// Stand-in for nopCommerce Nop.Web.Framework.Models base models (BaseNopModel, BaseNopEntityModel, BaseSearchModel, BasePagedListModel).
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Nop.Web.Framework.Models;

/// <summary>
/// Base model
/// </summary>
public partial record BaseNopModel
{
}

/// <summary>
/// Base model of an entity
/// </summary>
public partial record BaseNopEntityModel : BaseNopModel
{
    public int Id { get; set; }
}

/// <summary>
/// Base search model of a grid (DataTables paging)
/// </summary>
public partial record BaseSearchModel : BaseNopModel
{
    public int Page => Length > 0 ? Start / Length + 1 : 1;

    public int PageSize => Length;

    public string AvailablePageSizes { get; set; }

    public string Draw { get; set; }

    public int Start { get; set; }

    public int Length { get; set; }

    /// <summary>
    /// Set the grid's page size
    /// </summary>
    public void SetGridPageSize()
    {
        Start = 0;
        Length = 15;
        AvailablePageSizes = "15, 50, 100";
    }

    /// <summary>
    /// Set the popup grid's page size
    /// </summary>
    public void SetPopupGridPageSize()
    {
        Start = 0;
        Length = 10;
        AvailablePageSizes = "10, 50, 100";
    }
}

/// <summary>
/// Base model of a grid page
/// </summary>
public partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    [JsonProperty("data"), JsonPropertyName("data")]
    public IEnumerable<T> Data { get; set; }

    [JsonProperty("draw"), JsonPropertyName("draw")]
    public string Draw { get; set; }

    [JsonProperty("recordsFiltered"), JsonPropertyName("recordsFiltered")]
    public int RecordsFiltered { get; set; }

    [JsonProperty("recordsTotal"), JsonPropertyName("recordsTotal")]
    public int RecordsTotal { get; set; }
}

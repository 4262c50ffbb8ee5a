// Stand-in for nopCommerce's Nop.Services.Directory.IMeasureService / MeasureService (in memory, over IRepository).
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Measure service
/// </summary>
public partial interface IMeasureService
{
    Task<MeasureDimension> GetMeasureDimensionByIdAsync(int measureDimensionId);
    Task<MeasureWeight> GetMeasureWeightByIdAsync(int measureWeightId);
}

/// <summary>
/// Measure service over the repositories
/// </summary>
public partial class MeasureService : IMeasureService
{
    protected readonly IRepository<MeasureDimension> _measureDimensionRepository;
    protected readonly IRepository<MeasureWeight> _measureWeightRepository;

    public MeasureService(IRepository<MeasureDimension> measureDimensionRepository, IRepository<MeasureWeight> measureWeightRepository)
    {
        _measureDimensionRepository = measureDimensionRepository;
        _measureWeightRepository = measureWeightRepository;
    }

    public virtual Task<MeasureDimension> GetMeasureDimensionByIdAsync(int measureDimensionId) =>
        _measureDimensionRepository.GetByIdAsync(measureDimensionId);

    public virtual Task<MeasureWeight> GetMeasureWeightByIdAsync(int measureWeightId) =>
        _measureWeightRepository.GetByIdAsync(measureWeightId);
}

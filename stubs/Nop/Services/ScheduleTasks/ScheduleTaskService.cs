// Stand-in for nopCommerce's Nop.Services.ScheduleTasks.IScheduleTask, IScheduleTaskService / ScheduleTaskService (over IRepository).
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

/// <summary>
/// A task the host runs on its schedule
/// </summary>
public partial interface IScheduleTask
{
    Task ExecuteAsync();
}

/// <summary>
/// Schedule task service
/// </summary>
public partial interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByTypeAsync(string type);
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);
    Task InsertTaskAsync(ScheduleTask task);
    Task UpdateTaskAsync(ScheduleTask task);
    Task DeleteTaskAsync(ScheduleTask task);
}

/// <summary>
/// Keeps ScheduleTask rows in the repository
/// </summary>
public partial class ScheduleTaskService : IScheduleTaskService
{
    protected readonly IRepository<ScheduleTask> _taskRepository;

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public virtual Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
        Task.FromResult(string.IsNullOrWhiteSpace(type) ? null : _taskRepository.Table
            .Where(t => t.Type == type).OrderByDescending(t => t.Id).FirstOrDefault());

    /// <summary>
    /// Gets the tasks (enabled ones unless showHidden)
    /// </summary>
    public virtual Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false) =>
        Task.FromResult<IList<ScheduleTask>>(_taskRepository.Table.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds).ToList());

    public virtual Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);

    public virtual Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task);

    public virtual Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
}

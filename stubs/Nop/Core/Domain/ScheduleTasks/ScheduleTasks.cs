// Stand-in for nopCommerce's Nop.Core.Domain.ScheduleTasks.ScheduleTask.
namespace Nop.Core.Domain.ScheduleTasks;

/// <summary>
/// Schedule task; Type names the task class
/// </summary>
public partial class ScheduleTask : BaseEntity
{
    public string Name { get; set; }
    public int Seconds { get; set; }
    public string Type { get; set; }
    public bool Enabled { get; set; }
    public bool StopOnError { get; set; }
    public DateTime? LastEnabledUtc { get; set; }
    public DateTime? LastStartUtc { get; set; }
    public DateTime? LastSuccessUtc { get; set; }
}

// Stand-in for nopCommerce's Nop.Data.Migrations.NopMigrationAttribute and MigrationProcessType.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

/// <summary>
/// When a migration runs
/// </summary>
public enum MigrationProcessType
{
    NoMatter,
    Installation,
    Update
}

/// <summary>
/// Migration with its version taken from a date and time ("yyyy/MM/dd HH:mm:ss:fffffff")
/// </summary>
public partial class NopMigrationAttribute : MigrationAttribute
{
    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
        : base(GetVersion(dateTime), description)
    {
        TargetMigrationProcess = targetMigrationProcess;
    }

    /// <summary>
    /// Gets the process the migration belongs to
    /// </summary>
    public MigrationProcessType TargetMigrationProcess { get; }

    protected static long GetVersion(string dateTime) =>
        DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks;
}

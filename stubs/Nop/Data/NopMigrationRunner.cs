// Stand-in for nopCommerce's migration manager: runs a plugin's [NopMigration] migrations on SQLite with FluentMigrator's runner.
using System.Reflection;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Data;

/// <summary>
/// Runs the migrations of an assembly up (install) or down (uninstall) on a SQLite database
/// </summary>
public partial class NopMigrationRunner(string connectionString, Assembly assembly)
{
    protected readonly string _connectionString = connectionString;
    protected readonly Assembly _assembly = assembly;

    /// <summary>
    /// Applies every migration not applied yet
    /// </summary>
    public virtual void Install() => Run(runner => runner.MigrateUp());

    /// <summary>
    /// Reverts every applied migration, newest first
    /// </summary>
    public virtual void Uninstall() => Run(runner => runner.MigrateDown(0));

    protected virtual void Run(Action<IMigrationRunner> action)
    {
        using var provider = new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(builder => builder.AddSQLite().WithGlobalConnectionString(_connectionString).ScanIn(_assembly).For.Migrations())
            .BuildServiceProvider(false);
        using var scope = provider.CreateScope();
        action(scope.ServiceProvider.GetRequiredService<IMigrationRunner>());
    }
}

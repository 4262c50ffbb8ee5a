// Stand-in for the nopCommerce web host: the program that starts. It registers the stand-in services and the plugin,
// loads the shop's data file, installs the plugin and serves the admin (plain pages of its own plus the plugin's).
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseDefaultServiceProvider(options => { options.ValidateScopes = false; options.ValidateOnBuild = false; });
NopHost.ConfigureServices(builder.Services, builder.Configuration);

var app = builder.Build();
await NopHost.StartAsync(app);
app.Run();


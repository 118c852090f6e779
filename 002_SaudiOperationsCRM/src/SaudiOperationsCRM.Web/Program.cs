/* The program's start: builds the web host and its services, then serves the MVC application. */
var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();

var app = builder.Build();

app.UseStaticFiles();
app.UseRouting();
app.MapControllerRoute("default", "{controller=Dashboard}/{action=Index}/{id?}");

await app.RunAsync();

/// <summary>The program's entry type, exposed so the tests can host the application.</summary>
public partial class Program;

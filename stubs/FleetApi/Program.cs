// Stand-in for the fleet API server that the app calls under /RMSFleetAPI (ValidateUser,
// FleetReportStatus, FleetReporting), which can't be had here. Vehicles come from vehicles.json;
// reports are kept in memory while it runs. The Basic header is not checked.
using System.Text.Json;

namespace FleetApi
{
    public record Login(string Vehicle, string Password);

    public record Report(string Vehicle, string RouteNo, string ServiceType, string ReportingType, string OpenCloseKm, string ReportDate);

    public static class FleetServer
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var vehicles = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "vehicles.json")));
            var reports = new List<(Report Report, string Received)>();
            var api = app.MapGroup("/RMSFleetAPI/api/FleetApp");

            api.MapPost("/ValidateUser", (Login login) =>
            {
                var vehicle = vehicles.FirstOrDefault(v => v["Vehicle"] == login.Vehicle);
                if (vehicle == null || vehicle["Password"] != login.Password)
                    return Results.Unauthorized();
                var user = vehicle.Where(field => field.Key != "Password").ToDictionary();
                (Report last, string received) = default((Report, string));
                lock (reports)
                    (last, received) = reports.LastOrDefault(r => r.Report.Vehicle == login.Vehicle);
                user["ReportingType"] = last?.ReportingType ?? "0";
                user["RouteNum"] = last?.RouteNo ?? "";
                user["ServiceType"] = last?.ServiceType ?? "";
                user["CreatedDateTime"] = received ?? "";
                return Results.Ok(new[] { user });
            });

            api.MapPost("/FleetReportStatus", (Login login) =>
            {
                var trips = new List<Dictionary<string, string>>();
                lock (reports)
                    foreach ((Report report, string received) in reports.Where(r => r.Report.Vehicle == login.Vehicle))
                    {
                        if (report.ReportingType == "1")
                            trips.Insert(0, new Dictionary<string, string>
                            {
                                ["Vehicle"] = report.Vehicle, ["OpenDate"] = report.ReportDate ?? "", ["OpenStatus"] = "Open Done",
                                ["OpnService"] = report.ServiceType ?? "", ["OpnKM"] = report.OpenCloseKm ?? "", ["OpenCreated"] = received,
                                ["CloseDate"] = "", ["CloseStatus"] = "", ["ClsService"] = "", ["ClsKM"] = "", ["ClsCreated"] = "",
                            });
                        else if (trips.FirstOrDefault(t => t["ClsCreated"] == "") is { } trip)
                        {
                            trip["CloseDate"] = report.ReportDate ?? "";
                            trip["CloseStatus"] = "Close Done";
                            trip["ClsService"] = report.ServiceType ?? "";
                            trip["ClsKM"] = report.OpenCloseKm ?? "";
                            trip["ClsCreated"] = received;
                        }
                    }
                return trips;
            });

            api.MapPost("/FleetReporting", (Report report) =>
            {
                if (!vehicles.Any(v => v["Vehicle"] == report.Vehicle))
                    return Results.BadRequest();
                lock (reports)
                    reports.Add((report, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                return Results.Ok();
            });
            return app;
        }
    }
}

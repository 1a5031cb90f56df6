/*
 * Plain data holders for a fleet reporting app, with shared static settings: a report with
 * location, odometer, image and device fields; a user's region, branch, vehicle and route details;
 * and a per-vehicle summary of open and close entries. Every property is a string, so dates,
 * times, coordinates and kilometres travel as text.
 */
namespace TalvaTia.Model
{
    /// <summary>
    /// RegionId, BranchId, Vehicle and ServiceType match UserCred property names, though the route
    /// number is RouteNo here and RouteNum there.
    /// </summary>
    public class Reporting
    {
        public string RegionId { get; set; }    
        public string BranchId { get; set; }
        public string Vehicle { get; set; }
        public string RouteNo { get; set; }
        public string ServiceType { get; set; }
        public string ReportingType { get; set; }
        public string OpenCloseKm { get; set; }
        public string Image { get; set; }
        public string ReportTime { get; set; }
        public string ReportDate { get; set; }
        public string Remarks { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string IMEI { get; set; }
    }
    public class UserCred
    {
        public string RegionId { get; set; }
        public string BranchId { get; set; }
        public string RegionName { get; set; }
        public string BranchName { get; set; }
        public string Vehicle { get; set; }
        public string Make { get; set; }
        public string ChesisNo { get; set; }
        public string MfYear { get; set; }
        public string ReportingType { get; set; }
        public string RouteNum { get; set; }
        public string ServiceType { get; set; }
        public string CreatedDateTime { get; set; }
    }

    /// <summary>
    /// Each open value sits beside its close counterpart, prefixed Open/Opn or Close/Cls.
    /// </summary>
    public class FleetAppReportSummary
    {
        public string Vehicle { get; set; }
        public string OpenDate { get; set; }
        public string CloseDate { get; set; }
        public string OpenStatus { get; set; }
        public string CloseStatus { get; set; }
        public string OpnService { get; set; }
        public string ClsService { get; set; }
        public string OpnKM { get; set; }
        public string ClsKM { get; set; }
        public string OpenCreated { get; set; }
        public string ClsCreated { get; set; }
    }

    /// <summary>
    /// Static fields, neither const nor readonly, so any code can replace them at run time.
    /// </summary>
    public static class WebApi
    {
        public static string StrApiBaseUrl= "https://fleet.example/RMSFleetAPI";
        public static string strBasicAuth = "<api-user>:<api-password>";
    }

    /// <summary>
    /// These are mutable static ints rather than constants, so they cannot serve as switch case
    /// labels.
    /// </summary>
    public static class ReportingStatus
    {
        public static int Open = 1;
        public static int Close = 2;
    }
}

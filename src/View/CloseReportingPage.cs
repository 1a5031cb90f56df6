using TalvaTia.Model;

namespace TalvaTia.View
{
    /// <summary>
    /// Reports the closing of the vehicle, for the route and service of its open trip.
    /// </summary>
    public class CloseReportingPage : OpenReportingPage
    {
        public CloseReportingPage() : base(ReportingStatus.Close, "ServiceType")
        {
            Title = "Close Reporting";
        }
    }
}

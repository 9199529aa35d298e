using System;
using System.Data;

namespace TelvaRio
{
    /// <summary>The active branch's settings, read once by the Service1 constructor.</summary>
    public static class PageBase
    {
        public static int BranchId;
        public static string PropertyCode;
        public static string BookingUrl;
        public static DataTable dtBranch;
        public static string Imagepath;
        public static int DBSynchro;
        public static DateTime NightAuditDate;
    }
}

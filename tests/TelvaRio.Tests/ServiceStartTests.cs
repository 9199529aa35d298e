/*
 * Checks what the Service1 constructor loads, using RunningService(start: false) so that the
 * constructor runs without the service starting. Settings land in PageBase static fields, and the
 * private str column lists are read back by reflection. Each test alters seeded rows and restores
 * them in finally, because later tests expect the original data.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Xunit;

namespace TelvaRio.Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void Constructor_ReadsLowestActiveBranchAndLoadsEveryColumnList()
        {
            // With branch 2 also active there are two candidates, and the constructor must choose
            // the lowest id, 1.
            Db.Exec(Db.Local, "UPDATE BranchRegistration SET Status=1 WHERE BranchId=2");
            string imagePath = Db.Scalar(Db.Local, "SELECT ImagePath FROM ImagePathSetting WHERE BranchId=1");
            Db.Exec(Db.Local, "UPDATE ImagePathSetting SET ImagePath=@path WHERE BranchId=1", new SqlParameter("@path", "D:\rReports"));
            try
            {
                RunningService running = new RunningService(start: false);

                // These are static fields, so their values persist after this test.
                Assert.Equal(1, PageBase.BranchId);
                Assert.Equal("TRV-GOA-01", PageBase.PropertyCode);
                Assert.Equal("http://127.0.0.1:8090/promotion", PageBase.BookingUrl);
                Assert.Equal(1, PageBase.dtBranch.Rows.Count);
                Assert.Equal("India", PageBase.dtBranch.Rows[0]["CountryName"]);
                Assert.Equal("Goa", PageBase.dtBranch.Rows[0]["StateName"]);
                Assert.Equal("Panaji", PageBase.dtBranch.Rows[0]["CityName"]);
                Assert.Equal("D:\\Reports", PageBase.Imagepath);
                Assert.Equal(1, PageBase.DBSynchro);
                Assert.Equal(new DateTime(2026, 12, 14), PageBase.NightAuditDate);

                // Field reads a private field by name; the comparison ignores case. The first list
                // names the columns, and the second pairs each one with the d2 alias, for example
                // agentid=d2.agentid.
                Assert.Equal("agentid,branchid,serverupdate1", running.Field("strAgentMaster1"), ignoreCase: true);
                Assert.Equal("agentid=d2.agentid,branchid=d2.branchid,serverupdate1=d2.serverupdate1", running.Field("strAgentMaster2"), ignoreCase: true);
                var columnLists = typeof(Service1).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string) && f.Name.StartsWith("str")).ToList();
                // All 466 private string fields whose names start with str must be filled, and
                // each must include branchid.
                Assert.Equal(466, columnLists.Count);
                Assert.All(columnLists, f => Assert.Contains("branchid", (string)f.GetValue(running.Service), StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                Db.Exec(Db.Local, "UPDATE BranchRegistration SET Status=0 WHERE BranchId=2");
                Db.Exec(Db.Local, "UPDATE ImagePathSetting SET ImagePath=@path WHERE BranchId=1", new SqlParameter("@path", imagePath));
            }
        }

        [Fact]
        public void Constructor_WithoutSyncSetting_LeavesUploadOff()
        {
            // Renumbering setting type 133 to 134 hides the sync setting, so DBSynchro stays 0 and
            // the column lists stay empty; finally renumbers it back.
            Db.Exec(Db.Local, "UPDATE MasterSetting SET Type=134 WHERE Type=133 AND BranchId=1");
            try
            {
                RunningService running = new RunningService(start: false);
                Assert.Equal(0, PageBase.DBSynchro);
                Assert.Equal("", running.Field("strAgentMaster1"));
            }
            finally
            {
                Db.Exec(Db.Local, "UPDATE MasterSetting SET Type=133 WHERE Type=134 AND BranchId=1");
            }
        }

        [Fact]
        public void BadStatement_ThrowsSqlExceptionWithServerMessage()
        {
            SqlException error = Assert.Throws<SqlException>(() => new Connection().getValues("SELECT NoSuchColumn FROM AgentMaster"));
            // The expected text is PostgreSQL's error wording, which folds the unquoted column
            // name to lower case.
            Assert.Contains("column \"nosuchcolumn\" does not exist", error.Message);
        }
    }
}

/*
 * Integration tests that run Service1 through RunningService against the local and server catalogs
 * and check which rows it uploads. Each test seeds marker rows with keys in the 7000s, starts the
 * service, and polls with Wait.Until until the expected ServerUpdate1 flags appear. It then
 * asserts on both catalogs and the Log folder, and deletes its rows in a finally block. The tests
 * share databases and log files, so the assembly-level setting runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace TelvaRio.Tests
{
    public class UploadTests
    {
        /// <summary>Every uploaded table (the one the service times) with its key, the table's first column.</summary>
        static List<KeyValuePair<string, string>> Tables()
        {
            // Column 1 in the public schema is taken as each table's key. Name lookups ignore
            // case, so a timer named in different case from the schema still matches.
            DataTable keys = new Connection().getValues("SELECT table_name, column_name FROM information_schema.columns WHERE ordinal_position=1 AND table_schema='public'");
            var byName = keys.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString(), r => r[1].ToString(), StringComparer.OrdinalIgnoreCase);
            // The table name is the method name without "tmr" (3 characters) and "_Tick" (5). For
            // example, tmrUnit_Master_Tick has length 19, so Substring(3, 11) gives Unit_Master. A
            // timed table missing from the schema makes byName throw.
            return typeof(Service1).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.Name.StartsWith("tmr") && m.Name.EndsWith("_Tick"))
                .Select(m => m.Name.Substring(3, m.Name.Length - 8))
                .Select(t => new KeyValuePair<string, string>(t, byName[t])).ToList();
        }

        /// <summary>How many rows of all the tables meet the condition, the key written as KEY.</summary>
        static int Count(List<KeyValuePair<string, string>> tables, string connection, string where)
        {
            // Builds one query that adds a COUNT(*) subquery per table, so one round trip totals
            // all tables. For example, with "KEY=7001" a table keyed UnitId is filtered by
            // UnitId=7001.
            return Convert.ToInt32(Db.Scalar(connection, "SELECT " + string.Join(" + ", tables.Select(t => "(SELECT COUNT(*) FROM " + t.Key + " WHERE " + where.Replace("KEY", t.Value) + ")"))));
        }

        [Fact]
        public void EveryTable_PendingRowsReachServerAndAreFlagged_OtherBranchUntouched()
        {
            var tables = Tables();
            // The expected number of timed tables. The pause test expects the same number of log
            // files.
            Assert.Equal(233, tables.Count);
            foreach (var t in tables)
            {
                // A table keyed by BranchId cannot take the usual rows, because its key and branch
                // are the same column. It gets one registration row instead and is left out of the
                // upload counts.
                if (t.Value.Equals("BranchId", StringComparison.OrdinalIgnoreCase))
                {
                    Db.Exec(Db.Local, "INSERT INTO BranchRegistration (BranchId, Status) VALUES (7001, 0)");
                    continue;
                }
                // Per table: two pending rows for branch 1 (keys 7001 and 7002) and one for branch
                // 2, which the service must not upload.
                Db.Exec(Db.Local, "INSERT INTO " + t.Key + " (" + t.Value + ", BranchId) VALUES (7001, 1); INSERT INTO " + t.Key + " (" + t.Value + ", BranchId) VALUES (7002, 1); INSERT INTO " + t.Key + " (" + t.Value + ", BranchId) VALUES (7001, 2)");
                // The server already holds 7001/branch 1 with a nonzero flag, so the asserts below
                // show that the upload overwrote it.
                Db.Exec(Db.Server, "INSERT INTO " + t.Key + " (" + t.Value + ", BranchId, ServerUpdate1) VALUES (7001, 1, 9)");
                // Another branch's row, staged on the server while this branch uploads.
                Db.Exec(Db.Server, "INSERT INTO Z_Temp_" + t.Key + " SELECT * FROM " + t.Key + " WHERE " + t.Value + "=7001; UPDATE Z_Temp_" + t.Key + " SET BranchId=2, ServerUpdate1=0");
            }
            // A changed column value on an existing row must replace the server's differing value
            // (checked below).
            Db.Exec(Db.Local, "UPDATE MasterLevel1 SET CountryName=N'Bharat' WHERE CommonId=7001 AND BranchId=1");
            Db.Exec(Db.Server, "UPDATE MasterLevel1 SET CountryName=N'Old name' WHERE CommonId=7001 AND BranchId=1");
            try
            {
                using (new RunningService())
                {
                    // Done when no branch-1 marker row in any table still reads ServerUpdate1=0.
                    Assert.True(Wait.Until(() => Count(tables, Db.Local, "KEY IN (7001, 7002) AND BranchId=1 AND ServerUpdate1=0") == 0, 90));
                }
                var uploaded = tables.Where(t => !t.Value.Equals("BranchId", StringComparison.OrdinalIgnoreCase)).ToList();
                // Two rows per table: 7001 overwritten with flag 0 and 7002 inserted.
                Assert.Equal(2 * uploaded.Count, Count(uploaded, Db.Server, "KEY IN (7001, 7002) AND BranchId=1 AND ServerUpdate1=0"));
                Assert.Equal(0, Count(uploaded, Db.Server, "KEY IN (7001, 7002) AND BranchId=1 AND ServerUpdate1<>0"));
                // The branch-2 row staged in Z_Temp must not reach the main tables.
                Assert.Equal(0, Count(uploaded, Db.Server, "BranchId=2"));
                // Branch-2 local rows stay pending.
                Assert.Equal(uploaded.Count, Count(uploaded, Db.Local, "KEY=7001 AND BranchId=2 AND ServerUpdate1=0"));
                Assert.Equal("0", Db.Scalar(Db.Server, "SELECT COUNT(*) FROM BranchRegistration WHERE BranchId=7001"));
                Assert.Equal("Bharat", Db.Scalar(Db.Server, "SELECT CountryName FROM MasterLevel1 WHERE CommonId=7001 AND BranchId=1"));
                string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "AgentMaster.txt"));
                Assert.Contains("TelvaRio Started Successfully", log);
                Assert.DoesNotContain("Error Found", log);
            }
            finally
            {
                foreach (var t in tables)
                {
                    // Deleting by key also removes the BranchRegistration row, whose key is
                    // BranchId.
                    Db.Exec(Db.Local, "DELETE FROM " + t.Key + " WHERE " + t.Value + " IN (7001, 7002)");
                    Db.Exec(Db.Server, "DELETE FROM " + t.Key + " WHERE " + t.Value + " IN (7001, 7002)");
                    Db.Exec(Db.Server, "DELETE FROM Z_Temp_" + t.Key + " WHERE " + t.Value + " IN (7001, 7002)");
                }
            }
        }

        [Fact]
        public void UploadServerUnreachable_RowStaysPendingAndErrorIsLogged()
        {
            ConnectionStringSettings server = ConfigurationManager.ConnectionStrings["TelvaRioServer"];
            string reachable = server.ConnectionString;
            // ConfigurationManager settings are read-only, so the private flag is cleared to allow
            // the connection string to be rewritten.
            FieldInfo readOnly = typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            readOnly.SetValue(server, false);
            // Points the server connection at port 1 with a 2-second timeout, so each upload
            // attempt fails quickly.
            server.ConnectionString = reachable.Replace("127.0.0.1,1433", "127.0.0.1,1") + ";Connect Timeout=2";
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Unit_Master.txt");
            Db.Exec(Db.Local, "INSERT INTO Unit_Master (UnitId, BranchId) VALUES (7101, 1)");
            try
            {
                using (new RunningService())
                {
                    Assert.True(Wait.Until(() => File.Exists(logFile) && Wait.Text(logFile).Contains("[2] ***Error Found"), 30));
                    Thread.Sleep(1000);
                }
                // A failed upload leaves the row's flag at 0.
                Assert.Equal("0", Db.Scalar(Db.Local, "SELECT ServerUpdate1 FROM Unit_Master WHERE UnitId=7101 AND BranchId=1"));
            }
            finally
            {
                // Restores the reachable server string for the tests that follow.
                server.ConnectionString = reachable;
                Db.Exec(Db.Local, "DELETE FROM Unit_Master WHERE UnitId=7101");
            }
        }

        [Fact]
        public void PauseStopsUploadsContinueResumesStopLogsEveryTable()
        {
            using (RunningService running = new RunningService())
            {
                running.Call("OnPause");
                Db.Exec(Db.Local, "INSERT INTO Waiter_Master (W_id, BranchId) VALUES (7201, 1)");
                try
                {
                    // Seven seconds while paused with the flag still 0 show that no tick uploaded
                    // the row.
                    Thread.Sleep(7000);
                    Assert.Equal("0", Db.Scalar(Db.Local, "SELECT ServerUpdate1 FROM Waiter_Master WHERE W_id=7201 AND BranchId=1"));
                    running.Call("OnContinue");
                    Assert.True(Wait.Until(() => Db.Scalar(Db.Local, "SELECT ServerUpdate1 FROM Waiter_Master WHERE W_id=7201 AND BranchId=1") == "1", 20));
                }
                finally
                {
                    Db.Exec(Db.Local, "DELETE FROM Waiter_Master WHERE W_id=7201");
                    Db.Exec(Db.Server, "DELETE FROM Waiter_Master WHERE W_id=7201");
                }
            }
            string[] logs = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), "*.txt")
                .Where(f => File.ReadAllText(f).Contains("TelvaRio Started Successfully")).ToArray();
            Assert.Equal(233, logs.Length);
            // After OnStop, each log that recorded a start must end with the stop line.
            Assert.All(logs, f => Assert.EndsWith("TelvaRio Stopped Successfully", File.ReadAllLines(f).Last()));
        }
    }
}

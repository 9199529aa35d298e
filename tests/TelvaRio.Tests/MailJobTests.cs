/*
 * Runs the advance-payment alert and the night-audit report mailing inside a running service and
 * checks the outcome in the SMTP server's log and in Email_MSG_Log. Each test seeds rows or files,
 * waits until the expected text shows up in smtp.log, and then sleeps a few more seconds so that a
 * second send would show up as a duplicate count. The report tests need NewAuditDay before the
 * service starts and EndAuditDay in finally. That pair inserts and removes NightAuditId 8001,
 * points branch 1's ImagePath at a temporary folder and then back at stubs/reports.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TelvaRio.Tests
{
    /// <summary>The advance alert and report jobs, mailing through stubs/start's aiosmtpd (its -d log shows each recipient).</summary>
    public class MailJobTests
    {
        /// <summary>
        /// Reads the whole log afresh on each call, so repeated Wait.Until polls see lines that
        /// arrive later.
        /// </summary>
        static string Smtp() => Wait.Text(Wait.RunFile("smtp.log"));

        /// <summary>
        /// Regex.Escape makes the part match literally, so dots and other regex characters do not
        /// widen the match; each non-overlapping occurrence counts once.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void AdvanceAlert_MailsDueReservationOnce_SkipsBlankEmail()
        {
            // The arrival date is midnight tomorrow and the advance is 0.
            Db.Exec(Db.Local, "INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount) VALUES (8501, 1, N'BK-8501', N'alert.guest@example.test', DATEADD(DAY, 1, CAST(GETDATE() AS DATE)), 0)");
            // This row is the same apart from a blank Email, so it shows that such bookings are
            // never mailed.
            Db.Exec(Db.Local, "INSERT INTO RoomBookingMaster (RoomDailyId, BranchId, BookingNo, Email, ArrivalDate, AdvanceAmount) VALUES (8502, 1, N'BK-8502', N'', DATEADD(DAY, 1, CAST(GETDATE() AS DATE)), 0)");
            try
            {
                using (new RunningService())
                {
                    Assert.True(Wait.Until(() => Smtp().Contains("Booking No: BK-8501")));
                    // These extra seconds let further passes run, so a count of exactly 1 below
                    // shows that the booking was not mailed again.
                    Thread.Sleep(5000);
                }
                string mail = Smtp();
                Assert.Equal(1, Count(mail, "Booking No: BK-8501"));
                Assert.Contains("recip: alert.guest@example.test", mail);
                Assert.Contains("Subject: Advance payment due for your reservation", mail);
                Assert.DoesNotContain("BK-8502", mail);
                // The log keys the mail by the booking's RoomDailyId, stored as text.
                Assert.Equal("1", Db.Scalar(Db.Local, "SELECT COUNT(*) FROM Email_MSG_Log WHERE RefId=N'8501'"));
            }
            finally
            {
                // Both deletes run in one batch, separated by a semicolon.
                Db.Exec(Db.Local, "DELETE FROM RoomBookingMaster WHERE RoomDailyId IN (8501, 8502); DELETE FROM Email_MSG_Log WHERE RefId IN (N'8501', N'8502')");
            }
        }

        /// <summary>A later night audit with its own report folder; the reports are for the day before it.</summary>
        static string NewAuditDay(string date)
        {
            // The folder name carries the audit date, so the two report tests never share files.
            string folder = Path.Combine(Path.GetTempPath(), "telvario-reports-" + date);
            Directory.CreateDirectory(folder);
            // Both report tests use NightAuditId 8001, so EndAuditDay must remove it before the
            // next NewAuditDay.
            Db.Exec(Db.Local, "INSERT INTO NightAudit (NightAuditId, BranchId, NightAuditDate) VALUES (8001, 1, @Date)", new SqlParameter("@Date", DateTime.Parse(date)));
            Db.Exec(Db.Local, "UPDATE ImagePathSetting SET ImagePath=@Folder WHERE BranchId=1", new SqlParameter("@Folder", folder + "/"));
            return folder;
        }

        static void EndAuditDay(string folder, string date)
        {
            Db.Exec(Db.Local, "DELETE FROM NightAudit WHERE NightAuditId=8001; DELETE FROM Email_MSG_Log WHERE NightAuditDate=@Date", new SqlParameter("@Date", DateTime.Parse(date)));
            // Resolves stubs/reports from the test binary folder, five levels up, and restores it
            // as branch 1's image path.
            Db.Exec(Db.Local, "UPDATE ImagePathSetting SET ImagePath=@Folder WHERE BranchId=1", new SqlParameter("@Folder", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/reports")) + "/"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NightAuditReports_MailedWithPdfOncePerAuditDate()
        {
            string folder = NewAuditDay("2027-01-10");
            // The audit date is 10 Jan, so the report files are named for the day before in
            // dd-MMM-yyyy form: 09-Jan-2027.
            File.WriteAllText(Path.Combine(folder, "Night Audit Report-09-Jan-2027.pdf"), "%PDF-1.4 night audit");
            File.WriteAllText(Path.Combine(folder, "Restaurant Sales - Sea Breeze-09-Jan-2027.pdf"), "%PDF-1.4 restaurant");
            try
            {
                using (new RunningService())
                {
                    Assert.True(Wait.Until(() => Smtp().Contains("filename=\"Restaurant Sales - Sea Breeze-09-Jan-2027.pdf\"") && Smtp().Contains("filename=\"Night Audit Report-09-Jan-2027.pdf\"")));
                    Thread.Sleep(5000);
                }
                string mail = Smtp();
                Assert.Equal(1, Count(mail, "filename=\"Night Audit Report-09-Jan-2027.pdf\""));
                Assert.Equal(1, Count(mail, "filename=\"Restaurant Sales - Sea Breeze-09-Jan-2027.pdf\""));
                // Both addresses appear in one To header, so a single mail goes to both.
                Assert.Contains("To: fnb@telvario.test, gm@telvario.test", mail);
                // One log row per report: DeptId 3 is the restaurant sales report, as the next
                // test shows, and DeptId 2 accounts for the night audit report.
                Assert.Equal("2", Db.Scalar(Db.Local, "SELECT COUNT(*) FROM Email_MSG_Log WHERE NightAuditDate='2027-01-10' AND DeptId IN (2, 3)"));
            }
            finally
            {
                EndAuditDay(folder, "2027-01-10");
            }
        }

        [Fact]
        public void ReportPdfMissing_NoMailNothingLogged_TriedAgainOnceItExists()
        {
            string folder = NewAuditDay("2027-02-10");
            // Only the night audit PDF exists, so the restaurant report must be held back.
            File.WriteAllText(Path.Combine(folder, "Night Audit Report-09-Feb-2027.pdf"), "%PDF-1.4 night audit");
            try
            {
                using (new RunningService())
                {
                    Assert.True(Wait.Until(() => Smtp().Contains("filename=\"Night Audit Report-09-Feb-2027.pdf\"")));
                    Thread.Sleep(3000);
                    Assert.DoesNotContain("Restaurant Sales - Sea Breeze-09-Feb-2027.pdf", Smtp());
                    // No log row is written for the missing report, which leaves it due for a
                    // later pass.
                    Assert.Equal("0", Db.Scalar(Db.Local, "SELECT COUNT(*) FROM Email_MSG_Log WHERE NightAuditDate='2027-02-10' AND DeptId=3"));

                    // The file is written while the service runs, so the resend has to come from a
                    // later pass rather than from a restart.
                    File.WriteAllText(Path.Combine(folder, "Restaurant Sales - Sea Breeze-09-Feb-2027.pdf"), "%PDF-1.4 restaurant");
                    Assert.True(Wait.Until(() => Smtp().Contains("filename=\"Restaurant Sales - Sea Breeze-09-Feb-2027.pdf\"")));
                }
                Assert.Equal("1", Db.Scalar(Db.Local, "SELECT COUNT(*) FROM Email_MSG_Log WHERE NightAuditDate='2027-02-10' AND DeptId=3"));
            }
            finally
            {
                EndAuditDay(folder, "2027-02-10");
            }
        }
    }
}

/*
 * Tests the delivery-guest upload by seeding a DeliveryOrderMaster row, running the service and
 * waiting for the row's ServerUpdate flag to turn to "1". The JSON lines recorded in
 * promotion.jsonl then show what was sent. Each test deletes its row in finally, so a failed run
 * does not leave a guest behind for the next test.
 */
using System.Threading;
using Xunit;

namespace TelvaRio.Tests
{
    /// <summary>Delivery guests to the promotion stand-in that stubs/start runs (it records what it accepts).</summary>
    public class DeliveryTests
    {
        /// <summary>
        /// Returns the flag as text, so the checks compare against "1" and "0" rather than numbers.
        /// </summary>
        static string ServerUpdate(int id) => Db.Scalar(Db.Local, "SELECT ServerUpdate FROM DeliveryOrderMaster WHERE DeliveryID=" + id + " AND BranchId=1");

        [Fact]
        public void GuestAccepted_IsRecordedWithDatesAndFlagged()
        {
            Db.Exec(Db.Local, "INSERT INTO DeliveryOrderMaster (DeliveryID, BranchId, OutLetID, Name, EmailID, MobileNo, Dob, Doa) VALUES (8101, 1, 1, N'Rohan Pai', N'rohan.pai@example.test', N'9000000001', '1991-03-09', '2019-12-24')");
            try
            {
                using (new RunningService())
                    Assert.True(Wait.Until(() => ServerUpdate(8101) == "1"));
                // The record is read only after the using block has ended.
                string record = Wait.Text(Wait.RunFile("promotion.jsonl"));
                // Dob and Doa are inserted as ISO dates and must arrive as dd/MM/yyyy; for
                // example, 1991-03-09 becomes 09/03/1991.
                Assert.Contains("\"PropertyCode\": \"TRV-GOA-01\", \"OutletId\": \"OUT-01\", \"Name\": \"Rohan Pai\", \"EmailId\": \"rohan.pai@example.test\", \"MobileNo\": \"9000000001\", \"Dob\": \"09/03/1991\", \"Doa\": \"24/12/2019\"", record);
            }
            finally
            {
                Db.Exec(Db.Local, "DELETE FROM DeliveryOrderMaster WHERE DeliveryID=8101");
            }
        }

        [Fact]
        public void GuestRefused_StaysPendingAndIsSentAgainOnALaterTick()
        {
            Db.Exec(Db.Local, "INSERT INTO DeliveryOrderMaster (DeliveryID, BranchId, OutLetID, Name, EmailID, MobileNo, Dob) VALUES (8102, 1, 1, N'Neha Kulkarni', N'', N'90000', '1993-08-17')");
            try
            {
                using (new RunningService())
                {
                    // A fixed sleep rather than Wait.Until, because this checks that something
                    // does not happen: the blank email and the five-digit mobile must keep the row
                    // at 0.
                    Thread.Sleep(5000);
                    Assert.Equal("0", ServerUpdate(8102));
                    Assert.DoesNotContain("Neha Kulkarni", Wait.Text(Wait.RunFile("promotion.jsonl")));

                    // The mobile number is corrected while the service is still running, so the
                    // later pass must pick up the row again because its flag stayed at 0.
                    Db.Exec(Db.Local, "UPDATE DeliveryOrderMaster SET MobileNo=N'9000000002' WHERE DeliveryID=8102");
                    Assert.True(Wait.Until(() => ServerUpdate(8102) == "1"));
                }
                Assert.Contains("\"Name\": \"Neha Kulkarni\"", Wait.Text(Wait.RunFile("promotion.jsonl")));
            }
            finally
            {
                Db.Exec(Db.Local, "DELETE FROM DeliveryOrderMaster WHERE DeliveryID=8102");
            }
        }
    }
}

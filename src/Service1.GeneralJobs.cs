/*
 * Runs three per-branch jobs, each reading rows with cn.getValues filtered by PageBase.BranchId
 * and then acting on each row. Unsynced delivery orders are pushed through cn.insert_Delivery and
 * are flagged only when a specific reply comes back. Advance-booking rows that have an email get
 * an alert built from the 'Reservation Advance Alert' template. Logged messages for the night
 * audit date are sent with a PDF report name. PageBase.BranchId and cn must be ready before any
 * job runs.
 */
using System;
using System.Data;
using System.ServiceProcess;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        private void insert_Delivery_Resv()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            // Style 103 turns Dob and Doa into dd/mm/yyyy text before they are passed on as
            // strings.
            dt = cn.getValues("SELECT DeliveryID,OutletId_PB,Name,EmailID,MobileNo,CONVERT(NVARCHAR,Dob,103) Dob,CONVERT(NVARCHAR,Doa,103) Doa FROM DeliveryOrderMaster dom JOIN OutletMaster om on dom.OutLetID=om.OMId AND dom.BranchId=om.BranchId WHERE dom.ServerUpdate=0 AND dom.BranchId=" + PageBase.BranchId);
            if (dt.Rows.Count > 0)
            {
                string Result = "";
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    Result = "";
                    Result = cn.insert_Delivery(dt.Rows[j]["OutletId_PB"].ToString(), dt.Rows[j]["Name"].ToString(), dt.Rows[j]["EmailID"].ToString(), dt.Rows[j]["MobileNo"].ToString(), dt.Rows[j]["Dob"].ToString(), dt.Rows[j]["Doa"].ToString());
                    // Only this exact reply sets ServerUpdate to 1. Any other reply leaves the row
                    // at 0, so the next run selects and sends it again.
                    if (Result == "Promotion message sent successfully.")
                    {
                        // Filtering on BranchId as well as DeliveryID limits the update to this
                        // branch's copy of the order.
                        cn.ExecuteNonQry("Update DeliveryOrderMaster Set ServerUpdate=1 WHERE DeliveryID=" + dt.Rows[j]["DeliveryID"].ToString() + " AND BranchId=" + PageBase.BranchId);
                    }
                }
            }
        }

        private void AdvanceBookingAmount()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            dt = cn.getValues("SELECT Days,* FROM Email_MSG WHERE DpetName='Reservation Advance Alert' AND BranchId=" + PageBase.BranchId);
            // Without a template row for this branch, no alert is sent, even if bookings exist.
            if (dt.Rows.Count > 0)
            {
                int DeptId = 0, SubDeptId = 0;
                System.Data.DataTable dtRes = new System.Data.DataTable();
                dtRes = cn.getValues("EXEC Get_AdvanceBookingAmount1 " + PageBase.BranchId);
                if (dtRes.Rows.Count > 0)
                {
                    string Subject = "", MailId = "", ID = "", BookingNo = "";
                    for (int i = 0; i < dtRes.Rows.Count; i++)
                    {
                        // Bookings with an empty Email are skipped.
                        if (dtRes.Rows[i]["Email"].ToString().Length > 0)
                        {
                            MailId = dtRes.Rows[i]["Email"].ToString();
                            // Subject and department ids always come from the first template row,
                            // so every booking gets the same values. Convert.ToInt32 throws if
                            // DeptId or SubDeptId is empty.
                            Subject = dt.Rows[0]["MsgSub"].ToString();
                            DeptId = Convert.ToInt32(dt.Rows[0]["DeptId"].ToString());
                            SubDeptId = Convert.ToInt32(dt.Rows[0]["SubDeptId"].ToString());
                            ID = dtRes.Rows[i]["RoomDailyId"].ToString();
                            BookingNo = dtRes.Rows[i]["BookingNo"].ToString();
                            cn.SendEmailMSG(DeptId, SubDeptId, 0, "Reservation Advance Alert", MailId, Subject, ID.ToString(), BookingNo.ToString(), "", "");
                        }
                    }
                }
            }
        }

        private void Send_Email_Msg()
        {
            System.Data.DataTable dtCheck = new System.Data.DataTable();
            // The night audit date is passed as quoted dd-MMM-yyyy text.
            dtCheck = cn.getValues("EXEC GET_Email_MSG_Log " + PageBase.BranchId + ",'" + PageBase.NightAuditDate.ToString("dd-MMM-yyyy") + "'");
            if (dtCheck.Rows.Count > 0)
            {
                string processtime = "";
                int DeptId = 0, SubDeptId = 0;
                string DpetName = "", Email = "", MSGText = "", ID = "", BookingNo = "", BillNo = "", ReportName = "";
                // The report date is one day before the night audit date, in the same dd-MMM-yyyy
                // format.
                processtime = PageBase.NightAuditDate.AddDays(-1).ToString("dd-MMM-yyyy");
                for (int i = 0; i < dtCheck.Rows.Count; i++)
                {
                    DeptId = Convert.ToInt32(dtCheck.Rows[i]["DeptId"].ToString());
                    SubDeptId = Convert.ToInt32(dtCheck.Rows[i]["SubDeptId"].ToString());
                    DpetName = dtCheck.Rows[i]["DpetName"].ToString();
                    Email = dtCheck.Rows[i]["Other"].ToString();
                    MSGText = dtCheck.Rows[i]["MSGText"].ToString();
                    ReportName = dtCheck.Rows[i]["DpetName"].ToString();
                    // Only for these DeptId values is the outlet name added, which gives each
                    // outlet's report its own file name.
                    if (dtCheck.Rows[i]["DeptId"].ToString() == "3" || dtCheck.Rows[i]["DeptId"].ToString() == "4" || dtCheck.Rows[i]["DeptId"].ToString() == "5" || dtCheck.Rows[i]["DeptId"].ToString() == "6" || dtCheck.Rows[i]["DeptId"].ToString() == "8" || dtCheck.Rows[i]["DeptId"].ToString() == "9")
                    {
                        ReportName = ReportName + " - " + dtCheck.Rows[i]["OutletName"].ToString();
                    }
                    // For example, DpetName "Sales" with DeptId 3 and outlet "Bar" gives "Sales -
                    // Bar-" followed by the report date and ".pdf".
                    ReportName = ReportName + "-" + processtime + ".pdf";
                    // ID, BookingNo and BillNo are never set in this loop, so they are always
                    // passed as empty strings.
                    cn.SendEmailMSG(DeptId, SubDeptId, 0, DpetName, Email, MSGText, ID, BookingNo, BillNo, ReportName);
                }
            }
        }
    }
}

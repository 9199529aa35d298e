using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;

namespace TelvaRio
{
    /// <summary>
    /// The service's database, log, promotion and mail helpers. The local database and the upload
    /// server are named in App.config; every call opens its own connection, so the table timers
    /// can share one instance from several threads.
    /// </summary>
    public class Connection
    {
        private static readonly object logLock = new object();

        public string getConnection()
        {
            return ConfigurationManager.ConnectionStrings["TelvaRio"].ConnectionString;
        }

        public string getConnectionServerUpload()
        {
            return ConfigurationManager.ConnectionStrings["TelvaRioServer"].ConnectionString;
        }

        /// <summary>
        /// Appends one timestamped line to the table's own log file in the LogFolder setting.
        /// Code "0" marks start and stop, "1" to "5" the failing stage of a tick.
        /// </summary>
        public void write_Log(string table, string code, string message)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogFolder"]);
            lock (logLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, table + ".txt"), DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " [" + code + "] " + message + Environment.NewLine);
            }
        }

        /// <summary>First column of the first row as text; "" when there is no row or it is NULL.</summary>
        public string SelectScalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection con = new SqlConnection(getConnection()))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddRange(parameters);
                con.Open();
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        public DataTable getValues(string sql)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter objAdap = new SqlDataAdapter(sql, getConnection()))
            {
                objAdap.Fill(dt);
            }
            return dt;
        }

        public void ExecuteNonQry(string sql)
        {
            using (SqlConnection con = new SqlConnection(getConnection()))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Posts one delivery guest with the branch's PropertyCode to the promotion service at
        /// BookingUrl and returns its reply, or the error text when it cannot be reached.
        /// </summary>
        public string insert_Delivery(string outletId, string name, string emailId, string mobileNo, string dob, string doa)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    NameValueCollection guest = new NameValueCollection();
                    guest.Add("PropertyCode", PageBase.PropertyCode);
                    guest.Add("OutletId", outletId);
                    guest.Add("Name", name);
                    guest.Add("EmailId", emailId);
                    guest.Add("MobileNo", mobileNo);
                    guest.Add("Dob", dob);
                    guest.Add("Doa", doa);
                    return Encoding.UTF8.GetString(client.UploadValues(PageBase.BookingUrl, guest));
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sends one mail through the branch's EmailSettingMaster account, with the report PDF from
        /// the image path attached when a report name is given. A mail that MailSender reports as
        /// sent is recorded in Email_MSG_Log, which keeps the alert and report procedures from
        /// returning it again; a failed one is left to be tried on a later tick.
        /// </summary>
        public void SendEmailMSG(int deptId, int subDeptId, int msgType, string dpetName, string mailTo, string text, string id, string bookingNo, string billNo, string reportName)
        {
            DataTable dtSetting = new DataTable();
            using (SqlDataAdapter objAdap = new SqlDataAdapter("SELECT TOP 1 EmailId,Password,SmtpHost,SmtpPort,EmailCC FROM EmailSettingMaster WHERE BranchId=@BranchId ORDER BY ID", getConnection()))
            {
                objAdap.SelectCommand.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                objAdap.Fill(dtSetting);
            }
            if (dtSetting.Rows.Count == 0)
            {
                write_Log("Email_MSG", "1", "***Error Found******No EmailSettingMaster row for branch " + PageBase.BranchId + "******Error Found***");
                return;
            }
            DataRow setting = dtSetting.Rows[0];
            string body = text;
            if (bookingNo != "")
                body += Environment.NewLine + "Booking No: " + bookingNo;
            if (billNo != "")
                body += Environment.NewLine + "Bill No: " + billNo;
            string attachment = reportName == "" ? "" : Path.Combine(PageBase.Imagepath, reportName);
            string result = MailSender.SendMail(mailTo, text, setting["EmailCC"].ToString(), body, attachment, setting["EmailId"].ToString(), setting["Password"].ToString(), setting["SmtpHost"].ToString(), Convert.ToInt32(setting["SmtpPort"]));
            if (result != "Successfully")
            {
                write_Log("Email_MSG", "1", "***Error Found******" + dpetName + " to " + mailTo + ": " + result + "******Error Found***");
                return;
            }
            using (SqlConnection con = new SqlConnection(getConnection()))
            using (SqlCommand cmd = new SqlCommand("INSERT INTO Email_MSG_Log (BranchId,DeptId,SubDeptId,MsgType,DpetName,EmailTo,MSGText,RefId,BookingNo,BillNo,ReportName,NightAuditDate,SendDate) VALUES (@BranchId,@DeptId,@SubDeptId,@MsgType,@DpetName,@EmailTo,@MSGText,@RefId,@BookingNo,@BillNo,@ReportName,@NightAuditDate,GETDATE())", con))
            {
                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                cmd.Parameters.AddWithValue("@DeptId", deptId);
                cmd.Parameters.AddWithValue("@SubDeptId", subDeptId);
                cmd.Parameters.AddWithValue("@MsgType", msgType);
                cmd.Parameters.AddWithValue("@DpetName", dpetName);
                cmd.Parameters.AddWithValue("@EmailTo", mailTo);
                cmd.Parameters.AddWithValue("@MSGText", text);
                cmd.Parameters.AddWithValue("@RefId", id);
                cmd.Parameters.AddWithValue("@BookingNo", bookingNo);
                cmd.Parameters.AddWithValue("@BillNo", billNo);
                cmd.Parameters.AddWithValue("@ReportName", reportName);
                cmd.Parameters.AddWithValue("@NightAuditDate", PageBase.NightAuditDate);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}

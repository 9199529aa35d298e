/*
 * Runs as a Windows service. When it is constructed, it picks the lowest-numbered active branch
 * from BranchRegistration and reads, through the shared cn connection, that branch's property
 * code, booking URL, branch row joined with its location rows, image path, business date and
 * upload flag into static PageBase members. OnStart calls ServerUploadStart when that flag is 1
 * and builds three timers through GeneralTimer, each running one job on a common interval taken
 * from the application settings. Stop and pause switch the upload off (when the flag is 1) and
 * disable those three timers; continue switches both back on without rebuilding anything. Beyond
 * that, the class declares a long run of per-table fields: one timer starting null and two strings
 * starting empty for each name.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data.OleDb;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.Security;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// All branch lookups run at construction, so the PageBase values exist before OnStart.
        /// Every query after the first filters on PageBase.BranchId, so that assignment must stay
        /// first. Only the DBSynchro read is wrapped in try/catch. An exception from any other step
        /// here leaves the constructor, and no service object is created.
        /// </summary>
        public Service1()
        {
            // InitializeComponent sets CanStop and CanPauseAndContinue to true and names the
            // service. Without CanPauseAndContinue, the service controller would not route pause
            // and continue requests to OnPause and OnContinue below.
            InitializeComponent();
            // Takes the lowest BranchId among rows with Status=1. For example, with active
            // branches 7 and 3, the ORDER BY puts 3 first and TOP 1 keeps it. SelectScalar's
            // result is used as a string in this class. Convert.ToInt32 on a string throws
            // FormatException when the text is not an integer, empty text included, and nothing
            // around this line catches it.
            PageBase.BranchId = Convert.ToInt32(cn.SelectScalar("SELECT top 1 BranchId FROM BranchRegistration WHERE Status=1 Order by BranchId"));
            // PropertyCode and BookingUrl are read separately but with the same Status=1 and
            // BranchId filter as the query above, so they always come from the branch chosen there.
            PageBase.PropertyCode = cn.SelectScalar("SELECT PropertyCode FROM BranchRegistration WHERE Status=1 AND BranchId=" + PageBase.BranchId);
            PageBase.BookingUrl = cn.SelectScalar("SELECT BookingUrl FROM BranchRegistration WHERE Status=1 AND BranchId=" + PageBase.BranchId);
            // Inner joins link BranchCountry, BranchState and BranchCity to MasterLevel1,
            // MasterLevel2 and MasterLevel3 through CommonId, CommonId1 and CommonId2. If any of
            // the three codes has no matching row, the join drops the branch and dtBranch holds no
            // rows. Unlike the two scalar lookups above, this query does not filter on Status.
            PageBase.dtBranch = cn.getValues("Select * FROM BranchRegistration br JOIN MasterLevel1 Ml1 On br.BranchCountry=ml1.CommonId JOIN MasterLevel2 Ml2 On br.BranchState=ml2.CommonId1 JOIN MasterLevel3 ml3 on br.BranchCity=ml3.CommonId2 WHERE br.BranchId=" + PageBase.BranchId);
            // Unlike the PropertyCode and BookingUrl lookups, this one does not filter on Status.
            // It only needs a row in ImagePathSetting for the chosen branch.
            PageBase.Imagepath = cn.SelectScalar("SELECT ImagePath FROM ImagePathSetting WHERE BranchId=" + PageBase.BranchId);
            // Replaces every carriage-return character in the path with a single backslash
            // character. For example, the three characters a, carriage return, b become a\b.
            // Replace is an instance call on the string, so a null Imagepath would throw
            // NullReferenceException here; an empty string passes through unchanged.
            PageBase.Imagepath = PageBase.Imagepath.Replace("\r", "\\");
            // Has to run after BranchId is assigned, because its NightAudit query filters on
            // PageBase.BranchId. The same method runs again at the start of every timer3 tick, so
            // the business date set here is only the first value.
            _CommonVariable();
            // This is the only guarded lookup in the constructor. A missing setting row, a failing
            // query and a non-numeric Val1 all end with DBSynchro at 0. Convert.ToInt32 of a null
            // string returns 0, while empty or non-numeric text throws into the catch. The upload
            // then stays off rather than stopping construction.
            try
            {
                // Reads Val1 of the MasterSetting row with Type 133 for this branch. For example,
                // "1" gives 1 and switches the upload calls on. "0" or "2" leave them off, because
                // the later checks test only for the value 1. "yes" throws FormatException and
                // reaches the catch.
                PageBase.DBSynchro = Convert.ToInt32(cn.SelectScalar("SELECT Val1 FROM MasterSetting WHERE Type=133 AND BranchId=" + PageBase.BranchId));
            }
            catch
            {
                // The bare catch takes every exception type, connection errors included, and
                // treats them all as the value 0, which means upload off.
                PageBase.DBSynchro = 0;
            }
            // In this class DBSynchro is assigned only in this constructor. The same value
            // therefore decides ServerUpload here, ServerUploadStart in OnStart and OnContinue,
            // and ServerUploadStop in OnStop. ServerUpload runs here once per construction, before
            // OnStart is called.
            if (PageBase.DBSynchro == 1)
                ServerUpload();
        }

        /// <summary>
        /// Holds the timer that GeneralTimer builds in OnStart to run insert_Delivery_Resv. The
        /// field stays null until OnStart assigns it, and GeneralTimersEnabled reads it directly.
        /// </summary>
        private System.Timers.Timer timer1 = null;
        /// <summary>
        /// Runs AdvanceBookingAmount on the same interval as timer1 but on its own timer object.
        /// The two jobs are scheduled independently and can run at the same moment on different
        /// thread-pool threads, both using the one cn connection.
        /// </summary>
        private System.Timers.Timer timer2 = null;
        /// <summary>
        /// Runs _CommonVariable and then Send_Email_Msg on each tick. The email job therefore sees
        /// a NightAuditDate reloaded in that same tick, not the value loaded at construction.
        /// </summary>
        private System.Timers.Timer timer3 = null;
        private System.Timers.Timer timer5 = null;

        /// <summary>
        /// Sets the business date from the branch's latest night audit; today's date when the
        /// branch has none yet.
        /// </summary>
        private void _CommonVariable()
        {
            // This is the only parameterised query in the class: BranchId is passed as @BranchId
            // instead of being concatenated into the text. ORDER BY NightAuditDate DESC with TOP 1
            // keeps the latest audit. For example, with audits dated the 3rd and 4th of a month,
            // it returns the 4th.
            string auditDate = cn.SelectScalar("SELECT TOP 1 NightAuditDate FROM NightAudit WHERE BranchId=@BranchId ORDER BY NightAuditDate DESC", new System.Data.SqlClient.SqlParameter("@BranchId", PageBase.BranchId));
            // An empty result selects DateTime.Today, the current local date at midnight.
            // Otherwise Convert.ToDateTime parses the text using the current culture and throws
            // FormatException if it cannot. In the constructor, that exception ends construction.
            // Under timer3, it is logged as a Send_Email_Msg failure and the email call is skipped
            // for that tick.
            PageBase.NightAuditDate = auditDate == "" ? DateTime.Today : Convert.ToDateTime(auditDate);
        }

        /// <summary>
        /// The start arguments are not read. OnStart relies on the constructor having already
        /// filled PageBase, and it calls ServerUploadStart before any of the three timers exists.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (PageBase.DBSynchro == 1)
                ServerUploadStart();
            double interval = Convert.ToDouble(System.Configuration.ConfigurationManager.AppSettings["GeneralTimerInterval"]);
            // The second argument is only the name written to the log when the job throws. It does
            // not have to match the method name, although in all three calls here it does.
            timer1 = GeneralTimer(interval, "insert_Delivery_Resv", insert_Delivery_Resv);
            timer2 = GeneralTimer(interval, "AdvanceBookingAmount", AdvanceBookingAmount);
            // The anonymous delegate wraps both calls into the single Action that GeneralTimer
            // accepts. Both calls run on the same thread-pool thread inside one try/catch, one
            // after the other.
            timer3 = GeneralTimer(interval, "Send_Email_Msg", delegate { _CommonVariable(); Send_Email_Msg(); });
        }

        /// <summary>
        /// Uses the same order as OnStart: the upload is handled first, then the three job timers.
        /// The timers are only disabled, not disposed, so OnContinue can enable the same objects
        /// again.
        /// </summary>
        protected override void OnStop()
        {
            if (PageBase.DBSynchro == 1)
                ServerUploadStop();
            // Setting Enabled to false stops further Elapsed events. It does not interrupt a job
            // that is already running on a thread-pool thread.
            GeneralTimersEnabled(false);
        }

        protected override void OnPause()
        {
            // Pausing reuses OnStop in full, including ServerUploadStop when DBSynchro is 1. Any
            // change made to OnStop therefore changes pause behaviour as well.
            OnStop();
        }

        protected override void OnContinue()
        {
            // Mirrors OnStop: the upload restarts before the timers. The timers keep the interval
            // read in OnStart, because nothing here rebuilds them or reads the setting again.
            if (PageBase.DBSynchro == 1)
                ServerUploadStart();
            // Re-enabling restarts each timer's countdown from zero. Each job next runs one full
            // interval after continue, not immediately.
            GeneralTimersEnabled(true);
        }

        /// <summary>
        /// A general job's timer: like the table timers it is off while its job runs, and a failure
        /// is logged under the job's name with code "5".
        /// </summary>
        private System.Timers.Timer GeneralTimer(double interval, string name, Action job)
        {
            // The interval is in milliseconds. AutoReset keeps its default of true, so without the
            // Enabled switching in the handler the timer would keep firing on schedule while an
            // earlier run was still busy.
            System.Timers.Timer timer = new System.Timers.Timer(interval);
            // The handler captures timer, name and job, so each timer built here carries its own
            // job and log name. No SynchronizingObject is set, so the handler runs on a
            // thread-pool thread.
            timer.Elapsed += delegate
            {
                try
                {
                    // Disabling first means the next interval is counted from the end of the job.
                    // For example, with a 60000 ms interval and a job that takes 20000 ms,
                    // successive starts fall about 80 seconds apart instead of 60.
                    timer.Enabled = false;
                    job();
                }
                catch (Exception ex)
                {
                    // The catch keeps the exception inside the handler. cn.write_Log receives the
                    // job's name, the code "5" and the full exception text between two marker
                    // strings.
                    cn.write_Log(name, "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                }
                // Sits after the try/catch, so the timer is switched back on after a normal return
                // and after a logged failure alike.
                timer.Enabled = true;
            };
            // Enabling here starts the first countdown, so the first run happens one interval
            // after OnStart, not at once.
            timer.Enabled = true;
            // The caller stores the returned timer in timer1, timer2 or timer3, which is how
            // GeneralTimersEnabled reaches it later.
            return timer;
        }

        /// <summary>
        /// Applies one Enabled value to timer1, timer2 and timer3 in that order. OnStop passes
        /// false, and OnContinue passes true.
        /// </summary>
        private void GeneralTimersEnabled(bool enabled)
        {
            // The array is built on each call from the current field values. A field that is still
            // null, because OnStart has not run, makes the Enabled assignment throw
            // NullReferenceException.
            foreach (System.Timers.Timer timer in new[] { timer1, timer2, timer3 })
                timer.Enabled = enabled;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this connection already exists
        /// when the constructor's first query uses it. Turning it into a field assigned inside the
        /// constructor would require creating it before that query.
        /// </summary>
        Connection cn = new Connection();
        #region
        /// <summary>
        /// Each region from here to the end of the class holds three fields: a System.Timers.Timer
        /// named tmr plus a table name, and two strings named str plus the same name with the
        /// suffix 1 or 2. None of these fields appears in the constructor, OnStart, OnStop,
        /// OnPause, OnContinue or GeneralTimersEnabled.
        /// </summary>
        private System.Timers.Timer tmrAgentMaster = null;
        /// <summary>
        /// Starts as an empty string rather than null. Code that compares or concatenates it before
        /// its first assignment gets "" instead of a NullReferenceException. The same holds for
        /// every str field below.
        /// </summary>
        private string strAgentMaster1 = "";
        private string strAgentMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Bill = null;
        private string strBanquet_Bill1 = "";
        private string strBanquet_Bill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Bill_Transaction = null;
        private string strBanquet_Bill_Transaction1 = "";
        private string strBanquet_Bill_Transaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Bill_TransactionLog = null;
        private string strBanquet_Bill_TransactionLog1 = "";
        private string strBanquet_Bill_TransactionLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_BillLog = null;
        private string strBanquet_BillLog1 = "";
        private string strBanquet_BillLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Booking = null;
        private string strBanquet_Booking1 = "";
        private string strBanquet_Booking2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_BookingLog = null;
        private string strBanquet_BookingLog1 = "";
        private string strBanquet_BookingLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Instructions = null;
        private string strBanquet_Instructions1 = "";
        private string strBanquet_Instructions2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_OrderMaster = null;
        private string strBanquet_OrderMaster1 = "";
        private string strBanquet_OrderMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_OrderMasterLog = null;
        private string strBanquet_OrderMasterLog1 = "";
        private string strBanquet_OrderMasterLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Req = null;
        private string strBanquet_Req1 = "";
        private string strBanquet_Req2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_ReqLog = null;
        private string strBanquet_ReqLog1 = "";
        private string strBanquet_ReqLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Sale = null;
        private string strBanquet_Sale1 = "";
        private string strBanquet_Sale2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_Transaction = null;
        private string strBanquet_Transaction1 = "";
        private string strBanquet_Transaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquet_TransactionLog = null;
        private string strBanquet_TransactionLog1 = "";
        private string strBanquet_TransactionLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquetMenuSelection = null;
        private string strBanquetMenuSelection1 = "";
        private string strBanquetMenuSelection2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquetSessionSetting = null;
        private string strBanquetSessionSetting1 = "";
        private string strBanquetSessionSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBanquetVendorRate = null;
        private string strBanquetVendorRate1 = "";
        private string strBanquetVendorRate2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBillingDetails = null;
        private string strBillingDetails1 = "";
        private string strBillingDetails2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBillingService = null;
        private string strBillingService1 = "";
        private string strBillingService2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBillingServiceBill = null;
        private string strBillingServiceBill1 = "";
        private string strBillingServiceBill2 = "";
        #endregion

        #region
        /// <summary>
        /// BillingService and BillingServices, with their Bill variants, are four distinct field
        /// sets whose names differ by one letter or one word. Match the exact name when editing any
        /// of them.
        /// </summary>
        private System.Timers.Timer tmrBillingServices = null;
        private string strBillingServices1 = "";
        private string strBillingServices2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrBillingServicesBill = null;
        private string strBillingServicesBill1 = "";
        private string strBillingServicesBill2 = "";
        #endregion

        #region
        /// <summary>
        /// Separate from the constructor's BranchRegistration reads. Those queries go straight
        /// through cn and do not touch this timer or its two strings.
        /// </summary>
        private System.Timers.Timer tmrBranchRegistration = null;
        private string strBranchRegistration1 = "";
        private string strBranchRegistration2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrCancelBSK = null;
        private string strCancelBSK1 = "";
        private string strCancelBSK2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrCategoryMaster = null;
        private string strCategoryMaster1 = "";
        private string strCategoryMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrCheckOut = null;
        private string strCheckOut1 = "";
        private string strCheckOut2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrCheckOutLog = null;
        private string strCheckOutLog1 = "";
        private string strCheckOutLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrcommonId_Master = null;
        private string strcommonId_Master1 = "";
        private string strcommonId_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrCompanyInfo = null;
        private string strCompanyInfo1 = "";
        private string strCompanyInfo2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDeliveryOrderMaster = null;
        private string strDeliveryOrderMaster1 = "";
        private string strDeliveryOrderMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDepartment_Varification_Report = null;
        private string strDepartment_Varification_Report1 = "";
        private string strDepartment_Varification_Report2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDepartmentIndentGenerate = null;
        private string strDepartmentIndentGenerate1 = "";
        private string strDepartmentIndentGenerate2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDepartmentIndentGenerateTrans = null;
        private string strDepartmentIndentGenerateTrans1 = "";
        private string strDepartmentIndentGenerateTrans2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDepartmentMaster = null;
        private string strDepartmentMaster1 = "";
        private string strDepartmentMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDepartmentTaxsetting = null;
        private string strDepartmentTaxsetting1 = "";
        private string strDepartmentTaxsetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDept_AddLossDamage = null;
        private string strDept_AddLossDamage1 = "";
        private string strDept_AddLossDamage2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDeptOpeningStock = null;
        private string strDeptOpeningStock1 = "";
        private string strDeptOpeningStock2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrDocumentReportSetting = null;
        private string strDocumentReportSetting1 = "";
        private string strDocumentReportSetting2 = "";
        #endregion

        #region
        /// <summary>
        /// Send_Email_Msg is scheduled by timer3 in OnStart, not by this timer. The two are
        /// separate objects, and disabling timer3 leaves this field as it is.
        /// </summary>
        private System.Timers.Timer tmrEmail_MSG = null;
        private string strEmail_MSG1 = "";
        private string strEmail_MSG2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrEmail_MSG_Log = null;
        private string strEmail_MSG_Log1 = "";
        private string strEmail_MSG_Log2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrEmailSettingMaster = null;
        private string strEmailSettingMaster1 = "";
        private string strEmailSettingMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrFinancialYearMaster = null;
        private string strFinancialYearMaster1 = "";
        private string strFinancialYearMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrFnBOfferSettingItem = null;
        private string strFnBOfferSettingItem1 = "";
        private string strFnBOfferSettingItem2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrFnBOfferSettingItemOffer = null;
        private string strFnBOfferSettingItemOffer1 = "";
        private string strFnBOfferSettingItemOffer2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrFnbSessionSetting = null;
        private string strFnbSessionSetting1 = "";
        private string strFnbSessionSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrGuest_Master = null;
        private string strGuest_Master1 = "";
        private string strGuest_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrGuest_MasterAdv = null;
        private string strGuest_MasterAdv1 = "";
        private string strGuest_MasterAdv2 = "";
        #endregion

        #region
        /// <summary>
        /// GuestMaster, without an underscore, is a different name from Guest_Master and
        /// Guest_MasterAdv above. Each has its own timer and string pair.
        /// </summary>
        private System.Timers.Timer tmrGuestMaster = null;
        private string strGuestMaster1 = "";
        private string strGuestMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrGuestMasterLnk = null;
        private string strGuestMasterLnk1 = "";
        private string strGuestMasterLnk2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrGuestMasterReservation = null;
        private string strGuestMasterReservation1 = "";
        private string strGuestMasterReservation2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrGuestServicesStatus = null;
        private string strGuestServicesStatus1 = "";
        private string strGuestServicesStatus2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrHouseKeeping = null;
        private string strHouseKeeping1 = "";
        private string strHouseKeeping2 = "";
        #endregion

        #region
        /// <summary>
        /// The constructor reads ImagePath from the ImagePathSetting table directly through cn.
        /// This field plays no part in that read.
        /// </summary>
        private System.Timers.Timer tmrImagePathSetting = null;
        private string strImagePathSetting1 = "";
        private string strImagePathSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrissue_laundry_rateDefine = null;
        private string strissue_laundry_rateDefine1 = "";
        private string strissue_laundry_rateDefine2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMaster = null;
        private string strIssueMaster1 = "";
        private string strIssueMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMaster_Laundary = null;
        private string strIssueMaster_Laundary1 = "";
        private string strIssueMaster_Laundary2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMaster_Maintainance = null;
        private string strIssueMaster_Maintainance1 = "";
        private string strIssueMaster_Maintainance2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMasterReturn = null;
        private string strIssueMasterReturn1 = "";
        private string strIssueMasterReturn2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMasterTransction = null;
        private string strIssueMasterTransction1 = "";
        private string strIssueMasterTransction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMasterTransction_Laundary = null;
        private string strIssueMasterTransction_Laundary1 = "";
        private string strIssueMasterTransction_Laundary2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueMasterTransction_Maintainance = null;
        private string strIssueMasterTransction_Maintainance1 = "";
        private string strIssueMasterTransction_Maintainance2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueSetting = null;
        private string strIssueSetting1 = "";
        private string strIssueSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrIssueTransctionReturn = null;
        private string strIssueTransctionReturn1 = "";
        private string strIssueTransctionReturn2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrItemCategoryMaster = null;
        private string strItemCategoryMaster1 = "";
        private string strItemCategoryMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrItemCategorySetting = null;
        private string strItemCategorySetting1 = "";
        private string strItemCategorySetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrItemLedgerHeadLinking = null;
        private string strItemLedgerHeadLinking1 = "";
        private string strItemLedgerHeadLinking2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrItemManualConsumtion = null;
        private string strItemManualConsumtion1 = "";
        private string strItemManualConsumtion2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrItemPrepareSale_Receving = null;
        private string strItemPrepareSale_Receving1 = "";
        private string strItemPrepareSale_Receving2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrKotPrinterSetting = null;
        private string strKotPrinterSetting1 = "";
        private string strKotPrinterSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrLogInlog = null;
        private string strLogInlog1 = "";
        private string strLogInlog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrLogInMaster = null;
        private string strLogInMaster1 = "";
        private string strLogInMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMaintainanceItemConsumption = null;
        private string strMaintainanceItemConsumption1 = "";
        private string strMaintainanceItemConsumption2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMasterCommonCode = null;
        private string strMasterCommonCode1 = "";
        private string strMasterCommonCode2 = "";
        #endregion

        #region
        /// <summary>
        /// tmrMasterLevel and tmrMasterLevel0 are separate from tmrMasterLevel1 to tmrMasterLevel3.
        /// Those three carry the names of the tables the constructor joins into dtBranch, but the
        /// join itself does not use them.
        /// </summary>
        private System.Timers.Timer tmrMasterLevel = null;
        private string strMasterLevel1 = "";
        private string strMasterLevel2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMasterLevel0 = null;
        private string strMasterLevel01 = "";
        private string strMasterLevel02 = "";
        #endregion

        #region
        /// <summary>
        /// The suffixes are appended to the full table name. strMasterLevel11 and strMasterLevel12
        /// belong to tmrMasterLevel1, just as strMasterLevel01 and strMasterLevel02 belong to
        /// tmrMasterLevel0 and strMasterLevel21 and strMasterLevel22 to tmrMasterLevel2.
        /// </summary>
        private System.Timers.Timer tmrMasterLevel1 = null;
        private string strMasterLevel11 = "";
        private string strMasterLevel12 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMasterLevel2 = null;
        private string strMasterLevel21 = "";
        private string strMasterLevel22 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMasterLevel3 = null;
        private string strMasterLevel31 = "";
        private string strMasterLevel32 = "";
        #endregion

        #region
        /// <summary>
        /// Shares its name with the MasterSetting table the constructor reads DBSynchro from. That
        /// read goes through cn and does not use this timer or its strings.
        /// </summary>
        private System.Timers.Timer tmrMasterSetting = null;
        private string strMasterSetting1 = "";
        private string strMasterSetting2 = "";
        #endregion

        #region
        /// <summary>
        /// MasterSettings, with a trailing s, is a different name from MasterSetting just above.
        /// Each has its own timer and string pair.
        /// </summary>
        private System.Timers.Timer tmrMasterSettings = null;
        private string strMasterSettings1 = "";
        private string strMasterSettings2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_Followup = null;
        private string strMembership_Followup1 = "";
        private string strMembership_Followup2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_Query = null;
        private string strMembership_Query1 = "";
        private string strMembership_Query2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_Query_Service = null;
        private string strMembership_Query_Service1 = "";
        private string strMembership_Query_Service2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_Query_Service_Delete = null;
        private string strMembership_Query_Service_Delete1 = "";
        private string strMembership_Query_Service_Delete2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_Query_Service_Details = null;
        private string strMembership_Query_Service_Details1 = "";
        private string strMembership_Query_Service_Details2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMembership_QueryRemark = null;
        private string strMembership_QueryRemark1 = "";
        private string strMembership_QueryRemark2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItem_Group_Master = null;
        private string strMenuItem_Group_Master1 = "";
        private string strMenuItem_Group_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItem_Group_Setting = null;
        private string strMenuItem_Group_Setting1 = "";
        private string strMenuItem_Group_Setting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemMaster = null;
        private string strMenuItemMaster1 = "";
        private string strMenuItemMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemMasterLog = null;
        private string strMenuItemMasterLog1 = "";
        private string strMenuItemMasterLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuitemMasterRateLog = null;
        private string strMenuitemMasterRateLog1 = "";
        private string strMenuitemMasterRateLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemRateLog = null;
        private string strMenuItemRateLog1 = "";
        private string strMenuItemRateLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemSetting = null;
        private string strMenuItemSetting1 = "";
        private string strMenuItemSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemSetting_Laundry = null;
        private string strMenuItemSetting_Laundry1 = "";
        private string strMenuItemSetting_Laundry2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemSettingLog = null;
        private string strMenuItemSettingLog1 = "";
        private string strMenuItemSettingLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemSettingUpdate = null;
        private string strMenuItemSettingUpdate1 = "";
        private string strMenuItemSettingUpdate2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemsGroupSetting = null;
        private string strMenuItemsGroupSetting1 = "";
        private string strMenuItemsGroupSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuItemType = null;
        private string strMenuItemType1 = "";
        private string strMenuItemType2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuLevel = null;
        private string strMenuLevel1 = "";
        private string strMenuLevel2 = "";
        #endregion

        #region
        /// <summary>
        /// strMenuLevel21 and strMenuLevel22 are MenuLevel2's first and second strings, formed by
        /// appending 1 or 2 to the name, like the MasterLevel fields.
        /// </summary>
        private System.Timers.Timer tmrMenuLevel2 = null;
        private string strMenuLevel21 = "";
        private string strMenuLevel22 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMenuLevel3 = null;
        private string strMenuLevel31 = "";
        private string strMenuLevel32 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMMS_AddLossDamage = null;
        private string strMMS_AddLossDamage1 = "";
        private string strMMS_AddLossDamage2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrMobile_MSG = null;
        private string strMobile_MSG1 = "";
        private string strMobile_MSG2 = "";

        #endregion

        #region
        private System.Timers.Timer tmrMobile_MSG_Log = null;
        private string strMobile_MSG_Log1 = "";
        private string strMobile_MSG_Log2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrNCDepartmentMaster = null;
        private string strNCDepartmentMaster1 = "";
        private string strNCDepartmentMaster2 = "";
        #endregion

        #region
        /// <summary>
        /// _CommonVariable queries the NightAudit table through cn and does not use this timer or
        /// its strings. NightAuditCancel below is a separate field set.
        /// </summary>
        private System.Timers.Timer tmrNightAudit = null;
        private string strNightAudit1 = "";
        private string strNightAudit2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrNightAuditCancel = null;
        private string strNightAuditCancel1 = "";
        private string strNightAuditCancel2 = "";

        #endregion

        #region
        private System.Timers.Timer tmrOrderMaster = null;
        private string strOrderMaster1 = "";
        private string strOrderMaster2 = "";

        #endregion

        #region
        private System.Timers.Timer tmrOrderMasterBill = null;
        private string strOrderMasterBill1 = "";
        private string strOrderMasterBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderMasterLog = null;
        private string strOrderMasterLog1 = "";
        private string strOrderMasterLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderMasterReturn = null;
        private string strOrderMasterReturn1 = "";
        private string strOrderMasterReturn2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderTransaction = null;
        private string strOrderTransaction1 = "";
        private string strOrderTransaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderTransactionBill = null;
        private string strOrderTransactionBill1 = "";
        private string strOrderTransactionBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderTransactionCopy = null;
        private string strOrderTransactionCopy1 = "";
        private string strOrderTransactionCopy2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderTransactionLog = null;
        private string strOrderTransactionLog1 = "";
        private string strOrderTransactionLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOrderTransactionReturn = null;
        private string strOrderTransactionReturn1 = "";
        private string strOrderTransactionReturn2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOther_Services_Client = null;
        private string strOther_Services_Client1 = "";
        private string strOther_Services_Client2 = "";

        #endregion

        #region
        private System.Timers.Timer tmrOther_Services_ClientAdv = null;
        private string strOther_Services_ClientAdv1 = "";
        private string strOther_Services_ClientAdv2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOther_Services_ClientBill = null;
        private string strOther_Services_ClientBill1 = "";
        private string strOther_Services_ClientBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOther_Services_Master = null;
        private string strOther_Services_Master1 = "";
        private string strOther_Services_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOutletMaster = null;
        private string strOutletMaster1 = "";
        private string strOutletMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrOutletMasterBill = null;
        private string strOutletMasterBill1 = "";
        private string strOutletMasterBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPo_Instruction_Details = null;
        private string strPo_Instruction_Details1 = "";
        private string strPo_Instruction_Details2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPrinterBSK = null;
        private string strPrinterBSK1 = "";
        private string strPrinterBSK2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPrinterMaster = null;
        private string strPrinterMaster1 = "";
        private string strPrinterMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchase = null;
        private string strPurchase1 = "";
        private string strPurchase2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchase_DetailsItem = null;
        private string strPurchase_DetailsItem1 = "";
        private string strPurchase_DetailsItem2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchase_DetailsItem_LOG = null;
        private string strPurchase_DetailsItem_LOG1 = "";
        private string strPurchase_DetailsItem_LOG2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchase_LOG = null;
        private string strPurchase_LOG1 = "";
        private string strPurchase_LOG2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseOrder = null;
        private string strPurchaseOrder1 = "";
        private string strPurchaseOrder2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseOrderTrans = null;
        private string strPurchaseOrderTrans1 = "";
        private string strPurchaseOrderTrans2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseReturn = null;
        private string strPurchaseReturn1 = "";
        private string strPurchaseReturn2 = "";

        #endregion

        #region
        private System.Timers.Timer tmrPurchaseReturn_Items = null;
        private string strPurchaseReturn_Items1 = "";
        private string strPurchaseReturn_Items2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseReturn_ItemsLog = null;
        private string strPurchaseReturn_ItemsLog1 = "";
        private string strPurchaseReturn_ItemsLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseReturnLog = null;
        private string strPurchaseReturnLog1 = "";
        private string strPurchaseReturnLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrPurchaseTransaction = null;
        private string strPurchaseTransaction1 = "";
        private string strPurchaseTransaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrQueryText = null;
        private string strQueryText1 = "";
        private string strQueryText2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrReceptionMaster = null;
        private string strReceptionMaster1 = "";
        private string strReceptionMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrReceptionSetting = null;
        private string strReceptionSetting1 = "";
        private string strReceptionSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRecipe_ItemStockRateSetting = null;
        private string strRecipe_ItemStockRateSetting1 = "";
        private string strRecipe_ItemStockRateSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrReminderMaster = null;
        private string strReminderMaster1 = "";
        private string strReminderMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRequirementDepartment = null;
        private string strRequirementDepartment1 = "";
        private string strRequirementDepartment2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRequirementDepartmentTrans = null;
        private string strRequirementDepartmentTrans1 = "";
        private string strRequirementDepartmentTrans2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoom_Linked = null;
        private string strRoom_Linked1 = "";
        private string strRoom_Linked2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoom_Linked_Booking = null;
        private string strRoom_Linked_Booking1 = "";
        private string strRoom_Linked_Booking2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomBookingMaster = null;
        private string strRoomBookingMaster1 = "";
        private string strRoomBookingMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomCategoryMaster = null;
        private string strRoomCategoryMaster1 = "";
        private string strRoomCategoryMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMaster = null;
        private string strRoomDailyMaster1 = "";
        private string strRoomDailyMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMasterBill = null;
        private string strRoomDailyMasterBill1 = "";
        private string strRoomDailyMasterBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMasterLnk = null;
        private string strRoomDailyMasterLnk1 = "";
        private string strRoomDailyMasterLnk2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMasterLog = null;
        private string strRoomDailyMasterLog1 = "";
        private string strRoomDailyMasterLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMasterLog_delete = null;
        private string strRoomDailyMasterLog_delete1 = "";
        private string strRoomDailyMasterLog_delete2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomDailyMasterReservation = null;
        private string strRoomDailyMasterReservation1 = "";
        private string strRoomDailyMasterReservation2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomNoMaster = null;
        private string strRoomNoMaster1 = "";
        private string strRoomNoMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomPlanTypeMaster = null;
        private string strRoomPlanTypeMaster1 = "";
        private string strRoomPlanTypeMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomShift = null;
        private string strRoomShift1 = "";
        private string strRoomShift2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomTariffMaster = null;
        private string strRoomTariffMaster1 = "";
        private string strRoomTariffMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrRoomTypeMaster = null;
        private string strRoomTypeMaster1 = "";
        private string strRoomTypeMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSerialNoCR = null;
        private string strSerialNoCR1 = "";
        private string strSerialNoCR2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSerialNoSetting = null;
        private string strSerialNoSetting1 = "";
        private string strSerialNoSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrService_Booking_Master = null;
        private string strService_Booking_Master1 = "";
        private string strService_Booking_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrService_Booking_MasterBill = null;
        private string strService_Booking_MasterBill1 = "";
        private string strService_Booking_MasterBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrService_Booking_Transaction = null;
        private string strService_Booking_Transaction1 = "";
        private string strService_Booking_Transaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrService_Booking_TransactionBill = null;
        private string strService_Booking_TransactionBill1 = "";
        private string strService_Booking_TransactionBill2 = "";
        #endregion

        #region
        /// <summary>
        /// Services_Booking_Master and the other Services_ fields below differ from the
        /// Service_Booking_ fields above only by one letter. They are distinct fields, each with
        /// its own timer and strings.
        /// </summary>
        private System.Timers.Timer tmrServices_Booking_Master = null;
        private string strServices_Booking_Master1 = "";
        private string strServices_Booking_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrServices_Booking_MasterBill = null;
        private string strServices_Booking_MasterBill1 = "";
        private string strServices_Booking_MasterBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrServices_Booking_Transaction = null;
        private string strServices_Booking_Transaction1 = "";
        private string strServices_Booking_Transaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrServices_Booking_TransactionBill = null;
        private string strServices_Booking_TransactionBill1 = "";
        private string strServices_Booking_TransactionBill2 = "";
        #endregion 

        #region
        private System.Timers.Timer tmrServices_Master = null;
        private string strServices_Master1 = "";
        private string strServices_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrServices_Transaction = null;
        private string strServices_Transaction1 = "";
        private string strServices_Transaction2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSettlementDepartment = null;
        private string strSettlementDepartment1 = "";
        private string strSettlementDepartment2 = "";
        #endregion

        #region
        /// <summary>
        /// strSettlementDepartment21 and strSettlementDepartment22 are SettlementDepartment2's
        /// first and second strings, not fields of a table named SettlementDepartment21.
        /// </summary>
        private System.Timers.Timer tmrSettlementDepartment2 = null;
        private string strSettlementDepartment21 = "";
        private string strSettlementDepartment22 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSettlementDepartment2Log = null;
        private string strSettlementDepartment2Log1 = "";
        private string strSettlementDepartment2Log2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSettlementDepartmentBill = null;
        private string strSettlementDepartmentBill1 = "";
        private string strSettlementDepartmentBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSettlementDepartmentLog = null;
        private string strSettlementDepartmentLog1 = "";
        private string strSettlementDepartmentLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSMSSettingMaster = null;
        private string strSMSSettingMaster1 = "";
        private string strSMSSettingMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrStockItemMaster = null;
        private string strStockItemMaster1 = "";
        private string strStockItemMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSubCategoryMaster = null;
        private string strSubCategoryMaster1 = "";
        private string strSubCategoryMaster2 = "";
        #endregion
        #region
        private System.Timers.Timer tmrSubUnitMaster = null;
        private string strSubUnitMaster1 = "";
        private string strSubUnitMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrSupplier_Item_Setting = null;
        private string strSupplier_Item_Setting1 = "";
        private string strSupplier_Item_Setting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTable_Master = null;
        private string strTable_Master1 = "";
        private string strTable_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTableAccess = null;
        private string strTableAccess1 = "";
        private string strTableAccess2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTaxationDepartment = null;
        private string strTaxationDepartment1 = "";
        private string strTaxationDepartment2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTaxationDepartmentBill = null;
        private string strTaxationDepartmentBill1 = "";
        private string strTaxationDepartmentBill2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTaxLogMaster = null;
        private string strTaxLogMaster1 = "";
        private string strTaxLogMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTaxLogTrans = null;
        private string strTaxLogTrans1 = "";
        private string strTaxLogTrans2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTaxMaster = null;
        private string strTaxMaster1 = "";
        private string strTaxMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTBL_DiscountUserRights = null;
        private string strTBL_DiscountUserRights1 = "";
        private string strTBL_DiscountUserRights2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_HouseKeeping_Consumption = null;
        private string strtbl_HouseKeeping_Consumption1 = "";
        private string strtbl_HouseKeeping_Consumption2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_item_barcode_master = null;
        private string strtbl_item_barcode_master1 = "";
        private string strtbl_item_barcode_master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTbl_Item_Westage_master = null;
        private string strTbl_Item_Westage_master1 = "";
        private string strTbl_Item_Westage_master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_lost_found_item = null;
        private string strtbl_lost_found_item1 = "";
        private string strtbl_lost_found_item2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTBL_Physical_Stock_Varification = null;
        private string strTBL_Physical_Stock_Varification1 = "";
        private string strTBL_Physical_Stock_Varification2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_primaryGroup_heads = null;
        private string strtbl_primaryGroup_heads1 = "";
        private string strtbl_primaryGroup_heads2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTBL_Recipe_Consumption = null;
        private string strTBL_Recipe_Consumption1 = "";
        private string strTBL_Recipe_Consumption2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_recipe_items_master = null;
        private string strtbl_recipe_items_master1 = "";
        private string strtbl_recipe_items_master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_recipe_items_master_log = null;
        private string strtbl_recipe_items_master_log1 = "";
        private string strtbl_recipe_items_master_log2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_recipe_items_master_Report = null;
        private string strtbl_recipe_items_master_Report1 = "";
        private string strtbl_recipe_items_master_Report2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_recipe_master = null;
        private string strtbl_recipe_master1 = "";
        private string strtbl_recipe_master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_recipe_master_Log = null;
        private string strtbl_recipe_master_Log1 = "";
        private string strtbl_recipe_master_Log2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_Room_inventory = null;
        private string strtbl_Room_inventory1 = "";
        private string strtbl_Room_inventory2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTbl_StatusAll = null;
        private string strTbl_StatusAll1 = "";
        private string strTbl_StatusAll2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtbl_User_Editing_Rights = null;
        private string strtbl_User_Editing_Rights1 = "";
        private string strtbl_User_Editing_Rights2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTBL_Void_Reason_Master = null;
        private string strTBL_Void_Reason_Master1 = "";
        private string strTBL_Void_Reason_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTbl_Voucher_Master = null;
        private string strTbl_Voucher_Master1 = "";
        private string strTbl_Voucher_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTbl_Voucher_MasterDelete = null;
        private string strTbl_Voucher_MasterDelete1 = "";
        private string strTbl_Voucher_MasterDelete2 = "";
        #endregion

        #region
        /// <summary>
        /// Tbl_Voucher_MasterDelete and Tbl_Voucher_MasterDeleteSp are separate field sets whose
        /// names differ only by the Sp ending.
        /// </summary>
        private System.Timers.Timer tmrTbl_Voucher_MasterDeleteSp = null;
        private string strTbl_Voucher_MasterDeleteSp1 = "";
        private string strTbl_Voucher_MasterDeleteSp2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTbl_Voucher_MasterLog = null;
        private string strTbl_Voucher_MasterLog1 = "";
        private string strTbl_Voucher_MasterLog2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtblBooking = null;
        private string strtblBooking1 = "";
        private string strtblBooking2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtblClient = null;
        private string strtblClient1 = "";
        private string strtblClient2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtblClientRenew = null;
        private string strtblClientRenew1 = "";
        private string strtblClientRenew2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTBLFieldSetting = null;
        private string strTBLFieldSetting1 = "";
        private string strTBLFieldSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTblKotTransfer = null;
        private string strTblKotTransfer1 = "";
        private string strTblKotTransfer2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtblMenuItemSetting = null;
        private string strtblMenuItemSetting1 = "";
        private string strtblMenuItemSetting2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrtblOffersSend = null;
        private string strtblOffersSend1 = "";
        private string strtblOffersSend2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTelephoneDirectory = null;
        private string strTelephoneDirectory1 = "";
        private string strTelephoneDirectory2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrTypeNames = null;
        private string strTypeNames1 = "";
        private string strTypeNames2 = "";
        #endregion

        #region
        /// <summary>
        /// strTypeNames11 and strTypeNames12 belong to tmrTypeNames1. TypeNames, just above, has
        /// its own pair, strTypeNames1 and strTypeNames2.
        /// </summary>
        private System.Timers.Timer tmrTypeNames1 = null;
        private string strTypeNames11 = "";
        private string strTypeNames12 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUnit_Master = null;
        private string strUnit_Master1 = "";
        private string strUnit_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUpdateLogMaster = null;
        private string strUpdateLogMaster1 = "";
        private string strUpdateLogMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUpdateLogTransactionMaster = null;
        private string strUpdateLogTransactionMaster1 = "";
        private string strUpdateLogTransactionMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserForm = null;
        private string strUserForm1 = "";
        private string strUserForm2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserLogMaster = null;
        private string strUserLogMaster1 = "";
        private string strUserLogMaster2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserMenu = null;
        private string strUserMenu1 = "";
        private string strUserMenu2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserRights = null;
        private string strUserRights1 = "";
        private string strUserRights2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserRightsForm = null;
        private string strUserRightsForm1 = "";
        private string strUserRightsForm2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserRole_Master = null;
        private string strUserRole_Master1 = "";
        private string strUserRole_Master2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserSubMenu = null;
        private string strUserSubMenu1 = "";
        private string strUserSubMenu2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserSubSubMenu = null;
        private string strUserSubSubMenu1 = "";
        private string strUserSubSubMenu2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrUserTypeNames = null;
        private string strUserTypeNames1 = "";
        private string strUserTypeNames2 = "";
        #endregion

        #region
        private System.Timers.Timer tmrWaiter_Master = null;
        private string strWaiter_Master1 = "";
        private string strWaiter_Master2 = "";
        #endregion

        #region
        /// <summary>
        /// This is the last field set in the class. As in every region above, the timer starts null
        /// and both strings start empty.
        /// </summary>
        private System.Timers.Timer tmrWorkExcelSheet = null;
        private string strWorkExcelSheet1 = "";
        private string strWorkExcelSheet2 = "";
        #endregion
    }
}

/*
 * Starts a bank of independent periodic jobs on this Service1 instance. Each block builds a
 * System.Timers.Timer, sets its period to 1000 * 5 = 5000 ms and subscribes the handler named
 * after the field plus _Tick. It then enables the timer and writes a start entry through
 * cn.write_Log, using the field name without its tmr prefix, "0" and the same success text. The
 * timers share no state here beyond living as fields of the same instance. Each repeats until
 * stopped, so every handler is raised on thread-pool threads about every five seconds, possibly at
 * the same moment as the others.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

using System.ServiceProcess;
using System.Configuration.Install;
using TelvaRio;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
{

      
    
        /// <summary>
        /// Takes no input and returns nothing; its whole effect is the timer fields it assigns and
        /// the log entries it writes. The blocks run top to bottom with no try/catch. An exception
        /// from any constructor, subscription or write_Log call leaves the method at that point.
        /// Timers already enabled above it keep ticking, and none below it are created.
        /// </summary>
        private void ServerUploadStart()
        {
            // A new System.Timers.Timer starts disabled, with AutoReset true by default, so it
            // raises nothing until Enabled is set two lines down.
            tmrAgentMaster = new System.Timers.Timer();
            // 1000 * 5 is integer milliseconds, 5000, widened to the double Interval. Because the
            // timer is still disabled, setting Interval starts no countdown yet. To change one
            // job's period, edit only its block, since no other timer reads this value.
            this.tmrAgentMaster.Interval = 1000 * 5;
            // The handler is attached before enabling, so the first Elapsed, 5000 ms later,
            // already has a subscriber. tmrAgentMaster_Tick must match ElapsedEventHandler, taking
            // an object sender and ElapsedEventArgs.
            tmrAgentMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrAgentMaster_Tick);
            // Enabled = true has the same effect as Start(). With AutoReset left true, Elapsed
            // repeats every 5000 ms on a thread-pool thread, and a new call can begin while a slow
            // earlier call is still running.
            tmrAgentMaster.Enabled = true;            
            // Written only after the timer is enabled, so a start entry tagged "AgentMaster" means
            // this timer is already running. The message text is identical in every block, so only
            // the first argument tells the entries apart.
            cn.write_Log("AgentMaster", "0", "TelvaRio Started Successfully");
            
            // Same four steps with its own field, so tmrBanquet_Bill_Tick and tmrAgentMaster_Tick
            // can run at the same moment on different pool threads.
            tmrBanquet_Bill = new System.Timers.Timer();
            this.tmrBanquet_Bill.Interval = 1000 * 5;
            tmrBanquet_Bill.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Bill_Tick);
            tmrBanquet_Bill.Enabled = true;            
            cn.write_Log("Banquet_Bill", "0", "TelvaRio Started Successfully");
            
            // Separate from tmrBanquet_Bill. Its handler name and log tag are both built from the
            // field name, so renaming the field means renaming all three together.
            tmrBanquet_Bill_Transaction = new System.Timers.Timer();
            this.tmrBanquet_Bill_Transaction.Interval = 1000 * 5;
            tmrBanquet_Bill_Transaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Bill_Transaction_Tick);
            tmrBanquet_Bill_Transaction.Enabled = true;            
            cn.write_Log("Banquet_Bill_Transaction", "0", "TelvaRio Started Successfully");
            
            // Field, handler and tag all carry the _TransactionLog suffix, and the tag is the
            // field name with tmr removed.
            tmrBanquet_Bill_TransactionLog = new System.Timers.Timer();
            this.tmrBanquet_Bill_TransactionLog.Interval = 1000 * 5;
            tmrBanquet_Bill_TransactionLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Bill_TransactionLog_Tick);
            tmrBanquet_Bill_TransactionLog.Enabled = true;            
            cn.write_Log("Banquet_Bill_TransactionLog", "0", "TelvaRio Started Successfully");
            
            // tmrBanquet_BillLog is not tmrBanquet_Bill_TransactionLog; confusing these similar
            // names when editing would attach a handler to the wrong timer.
            tmrBanquet_BillLog = new System.Timers.Timer();
            this.tmrBanquet_BillLog.Interval = 1000 * 5;
            tmrBanquet_BillLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_BillLog_Tick);
            tmrBanquet_BillLog.Enabled = true;            
            cn.write_Log("Banquet_BillLog", "0", "TelvaRio Started Successfully");
            
            // Each timer starts its own 5000 ms countdown when its Enabled line runs, so timers
            // created lower in this method fire slightly after those above.
            tmrBanquet_Booking = new System.Timers.Timer();
            this.tmrBanquet_Booking.Interval = 1000 * 5;
            tmrBanquet_Booking.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Booking_Tick);
            tmrBanquet_Booking.Enabled = true;            
            cn.write_Log("Banquet_Booking", "0", "TelvaRio Started Successfully");
            
            // If this write_Log call throws, the exception leaves the method and no timer below is
            // created, though tmrBanquet_BookingLog is already enabled.
            tmrBanquet_BookingLog = new System.Timers.Timer();
            this.tmrBanquet_BookingLog.Interval = 1000 * 5;
            tmrBanquet_BookingLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_BookingLog_Tick);
            tmrBanquet_BookingLog.Enabled = true;            
            cn.write_Log("Banquet_BookingLog", "0", "TelvaRio Started Successfully");
            
            // The this. qualifier on the Interval line refers to the same field that the line
            // above assigns without it; the two forms are equivalent.
            tmrBanquet_Instructions = new System.Timers.Timer();
            this.tmrBanquet_Instructions.Interval = 1000 * 5;
            tmrBanquet_Instructions.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Instructions_Tick);
            tmrBanquet_Instructions.Enabled = true;            
            cn.write_Log("Banquet_Instructions", "0", "TelvaRio Started Successfully");
            
            // 1000 * 5 is folded to 5000 at compile time. Changing the factor to 10 here would
            // give only this job a 10000 ms period while the rest stay at 5000 ms.
            tmrBanquet_OrderMaster = new System.Timers.Timer();
            this.tmrBanquet_OrderMaster.Interval = 1000 * 5;
            tmrBanquet_OrderMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_OrderMaster_Tick);
            tmrBanquet_OrderMaster.Enabled = true;            
            cn.write_Log("Banquet_OrderMaster", "0", "TelvaRio Started Successfully");
            
            // One += on a freshly built timer leaves exactly one subscriber. A second += line
            // would make each tick call the handler twice.
            tmrBanquet_OrderMasterLog = new System.Timers.Timer();
            this.tmrBanquet_OrderMasterLog.Interval = 1000 * 5;
            tmrBanquet_OrderMasterLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_OrderMasterLog_Tick);
            tmrBanquet_OrderMasterLog.Enabled = true;            
            cn.write_Log("Banquet_OrderMasterLog", "0", "TelvaRio Started Successfully");
            
            // tmrBanquet_Req_Tick receives ElapsedEventArgs.SignalTime, the moment the interval
            // elapsed, which can precede the call when the pool is busy.
            tmrBanquet_Req = new System.Timers.Timer();
            this.tmrBanquet_Req.Interval = 1000 * 5;
            tmrBanquet_Req.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Req_Tick);
            tmrBanquet_Req.Enabled = true;            
            cn.write_Log("Banquet_Req", "0", "TelvaRio Started Successfully");
            
            // Tag "Banquet_ReqLog" pairs with tmrBanquet_ReqLog. The second argument "0" is passed
            // unchanged in every block.
            tmrBanquet_ReqLog = new System.Timers.Timer();
            this.tmrBanquet_ReqLog.Interval = 1000 * 5;
            tmrBanquet_ReqLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_ReqLog_Tick);
            tmrBanquet_ReqLog.Enabled = true;            
            cn.write_Log("Banquet_ReqLog", "0", "TelvaRio Started Successfully");
            
            // With AutoReset true, tmrBanquet_Sale raises Elapsed again after each period whether
            // or not the previous handler call succeeded.
            tmrBanquet_Sale = new System.Timers.Timer();
            this.tmrBanquet_Sale.Interval = 1000 * 5;
            tmrBanquet_Sale.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Sale_Tick);
            tmrBanquet_Sale.Enabled = true;            
            cn.write_Log("Banquet_Sale", "0", "TelvaRio Started Successfully");
            
            // tmrBanquet_Transaction is independent of tmrBanquet_Bill_Transaction; the names
            // share a fragment but the handlers are separate.
            tmrBanquet_Transaction = new System.Timers.Timer();
            this.tmrBanquet_Transaction.Interval = 1000 * 5;
            tmrBanquet_Transaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_Transaction_Tick);
            tmrBanquet_Transaction.Enabled = true;            
            cn.write_Log("Banquet_Transaction", "0", "TelvaRio Started Successfully");
            
            // A single job can be paused later by setting Enabled = false on its field. No other
            // timer is affected, because none refers to another.
            tmrBanquet_TransactionLog = new System.Timers.Timer();
            this.tmrBanquet_TransactionLog.Interval = 1000 * 5;
            tmrBanquet_TransactionLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquet_TransactionLog_Tick);
            tmrBanquet_TransactionLog.Enabled = true;            
            cn.write_Log("Banquet_TransactionLog", "0", "TelvaRio Started Successfully");
            
            // BanquetMenuSelection has no underscore after Banquet, unlike the earlier blocks; its
            // field, handler and tag still match one another exactly.
            tmrBanquetMenuSelection = new System.Timers.Timer();
            this.tmrBanquetMenuSelection.Interval = 1000 * 5;
            tmrBanquetMenuSelection.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquetMenuSelection_Tick);
            tmrBanquetMenuSelection.Enabled = true;            
            cn.write_Log("BanquetMenuSelection", "0", "TelvaRio Started Successfully");
            
            // Exceptions thrown inside tmrBanquetSessionSetting_Tick never reach this method,
            // which has returned long before; System.Timers.Timer swallows exceptions raised from
            // Elapsed handlers.
            tmrBanquetSessionSetting = new System.Timers.Timer();
            this.tmrBanquetSessionSetting.Interval = 1000 * 5;
            tmrBanquetSessionSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquetSessionSetting_Tick);
            tmrBanquetSessionSetting.Enabled = true;            
            cn.write_Log("BanquetSessionSetting", "0", "TelvaRio Started Successfully");
            
            // With a 5000 ms period, this timer raises Elapsed about 12 times a minute (60000 /
            // 5000).
            tmrBanquetVendorRate = new System.Timers.Timer();
            this.tmrBanquetVendorRate.Interval = 1000 * 5;
            tmrBanquetVendorRate.Elapsed += new System.Timers.ElapsedEventHandler(tmrBanquetVendorRate_Tick);
            tmrBanquetVendorRate.Enabled = true;            
            cn.write_Log("BanquetVendorRate", "0", "TelvaRio Started Successfully");
            
            // tmrBillingDetails is reached only if every block above completed without an
            // exception.
            tmrBillingDetails = new System.Timers.Timer();
            this.tmrBillingDetails.Interval = 1000 * 5;
            tmrBillingDetails.Elapsed += new System.Timers.ElapsedEventHandler(tmrBillingDetails_Tick);
            tmrBillingDetails.Enabled = true;            
            cn.write_Log("BillingDetails", "0", "TelvaRio Started Successfully");
            
            // tmrBillingService and tmrBillingServices below differ by one letter but are distinct
            // fields with distinct handlers.
            tmrBillingService = new System.Timers.Timer();
            this.tmrBillingService.Interval = 1000 * 5;
            tmrBillingService.Elapsed += new System.Timers.ElapsedEventHandler(tmrBillingService_Tick);
            tmrBillingService.Enabled = true;            
            cn.write_Log("BillingService", "0", "TelvaRio Started Successfully");
            
            // Pairs with the singular BillingService; the plural BillingServicesBill further down
            // is a different timer.
            tmrBillingServiceBill = new System.Timers.Timer();
            this.tmrBillingServiceBill.Interval = 1000 * 5;
            tmrBillingServiceBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrBillingServiceBill_Tick);
            tmrBillingServiceBill.Enabled = true;            
            cn.write_Log("BillingServiceBill", "0", "TelvaRio Started Successfully");
            
            // Plural form. Its tag "BillingServices" is what separates its start entry from the
            // "BillingService" entry above.
            tmrBillingServices = new System.Timers.Timer();
            this.tmrBillingServices.Interval = 1000 * 5;
            tmrBillingServices.Elapsed += new System.Timers.ElapsedEventHandler(tmrBillingServices_Tick);
            tmrBillingServices.Enabled = true;            
            cn.write_Log("BillingServices", "0", "TelvaRio Started Successfully");
            
            // tmrBillingServicesBill_Tick is raised independently of tmrBillingServiceBill_Tick,
            // so the two can execute concurrently.
            tmrBillingServicesBill = new System.Timers.Timer();
            this.tmrBillingServicesBill.Interval = 1000 * 5;
            tmrBillingServicesBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrBillingServicesBill_Tick);
            tmrBillingServicesBill.Enabled = true;            
            cn.write_Log("BillingServicesBill", "0", "TelvaRio Started Successfully");

            // Creation order sets no run order: although tmrBranchRegistration is built after the
            // billing timers, its ticks may interleave with theirs in any sequence.
            tmrBranchRegistration = new System.Timers.Timer();
            this.tmrBranchRegistration.Interval = 1000 * 5;
            tmrBranchRegistration.Elapsed += new System.Timers.ElapsedEventHandler(tmrBranchRegistration_Tick);
            tmrBranchRegistration.Enabled = true;
            cn.write_Log("BranchRegistration", "0", "TelvaRio Started Successfully");

            // The tag "CancelBSK" is the field name minus tmr, used as it stands.
            tmrCancelBSK = new System.Timers.Timer();
            this.tmrCancelBSK.Interval = 1000 * 5;
            tmrCancelBSK.Elapsed += new System.Timers.ElapsedEventHandler(tmrCancelBSK_Tick);
            tmrCancelBSK.Enabled = true;
            cn.write_Log("CancelBSK", "0", "TelvaRio Started Successfully");

            // tmrCategoryMaster is separate from tmrItemCategoryMaster, tmrRoomCategoryMaster and
            // tmrSubCategoryMaster further down; each has its own handler.
            tmrCategoryMaster = new System.Timers.Timer();
            this.tmrCategoryMaster.Interval = 1000 * 5;
            tmrCategoryMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrCategoryMaster_Tick);
            tmrCategoryMaster.Enabled = true;
            cn.write_Log("CategoryMaster", "0", "TelvaRio Started Successfully");

            // tmrCheckOut and tmrCheckOutLog below are separate timers with separate five-second
            // cycles.
            tmrCheckOut = new System.Timers.Timer();
            this.tmrCheckOut.Interval = 1000 * 5;
            tmrCheckOut.Elapsed += new System.Timers.ElapsedEventHandler(tmrCheckOut_Tick);
            tmrCheckOut.Enabled = true;
            cn.write_Log("CheckOut", "0", "TelvaRio Started Successfully");

            // The log call here runs once at startup, not on each tick; what happens per tick is
            // up to tmrCheckOutLog_Tick.
            tmrCheckOutLog = new System.Timers.Timer();
            this.tmrCheckOutLog.Interval = 1000 * 5;
            tmrCheckOutLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrCheckOutLog_Tick);
            tmrCheckOutLog.Enabled = true;
            cn.write_Log("CheckOutLog", "0", "TelvaRio Started Successfully");

            // The field begins with lowercase commonId, and the handler and tag keep that casing.
            // C# names are case-sensitive, so a capitalized handler name would not bind.
            tmrcommonId_Master = new System.Timers.Timer();
            this.tmrcommonId_Master.Interval = 1000 * 5;
            tmrcommonId_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrcommonId_Master_Tick);
            tmrcommonId_Master.Enabled = true;
            cn.write_Log("commonId_Master", "0", "TelvaRio Started Successfully");

            // Every block repeats the same four statements, so a new job is added by copying a
            // block and changing its field, handler and tag together.
            tmrCompanyInfo = new System.Timers.Timer();
            this.tmrCompanyInfo.Interval = 1000 * 5;
            tmrCompanyInfo.Elapsed += new System.Timers.ElapsedEventHandler(tmrCompanyInfo_Tick);
            tmrCompanyInfo.Enabled = true;
            cn.write_Log("CompanyInfo", "0", "TelvaRio Started Successfully");

            // The first Elapsed for tmrDeliveryOrderMaster comes 5000 ms after enabling, well
            // after this start entry is normally written.
            tmrDeliveryOrderMaster = new System.Timers.Timer();
            this.tmrDeliveryOrderMaster.Interval = 1000 * 5;
            tmrDeliveryOrderMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrDeliveryOrderMaster_Tick);
            tmrDeliveryOrderMaster.Enabled = true;
            cn.write_Log("DeliveryOrderMaster", "0", "TelvaRio Started Successfully");

            // The spelling Department_Varification_Report is kept in field, handler and tag.
            // Changing it in only one place would break the handler binding or the tag match.
            tmrDepartment_Varification_Report = new System.Timers.Timer();
            this.tmrDepartment_Varification_Report.Interval = 1000 * 5;
            tmrDepartment_Varification_Report.Elapsed += new System.Timers.ElapsedEventHandler(tmrDepartment_Varification_Report_Tick);
            tmrDepartment_Varification_Report.Enabled = true;
            cn.write_Log("Department_Varification_Report", "0", "TelvaRio Started Successfully");

            // DepartmentIndentGenerate and DepartmentIndentGenerateTrans below are two timers
            // whose handlers may overlap in time.
            tmrDepartmentIndentGenerate = new System.Timers.Timer();
            this.tmrDepartmentIndentGenerate.Interval = 1000 * 5;
            tmrDepartmentIndentGenerate.Elapsed += new System.Timers.ElapsedEventHandler(tmrDepartmentIndentGenerate_Tick);
            tmrDepartmentIndentGenerate.Enabled = true;
            cn.write_Log("DepartmentIndentGenerate", "0", "TelvaRio Started Successfully");

            // The Trans suffix is part of the field name and appears unchanged in the handler and
            // in the tag.
            tmrDepartmentIndentGenerateTrans = new System.Timers.Timer();
            this.tmrDepartmentIndentGenerateTrans.Interval = 1000 * 5;
            tmrDepartmentIndentGenerateTrans.Elapsed += new System.Timers.ElapsedEventHandler(tmrDepartmentIndentGenerateTrans_Tick);
            tmrDepartmentIndentGenerateTrans.Enabled = true;
            cn.write_Log("DepartmentIndentGenerateTrans", "0", "TelvaRio Started Successfully");

            // tmrDepartmentMaster is distinct from tmrNCDepartmentMaster further down.
            tmrDepartmentMaster = new System.Timers.Timer();
            this.tmrDepartmentMaster.Interval = 1000 * 5;
            tmrDepartmentMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrDepartmentMaster_Tick);
            tmrDepartmentMaster.Enabled = true;
            cn.write_Log("DepartmentMaster", "0", "TelvaRio Started Successfully");

            // The lowercase s in Taxsetting appears in all three names. This timer is unrelated to
            // tmrTaxationDepartment further down.
            tmrDepartmentTaxsetting = new System.Timers.Timer();
            this.tmrDepartmentTaxsetting.Interval = 1000 * 5;
            tmrDepartmentTaxsetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrDepartmentTaxsetting_Tick);
            tmrDepartmentTaxsetting.Enabled = true;
            cn.write_Log("DepartmentTaxsetting", "0", "TelvaRio Started Successfully");

            // Dept_AddLossDamage and MMS_AddLossDamage further down share a suffix but are
            // separate timers with separate handlers.
            tmrDept_AddLossDamage = new System.Timers.Timer();
            this.tmrDept_AddLossDamage.Interval = 1000 * 5;
            tmrDept_AddLossDamage.Elapsed += new System.Timers.ElapsedEventHandler(tmrDept_AddLossDamage_Tick);
            tmrDept_AddLossDamage.Enabled = true;
            cn.write_Log("Dept_AddLossDamage", "0", "TelvaRio Started Successfully");

            // Interval is set before Enabled. Swapping the two lines would still give 5000 ms,
            // because setting Interval on a running timer restarts its countdown.
            tmrDeptOpeningStock = new System.Timers.Timer();
            this.tmrDeptOpeningStock.Interval = 1000 * 5;
            tmrDeptOpeningStock.Elapsed += new System.Timers.ElapsedEventHandler(tmrDeptOpeningStock_Tick);
            tmrDeptOpeningStock.Enabled = true;
            cn.write_Log("DeptOpeningStock", "0", "TelvaRio Started Successfully");

            // tmrDocumentReportSetting begins its countdown as soon as it is enabled; it does not
            // wait for the blocks below.
            tmrDocumentReportSetting = new System.Timers.Timer();
            this.tmrDocumentReportSetting.Interval = 1000 * 5;
            tmrDocumentReportSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrDocumentReportSetting_Tick);
            tmrDocumentReportSetting.Enabled = true;
            cn.write_Log("DocumentReportSetting", "0", "TelvaRio Started Successfully");

            // Email_MSG and Email_MSG_Log below are two timers; the _Log one is created next and
            // starts its cycle a moment later.
            tmrEmail_MSG = new System.Timers.Timer();
            this.tmrEmail_MSG.Interval = 1000 * 5;
            tmrEmail_MSG.Elapsed += new System.Timers.ElapsedEventHandler(tmrEmail_MSG_Tick);
            tmrEmail_MSG.Enabled = true;
            cn.write_Log("Email_MSG", "0", "TelvaRio Started Successfully");

            // Tag "Email_MSG_Log" keeps both underscores of the field name.
            tmrEmail_MSG_Log = new System.Timers.Timer();
            this.tmrEmail_MSG_Log.Interval = 1000 * 5;
            tmrEmail_MSG_Log.Elapsed += new System.Timers.ElapsedEventHandler(tmrEmail_MSG_Log_Tick);
            tmrEmail_MSG_Log.Enabled = true;
            cn.write_Log("Email_MSG_Log", "0", "TelvaRio Started Successfully");

            // EmailSettingMaster and SMSSettingMaster further down have the same block shape, each
            // with its own handler.
            tmrEmailSettingMaster = new System.Timers.Timer();
            this.tmrEmailSettingMaster.Interval = 1000 * 5;
            tmrEmailSettingMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrEmailSettingMaster_Tick);
            tmrEmailSettingMaster.Enabled = true;
            cn.write_Log("EmailSettingMaster", "0", "TelvaRio Started Successfully");

            // If a call to tmrFinancialYearMaster_Tick runs longer than 5000 ms, a second call
            // overlaps it, because AutoReset does not wait for the handler to finish.
            tmrFinancialYearMaster = new System.Timers.Timer();
            this.tmrFinancialYearMaster.Interval = 1000 * 5;
            tmrFinancialYearMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrFinancialYearMaster_Tick);
            tmrFinancialYearMaster.Enabled = true;
            cn.write_Log("FinancialYearMaster", "0", "TelvaRio Started Successfully");

            // FnBOfferSettingItem and FnBOfferSettingItemOffer below are separate timers; the
            // second name extends the first.
            tmrFnBOfferSettingItem = new System.Timers.Timer();
            this.tmrFnBOfferSettingItem.Interval = 1000 * 5;
            tmrFnBOfferSettingItem.Elapsed += new System.Timers.ElapsedEventHandler(tmrFnBOfferSettingItem_Tick);
            tmrFnBOfferSettingItem.Enabled = true;
            cn.write_Log("FnBOfferSettingItem", "0", "TelvaRio Started Successfully");

            // Tag "FnBOfferSettingItemOffer" keeps this timer's start entry apart from the one
            // above.
            tmrFnBOfferSettingItemOffer = new System.Timers.Timer();
            this.tmrFnBOfferSettingItemOffer.Interval = 1000 * 5;
            tmrFnBOfferSettingItemOffer.Elapsed += new System.Timers.ElapsedEventHandler(tmrFnBOfferSettingItemOffer_Tick);
            tmrFnBOfferSettingItemOffer.Enabled = true;
            cn.write_Log("FnBOfferSettingItemOffer", "0", "TelvaRio Started Successfully");

            // Fnb here has a lowercase b, unlike FnB in the two blocks above; the names are used
            // exactly as they stand.
            tmrFnbSessionSetting = new System.Timers.Timer();
            this.tmrFnbSessionSetting.Interval = 1000 * 5;
            tmrFnbSessionSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrFnbSessionSetting_Tick);
            tmrFnbSessionSetting.Enabled = true;
            cn.write_Log("FnbSessionSetting", "0", "TelvaRio Started Successfully");

            // tmrGuest_Master, tmrGuest_MasterAdv and tmrGuestMaster are three separate fields;
            // the underscore alone separates Guest_Master from GuestMaster.
            tmrGuest_Master = new System.Timers.Timer();
            this.tmrGuest_Master.Interval = 1000 * 5;
            tmrGuest_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuest_Master_Tick);
            tmrGuest_Master.Enabled = true;
            cn.write_Log("Guest_Master", "0", "TelvaRio Started Successfully");

            // The Adv suffix gives this timer its own handler, tmrGuest_MasterAdv_Tick.
            tmrGuest_MasterAdv = new System.Timers.Timer();
            this.tmrGuest_MasterAdv.Interval = 1000 * 5;
            tmrGuest_MasterAdv.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuest_MasterAdv_Tick);
            tmrGuest_MasterAdv.Enabled = true;
            cn.write_Log("Guest_MasterAdv", "0", "TelvaRio Started Successfully");

            // tmrGuestMaster, with no underscore, is a different field from tmrGuest_Master above
            // and logs its own tag.
            tmrGuestMaster = new System.Timers.Timer();
            this.tmrGuestMaster.Interval = 1000 * 5;
            tmrGuestMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuestMaster_Tick);
            tmrGuestMaster.Enabled = true;
            cn.write_Log("GuestMaster", "0", "TelvaRio Started Successfully");

            // The Lnk suffix is kept as is in field, handler and tag.
            tmrGuestMasterLnk = new System.Timers.Timer();
            this.tmrGuestMasterLnk.Interval = 1000 * 5;
            tmrGuestMasterLnk.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuestMasterLnk_Tick);
            tmrGuestMasterLnk.Enabled = true;
            cn.write_Log("GuestMasterLnk", "0", "TelvaRio Started Successfully");

            // tmrGuestMasterReservation and tmrRoomDailyMasterReservation further down are
            // separate timers.
            tmrGuestMasterReservation = new System.Timers.Timer();
            this.tmrGuestMasterReservation.Interval = 1000 * 5;
            tmrGuestMasterReservation.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuestMasterReservation_Tick);
            tmrGuestMasterReservation.Enabled = true;
            cn.write_Log("GuestMasterReservation", "0", "TelvaRio Started Successfully");

            // tmrGuestServicesStatus ticks on its own 5000 ms cycle, independent of the Guest
            // timers above.
            tmrGuestServicesStatus = new System.Timers.Timer();
            this.tmrGuestServicesStatus.Interval = 1000 * 5;
            tmrGuestServicesStatus.Elapsed += new System.Timers.ElapsedEventHandler(tmrGuestServicesStatus_Tick);
            tmrGuestServicesStatus.Enabled = true;
            cn.write_Log("GuestServicesStatus", "0", "TelvaRio Started Successfully");

            // tmrHouseKeeping and tmrtbl_HouseKeeping_Consumption further down are distinct timers
            // with distinct handlers.
            tmrHouseKeeping = new System.Timers.Timer();
            this.tmrHouseKeeping.Interval = 1000 * 5;
            tmrHouseKeeping.Elapsed += new System.Timers.ElapsedEventHandler(tmrHouseKeeping_Tick);
            tmrHouseKeeping.Enabled = true;
            cn.write_Log("HouseKeeping", "0", "TelvaRio Started Successfully");

            // Filtering the log by the tag "ImagePathSetting" shows whether startup got this far.
            tmrImagePathSetting = new System.Timers.Timer();
            this.tmrImagePathSetting.Interval = 1000 * 5;
            tmrImagePathSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrImagePathSetting_Tick);
            tmrImagePathSetting.Enabled = true;
            cn.write_Log("ImagePathSetting", "0", "TelvaRio Started Successfully");

            // The lowercase issue_ prefix makes tmrissue_laundry_rateDefine differ in case from
            // tmrIssueMaster below, and the handler must use that same casing.
            tmrissue_laundry_rateDefine = new System.Timers.Timer();
            this.tmrissue_laundry_rateDefine.Interval = 1000 * 5;
            tmrissue_laundry_rateDefine.Elapsed += new System.Timers.ElapsedEventHandler(tmrissue_laundry_rateDefine_Tick);
            tmrissue_laundry_rateDefine.Enabled = true;
            cn.write_Log("issue_laundry_rateDefine", "0", "TelvaRio Started Successfully");

            // tmrIssueMaster starts a run of IssueMaster variants, each a separate timer on the
            // same 5000 ms period.
            tmrIssueMaster = new System.Timers.Timer();
            this.tmrIssueMaster.Interval = 1000 * 5;
            tmrIssueMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMaster_Tick);
            tmrIssueMaster.Enabled = true;
            cn.write_Log("IssueMaster", "0", "TelvaRio Started Successfully");

            // The spelling Laundary is used as is; tmrIssueMaster_Laundary_Tick must have exactly
            // that name to bind.
            tmrIssueMaster_Laundary = new System.Timers.Timer();
            this.tmrIssueMaster_Laundary.Interval = 1000 * 5;
            tmrIssueMaster_Laundary.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMaster_Laundary_Tick);
            tmrIssueMaster_Laundary.Enabled = true;
            cn.write_Log("IssueMaster_Laundary", "0", "TelvaRio Started Successfully");

            // The spelling Maintainance is carried unchanged through field, handler and tag.
            tmrIssueMaster_Maintainance = new System.Timers.Timer();
            this.tmrIssueMaster_Maintainance.Interval = 1000 * 5;
            tmrIssueMaster_Maintainance.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMaster_Maintainance_Tick);
            tmrIssueMaster_Maintainance.Enabled = true;
            cn.write_Log("IssueMaster_Maintainance", "0", "TelvaRio Started Successfully");

            // tmrIssueMasterReturn is distinct from tmrIssueTransctionReturn further down.
            tmrIssueMasterReturn = new System.Timers.Timer();
            this.tmrIssueMasterReturn.Interval = 1000 * 5;
            tmrIssueMasterReturn.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMasterReturn_Tick);
            tmrIssueMasterReturn.Enabled = true;
            cn.write_Log("IssueMasterReturn", "0", "TelvaRio Started Successfully");

            // The spelling Transction is carried through field, handler and the tag
            // "IssueMasterTransction".
            tmrIssueMasterTransction = new System.Timers.Timer();
            this.tmrIssueMasterTransction.Interval = 1000 * 5;
            tmrIssueMasterTransction.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMasterTransction_Tick);
            tmrIssueMasterTransction.Enabled = true;
            cn.write_Log("IssueMasterTransction", "0", "TelvaRio Started Successfully");

            // _Laundary variant of the Transction timer, with its own handler and its own tag.
            tmrIssueMasterTransction_Laundary = new System.Timers.Timer();
            this.tmrIssueMasterTransction_Laundary.Interval = 1000 * 5;
            tmrIssueMasterTransction_Laundary.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMasterTransction_Laundary_Tick);
            tmrIssueMasterTransction_Laundary.Enabled = true;
            cn.write_Log("IssueMasterTransction_Laundary", "0", "TelvaRio Started Successfully");

            // _Maintainance variant; like every block, it is enabled before its start entry is
            // written.
            tmrIssueMasterTransction_Maintainance = new System.Timers.Timer();
            this.tmrIssueMasterTransction_Maintainance.Interval = 1000 * 5;
            tmrIssueMasterTransction_Maintainance.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueMasterTransction_Maintainance_Tick);
            tmrIssueMasterTransction_Maintainance.Enabled = true;
            cn.write_Log("IssueMasterTransction_Maintainance", "0", "TelvaRio Started Successfully");

            // tmrIssueSetting is independent of all the IssueMaster timers above.
            tmrIssueSetting = new System.Timers.Timer();
            this.tmrIssueSetting.Interval = 1000 * 5;
            tmrIssueSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueSetting_Tick);
            tmrIssueSetting.Enabled = true;
            cn.write_Log("IssueSetting", "0", "TelvaRio Started Successfully");

            // IssueTransctionReturn has no Master in its name, so it is neither
            // tmrIssueMasterTransction nor tmrIssueMasterReturn.
            tmrIssueTransctionReturn = new System.Timers.Timer();
            this.tmrIssueTransctionReturn.Interval = 1000 * 5;
            tmrIssueTransctionReturn.Elapsed += new System.Timers.ElapsedEventHandler(tmrIssueTransctionReturn_Tick);
            tmrIssueTransctionReturn.Enabled = true;
            cn.write_Log("IssueTransctionReturn", "0", "TelvaRio Started Successfully");

            // tmrItemCategoryMaster and tmrItemCategorySetting below are separate timers.
            tmrItemCategoryMaster = new System.Timers.Timer();
            this.tmrItemCategoryMaster.Interval = 1000 * 5;
            tmrItemCategoryMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrItemCategoryMaster_Tick);
            tmrItemCategoryMaster.Enabled = true;
            cn.write_Log("ItemCategoryMaster", "0", "TelvaRio Started Successfully");

            // The Setting suffix gives its own handler, tmrItemCategorySetting_Tick, raised
            // independently of the Master one above.
            tmrItemCategorySetting = new System.Timers.Timer();
            this.tmrItemCategorySetting.Interval = 1000 * 5;
            tmrItemCategorySetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrItemCategorySetting_Tick);
            tmrItemCategorySetting.Enabled = true;
            cn.write_Log("ItemCategorySetting", "0", "TelvaRio Started Successfully");

            // tmrItemLedgerHeadLinking keeps the same five-second cadence as every other timer
            // created here.
            tmrItemLedgerHeadLinking = new System.Timers.Timer();
            this.tmrItemLedgerHeadLinking.Interval = 1000 * 5;
            tmrItemLedgerHeadLinking.Elapsed += new System.Timers.ElapsedEventHandler(tmrItemLedgerHeadLinking_Tick);
            tmrItemLedgerHeadLinking.Enabled = true;
            cn.write_Log("ItemLedgerHeadLinking", "0", "TelvaRio Started Successfully");

            // The spelling Consumtion is used as is in field, handler and tag.
            tmrItemManualConsumtion = new System.Timers.Timer();
            this.tmrItemManualConsumtion.Interval = 1000 * 5;
            tmrItemManualConsumtion.Elapsed += new System.Timers.ElapsedEventHandler(tmrItemManualConsumtion_Tick);
            tmrItemManualConsumtion.Enabled = true;
            cn.write_Log("ItemManualConsumtion", "0", "TelvaRio Started Successfully");

            // The spellings Receving and the underscore are kept unchanged across field, handler
            // and tag.
            tmrItemPrepareSale_Receving = new System.Timers.Timer();
            this.tmrItemPrepareSale_Receving.Interval = 1000 * 5;
            tmrItemPrepareSale_Receving.Elapsed += new System.Timers.ElapsedEventHandler(tmrItemPrepareSale_Receving_Tick);
            tmrItemPrepareSale_Receving.Enabled = true;
            cn.write_Log("ItemPrepareSale_Receving", "0", "TelvaRio Started Successfully");

            // tmrKotPrinterSetting is separate from tmrPrinterMaster and tmrPrinterBSK further
            // down.
            tmrKotPrinterSetting = new System.Timers.Timer();
            this.tmrKotPrinterSetting.Interval = 1000 * 5;
            tmrKotPrinterSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrKotPrinterSetting_Tick);
            tmrKotPrinterSetting.Enabled = true;
            cn.write_Log("KotPrinterSetting", "0", "TelvaRio Started Successfully");

            // LogInlog has a lowercase second log; its casing must match between field and
            // handler.
            tmrLogInlog = new System.Timers.Timer();
            this.tmrLogInlog.Interval = 1000 * 5;
            tmrLogInlog.Elapsed += new System.Timers.ElapsedEventHandler(tmrLogInlog_Tick);
            tmrLogInlog.Enabled = true;
            cn.write_Log("LogInlog", "0", "TelvaRio Started Successfully");

            // tmrLogInMaster and tmrLogInlog above differ in suffix and casing, and each has its
            // own handler.
            tmrLogInMaster = new System.Timers.Timer();
            this.tmrLogInMaster.Interval = 1000 * 5;
            tmrLogInMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrLogInMaster_Tick);
            tmrLogInMaster.Enabled = true;
            cn.write_Log("LogInMaster", "0", "TelvaRio Started Successfully");

            // Maintainance spelling again; this timer is distinct from tmrIssueMaster_Maintainance
            // above.
            tmrMaintainanceItemConsumption = new System.Timers.Timer();
            this.tmrMaintainanceItemConsumption.Interval = 1000 * 5;
            tmrMaintainanceItemConsumption.Elapsed += new System.Timers.ElapsedEventHandler(tmrMaintainanceItemConsumption_Tick);
            tmrMaintainanceItemConsumption.Enabled = true;
            cn.write_Log("MaintainanceItemConsumption", "0", "TelvaRio Started Successfully");

            // tmrMasterCommonCode is unrelated to tmrcommonId_Master above despite the shared
            // word.
            tmrMasterCommonCode = new System.Timers.Timer();
            this.tmrMasterCommonCode.Interval = 1000 * 5;
            tmrMasterCommonCode.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterCommonCode_Tick);
            tmrMasterCommonCode.Enabled = true;
            cn.write_Log("MasterCommonCode", "0", "TelvaRio Started Successfully");

            // MasterLevel and the numbered MasterLevel0 to MasterLevel3 below are five separate
            // timers with five handlers.
            tmrMasterLevel = new System.Timers.Timer();
            this.tmrMasterLevel.Interval = 1000 * 5;
            tmrMasterLevel.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterLevel_Tick);
            tmrMasterLevel.Enabled = true;
            cn.write_Log("MasterLevel", "0", "TelvaRio Started Successfully");

            // The numeric suffix 0 is part of the field name, so the handler is
            // tmrMasterLevel0_Tick and the tag is "MasterLevel0".
            tmrMasterLevel0 = new System.Timers.Timer();
            this.tmrMasterLevel0.Interval = 1000 * 5;
            tmrMasterLevel0.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterLevel0_Tick);
            tmrMasterLevel0.Enabled = true;
            cn.write_Log("MasterLevel0", "0", "TelvaRio Started Successfully");

            // MasterLevel1 follows the same pattern; its start entry is written only if the
            // MasterLevel0 block did not throw.
            tmrMasterLevel1 = new System.Timers.Timer();
            this.tmrMasterLevel1.Interval = 1000 * 5;
            tmrMasterLevel1.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterLevel1_Tick);
            tmrMasterLevel1.Enabled = true;
            cn.write_Log("MasterLevel1", "0", "TelvaRio Started Successfully");

            // MasterLevel2 is independent of the other levels; their handlers may run at the same
            // time.
            tmrMasterLevel2 = new System.Timers.Timer();
            this.tmrMasterLevel2.Interval = 1000 * 5;
            tmrMasterLevel2.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterLevel2_Tick);
            tmrMasterLevel2.Enabled = true;
            cn.write_Log("MasterLevel2", "0", "TelvaRio Started Successfully");

            // MasterLevel3 is the last of the numbered level timers.
            tmrMasterLevel3 = new System.Timers.Timer();
            this.tmrMasterLevel3.Interval = 1000 * 5;
            tmrMasterLevel3.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterLevel3_Tick);
            tmrMasterLevel3.Enabled = true;
            cn.write_Log("MasterLevel3", "0", "TelvaRio Started Successfully");

            // tmrMasterSetting and tmrMasterSettings below differ only by a trailing s and are
            // distinct timers.
            tmrMasterSetting = new System.Timers.Timer();
            this.tmrMasterSetting.Interval = 1000 * 5;
            tmrMasterSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterSetting_Tick);
            tmrMasterSetting.Enabled = true;
            cn.write_Log("MasterSetting", "0", "TelvaRio Started Successfully");

            // Plural MasterSettings has its own handler and tag, separate from the singular one
            // above.
            tmrMasterSettings = new System.Timers.Timer();
            this.tmrMasterSettings.Interval = 1000 * 5;
            tmrMasterSettings.Elapsed += new System.Timers.ElapsedEventHandler(tmrMasterSettings_Tick);
            tmrMasterSettings.Enabled = true;
            cn.write_Log("MasterSettings", "0", "TelvaRio Started Successfully");

            // tmrMembership_Followup starts a group of Membership timers, each independent of the
            // others.
            tmrMembership_Followup = new System.Timers.Timer();
            this.tmrMembership_Followup.Interval = 1000 * 5;
            tmrMembership_Followup.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_Followup_Tick);
            tmrMembership_Followup.Enabled = true;
            cn.write_Log("Membership_Followup", "0", "TelvaRio Started Successfully");

            // tmrMembership_Query is distinct from the longer Membership_Query_* names below.
            tmrMembership_Query = new System.Timers.Timer();
            this.tmrMembership_Query.Interval = 1000 * 5;
            tmrMembership_Query.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_Query_Tick);
            tmrMembership_Query.Enabled = true;
            cn.write_Log("Membership_Query", "0", "TelvaRio Started Successfully");

            // The _Service suffix gives a separate timer from tmrMembership_Query above.
            tmrMembership_Query_Service = new System.Timers.Timer();
            this.tmrMembership_Query_Service.Interval = 1000 * 5;
            tmrMembership_Query_Service.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_Query_Service_Tick);
            tmrMembership_Query_Service.Enabled = true;
            cn.write_Log("Membership_Query_Service", "0", "TelvaRio Started Successfully");

            // _Service_Delete extends the name again, and this is yet another separate timer and
            // handler.
            tmrMembership_Query_Service_Delete = new System.Timers.Timer();
            this.tmrMembership_Query_Service_Delete.Interval = 1000 * 5;
            tmrMembership_Query_Service_Delete.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_Query_Service_Delete_Tick);
            tmrMembership_Query_Service_Delete.Enabled = true;
            cn.write_Log("Membership_Query_Service_Delete", "0", "TelvaRio Started Successfully");

            // _Service_Details is a sibling of _Service_Delete, with its own five-second cycle.
            tmrMembership_Query_Service_Details = new System.Timers.Timer();
            this.tmrMembership_Query_Service_Details.Interval = 1000 * 5;
            tmrMembership_Query_Service_Details.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_Query_Service_Details_Tick);
            tmrMembership_Query_Service_Details.Enabled = true;
            cn.write_Log("Membership_Query_Service_Details", "0", "TelvaRio Started Successfully");

            // QueryRemark has no underscore before Remark; the name is used as it stands.
            tmrMembership_QueryRemark = new System.Timers.Timer();
            this.tmrMembership_QueryRemark.Interval = 1000 * 5;
            tmrMembership_QueryRemark.Elapsed += new System.Timers.ElapsedEventHandler(tmrMembership_QueryRemark_Tick);
            tmrMembership_QueryRemark.Enabled = true;
            cn.write_Log("Membership_QueryRemark", "0", "TelvaRio Started Successfully");

            // MenuItem_Group_Master and MenuItem_Group_Setting below share a prefix but have
            // separate handlers.
            tmrMenuItem_Group_Master = new System.Timers.Timer();
            this.tmrMenuItem_Group_Master.Interval = 1000 * 5;
            tmrMenuItem_Group_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItem_Group_Master_Tick);
            tmrMenuItem_Group_Master.Enabled = true;
            cn.write_Log("MenuItem_Group_Master", "0", "TelvaRio Started Successfully");

            // tmrMenuItem_Group_Setting is distinct from tmrMenuItemsGroupSetting further down,
            // which has an s and no underscores.
            tmrMenuItem_Group_Setting = new System.Timers.Timer();
            this.tmrMenuItem_Group_Setting.Interval = 1000 * 5;
            tmrMenuItem_Group_Setting.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItem_Group_Setting_Tick);
            tmrMenuItem_Group_Setting.Enabled = true;
            cn.write_Log("MenuItem_Group_Setting", "0", "TelvaRio Started Successfully");

            // tmrMenuItemMaster begins a run of MenuItem timers, each with its own field and
            // handler.
            tmrMenuItemMaster = new System.Timers.Timer();
            this.tmrMenuItemMaster.Interval = 1000 * 5;
            tmrMenuItemMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemMaster_Tick);
            tmrMenuItemMaster.Enabled = true;
            cn.write_Log("MenuItemMaster", "0", "TelvaRio Started Successfully");

            // The Log suffix makes this a separate timer from tmrMenuItemMaster above.
            tmrMenuItemMasterLog = new System.Timers.Timer();
            this.tmrMenuItemMasterLog.Interval = 1000 * 5;
            tmrMenuItemMasterLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemMasterLog_Tick);
            tmrMenuItemMasterLog.Enabled = true;
            cn.write_Log("MenuItemMasterLog", "0", "TelvaRio Started Successfully");

            // Menuitem has a lowercase i here, so tmrMenuitemMasterRateLog is a different name
            // from tmrMenuItemRateLog below.
            tmrMenuitemMasterRateLog = new System.Timers.Timer();
            this.tmrMenuitemMasterRateLog.Interval = 1000 * 5;
            tmrMenuitemMasterRateLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuitemMasterRateLog_Tick);
            tmrMenuitemMasterRateLog.Enabled = true;
            cn.write_Log("MenuitemMasterRateLog", "0", "TelvaRio Started Successfully");

            // tmrMenuItemRateLog has no Master in its name and differs in case from the block
            // above; both timers run.
            tmrMenuItemRateLog = new System.Timers.Timer();
            this.tmrMenuItemRateLog.Interval = 1000 * 5;
            tmrMenuItemRateLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemRateLog_Tick);
            tmrMenuItemRateLog.Enabled = true;
            cn.write_Log("MenuItemRateLog", "0", "TelvaRio Started Successfully");

            // tmrMenuItemSetting is distinct from tmrtblMenuItemSetting further down, which
            // carries a lowercase tbl prefix.
            tmrMenuItemSetting = new System.Timers.Timer();
            this.tmrMenuItemSetting.Interval = 1000 * 5;
            tmrMenuItemSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemSetting_Tick);
            tmrMenuItemSetting.Enabled = true;
            cn.write_Log("MenuItemSetting", "0", "TelvaRio Started Successfully");

            // _Laundry variant of MenuItemSetting. The spelling here differs from the Laundary
            // used in the Issue timers, and each name is kept as it stands.
            tmrMenuItemSetting_Laundry = new System.Timers.Timer();
            this.tmrMenuItemSetting_Laundry.Interval = 1000 * 5;
            tmrMenuItemSetting_Laundry.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemSetting_Laundry_Tick);
            tmrMenuItemSetting_Laundry.Enabled = true;
            cn.write_Log("MenuItemSetting_Laundry", "0", "TelvaRio Started Successfully");

            // The Log suffix gives a separate timer from tmrMenuItemSetting above.
            tmrMenuItemSettingLog = new System.Timers.Timer();
            this.tmrMenuItemSettingLog.Interval = 1000 * 5;
            tmrMenuItemSettingLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemSettingLog_Tick);
            tmrMenuItemSettingLog.Enabled = true;
            cn.write_Log("MenuItemSettingLog", "0", "TelvaRio Started Successfully");

            // The Update suffix gives yet another separate timer; all MenuItemSetting variants
            // share only the 5000 ms period.
            tmrMenuItemSettingUpdate = new System.Timers.Timer();
            this.tmrMenuItemSettingUpdate.Interval = 1000 * 5;
            tmrMenuItemSettingUpdate.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemSettingUpdate_Tick);
            tmrMenuItemSettingUpdate.Enabled = true;
            cn.write_Log("MenuItemSettingUpdate", "0", "TelvaRio Started Successfully");

            // MenuItemsGroupSetting, with an s and no underscores, is distinct from
            // tmrMenuItem_Group_Setting above.
            tmrMenuItemsGroupSetting = new System.Timers.Timer();
            this.tmrMenuItemsGroupSetting.Interval = 1000 * 5;
            tmrMenuItemsGroupSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemsGroupSetting_Tick);
            tmrMenuItemsGroupSetting.Enabled = true;
            cn.write_Log("MenuItemsGroupSetting", "0", "TelvaRio Started Successfully");

            // tmrMenuItemType keeps the common five-second cadence.
            tmrMenuItemType = new System.Timers.Timer();
            this.tmrMenuItemType.Interval = 1000 * 5;
            tmrMenuItemType.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuItemType_Tick);
            tmrMenuItemType.Enabled = true;
            cn.write_Log("MenuItemType", "0", "TelvaRio Started Successfully");

            // MenuLevel, MenuLevel2 and MenuLevel3 are three separate timers, unrelated to the
            // MasterLevel ones above.
            tmrMenuLevel = new System.Timers.Timer();
            this.tmrMenuLevel.Interval = 1000 * 5;
            tmrMenuLevel.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuLevel_Tick);
            tmrMenuLevel.Enabled = true;
            cn.write_Log("MenuLevel", "0", "TelvaRio Started Successfully");

            // The numeric suffix 2 is part of the name, so the handler is tmrMenuLevel2_Tick.
            tmrMenuLevel2 = new System.Timers.Timer();
            this.tmrMenuLevel2.Interval = 1000 * 5;
            tmrMenuLevel2.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuLevel2_Tick);
            tmrMenuLevel2.Enabled = true;
            cn.write_Log("MenuLevel2", "0", "TelvaRio Started Successfully");

            // MenuLevel3 is independent of the other MenuLevel timers; their handlers can run
            // concurrently.
            tmrMenuLevel3 = new System.Timers.Timer();
            this.tmrMenuLevel3.Interval = 1000 * 5;
            tmrMenuLevel3.Elapsed += new System.Timers.ElapsedEventHandler(tmrMenuLevel3_Tick);
            tmrMenuLevel3.Enabled = true;
            cn.write_Log("MenuLevel3", "0", "TelvaRio Started Successfully");

            // tmrMMS_AddLossDamage is separate from tmrDept_AddLossDamage above.
            tmrMMS_AddLossDamage = new System.Timers.Timer();
            this.tmrMMS_AddLossDamage.Interval = 1000 * 5;
            tmrMMS_AddLossDamage.Elapsed += new System.Timers.ElapsedEventHandler(tmrMMS_AddLossDamage_Tick);
            tmrMMS_AddLossDamage.Enabled = true;
            cn.write_Log("MMS_AddLossDamage", "0", "TelvaRio Started Successfully");

            // Mobile_MSG and Mobile_MSG_Log below mirror the Email_MSG pair above, each as its own
            // timer.
            tmrMobile_MSG = new System.Timers.Timer();
            this.tmrMobile_MSG.Interval = 1000 * 5;
            tmrMobile_MSG.Elapsed += new System.Timers.ElapsedEventHandler(tmrMobile_MSG_Tick);
            tmrMobile_MSG.Enabled = true;
            cn.write_Log("Mobile_MSG", "0", "TelvaRio Started Successfully");

            // Tag "Mobile_MSG_Log" keeps both underscores of the field name.
            tmrMobile_MSG_Log = new System.Timers.Timer();
            this.tmrMobile_MSG_Log.Interval = 1000 * 5;
            tmrMobile_MSG_Log.Elapsed += new System.Timers.ElapsedEventHandler(tmrMobile_MSG_Log_Tick);
            tmrMobile_MSG_Log.Enabled = true;
            cn.write_Log("Mobile_MSG_Log", "0", "TelvaRio Started Successfully");

            // tmrNCDepartmentMaster is distinct from tmrDepartmentMaster above.
            tmrNCDepartmentMaster = new System.Timers.Timer();
            this.tmrNCDepartmentMaster.Interval = 1000 * 5;
            tmrNCDepartmentMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrNCDepartmentMaster_Tick);
            tmrNCDepartmentMaster.Enabled = true;
            cn.write_Log("NCDepartmentMaster", "0", "TelvaRio Started Successfully");

             // The extra space before the field name and the missing space before = do not change
             // meaning; this is an ordinary assignment.
             tmrNightAudit= new System.Timers.Timer();
            this.tmrNightAudit.Interval = 1000 * 5;
            tmrNightAudit.Elapsed += new System.Timers.ElapsedEventHandler(tmrNightAudit_Tick);
            tmrNightAudit.Enabled = true;
            cn.write_Log("NightAudit", "0", "TelvaRio Started Successfully");

            // tmrNightAuditCancel is separate from tmrNightAudit above, and its handler may run
            // while that one is running.
            tmrNightAuditCancel = new System.Timers.Timer();
            this.tmrNightAuditCancel.Interval = 1000 * 5;
            tmrNightAuditCancel.Elapsed += new System.Timers.ElapsedEventHandler(tmrNightAuditCancel_Tick);
            tmrNightAuditCancel.Enabled = true;
            cn.write_Log("NightAuditCancel", "0", "TelvaRio Started Successfully");

            // tmrOrderMaster starts a run of Order timers, each ticking independently every 5000
            // ms.
            tmrOrderMaster = new System.Timers.Timer();
            this.tmrOrderMaster.Interval = 1000 * 5;
            tmrOrderMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderMaster_Tick);
            tmrOrderMaster.Enabled = true;
            cn.write_Log("OrderMaster", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives its own handler, tmrOrderMasterBill_Tick.
            tmrOrderMasterBill = new System.Timers.Timer();
            this.tmrOrderMasterBill.Interval = 1000 * 5;
            tmrOrderMasterBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderMasterBill_Tick);
            tmrOrderMasterBill.Enabled = true;
            cn.write_Log("OrderMasterBill", "0", "TelvaRio Started Successfully");

            // The Log suffix gives a separate timer from tmrOrderMaster and tmrOrderMasterBill.
            tmrOrderMasterLog = new System.Timers.Timer();
            this.tmrOrderMasterLog.Interval = 1000 * 5;
            tmrOrderMasterLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderMasterLog_Tick);
            tmrOrderMasterLog.Enabled = true;
            cn.write_Log("OrderMasterLog", "0", "TelvaRio Started Successfully");

            // tmrOrderMasterReturn is distinct from tmrOrderTransactionReturn further down.
            tmrOrderMasterReturn = new System.Timers.Timer();
            this.tmrOrderMasterReturn.Interval = 1000 * 5;
            tmrOrderMasterReturn.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderMasterReturn_Tick);
            tmrOrderMasterReturn.Enabled = true;
            cn.write_Log("OrderMasterReturn", "0", "TelvaRio Started Successfully");

            // tmrOrderTransaction begins the Transaction variants of the Order timers.
            tmrOrderTransaction = new System.Timers.Timer();
            this.tmrOrderTransaction.Interval = 1000 * 5;
            tmrOrderTransaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderTransaction_Tick);
            tmrOrderTransaction.Enabled = true;
            cn.write_Log("OrderTransaction", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives its own handler; it shares only the period with
            // tmrOrderMasterBill.
            tmrOrderTransactionBill = new System.Timers.Timer();
            this.tmrOrderTransactionBill.Interval = 1000 * 5;
            tmrOrderTransactionBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderTransactionBill_Tick);
            tmrOrderTransactionBill.Enabled = true;
            cn.write_Log("OrderTransactionBill", "0", "TelvaRio Started Successfully");

            // The Copy suffix is kept as is in field, handler and tag.
            tmrOrderTransactionCopy = new System.Timers.Timer();
            this.tmrOrderTransactionCopy.Interval = 1000 * 5;
            tmrOrderTransactionCopy.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderTransactionCopy_Tick);
            tmrOrderTransactionCopy.Enabled = true;
            cn.write_Log("OrderTransactionCopy", "0", "TelvaRio Started Successfully");

            // OrderTransactionLog is independent of OrderMasterLog above.
            tmrOrderTransactionLog = new System.Timers.Timer();
            this.tmrOrderTransactionLog.Interval = 1000 * 5;
            tmrOrderTransactionLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderTransactionLog_Tick);
            tmrOrderTransactionLog.Enabled = true;
            cn.write_Log("OrderTransactionLog", "0", "TelvaRio Started Successfully");

            // tmrOrderTransactionReturn is the last Order timer; its start entry confirms that
            // every Order block completed.
            tmrOrderTransactionReturn = new System.Timers.Timer();
            this.tmrOrderTransactionReturn.Interval = 1000 * 5;
            tmrOrderTransactionReturn.Elapsed += new System.Timers.ElapsedEventHandler(tmrOrderTransactionReturn_Tick);
            tmrOrderTransactionReturn.Enabled = true;
            cn.write_Log("OrderTransactionReturn", "0", "TelvaRio Started Successfully");

            // Other_Services_Client begins a group whose names share the Other_Services_ prefix.
            tmrOther_Services_Client = new System.Timers.Timer();
            this.tmrOther_Services_Client.Interval = 1000 * 5;
            tmrOther_Services_Client.Elapsed += new System.Timers.ElapsedEventHandler(tmrOther_Services_Client_Tick);
            tmrOther_Services_Client.Enabled = true;
            cn.write_Log("Other_Services_Client", "0", "TelvaRio Started Successfully");

            // The Adv suffix gives a separate timer from tmrOther_Services_Client above.
            tmrOther_Services_ClientAdv = new System.Timers.Timer();
            this.tmrOther_Services_ClientAdv.Interval = 1000 * 5;
            tmrOther_Services_ClientAdv.Elapsed += new System.Timers.ElapsedEventHandler(tmrOther_Services_ClientAdv_Tick);
            tmrOther_Services_ClientAdv.Enabled = true;
            cn.write_Log("Other_Services_ClientAdv", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives another separate timer and handler.
            tmrOther_Services_ClientBill = new System.Timers.Timer();
            this.tmrOther_Services_ClientBill.Interval = 1000 * 5;
            tmrOther_Services_ClientBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrOther_Services_ClientBill_Tick);
            tmrOther_Services_ClientBill.Enabled = true;
            cn.write_Log("Other_Services_ClientBill", "0", "TelvaRio Started Successfully");

            // tmrOther_Services_Master is separate from tmrServices_Master further down.
            tmrOther_Services_Master = new System.Timers.Timer();
            this.tmrOther_Services_Master.Interval = 1000 * 5;
            tmrOther_Services_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrOther_Services_Master_Tick);
            tmrOther_Services_Master.Enabled = true;
            cn.write_Log("Other_Services_Master", "0", "TelvaRio Started Successfully");

            // tmrOutletMaster and tmrOutletMasterBill below are two timers.
            tmrOutletMaster = new System.Timers.Timer();
            this.tmrOutletMaster.Interval = 1000 * 5;
            tmrOutletMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrOutletMaster_Tick);
            tmrOutletMaster.Enabled = true;
            cn.write_Log("OutletMaster", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives its own handler, tmrOutletMasterBill_Tick.
            tmrOutletMasterBill = new System.Timers.Timer();
            this.tmrOutletMasterBill.Interval = 1000 * 5;
            tmrOutletMasterBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrOutletMasterBill_Tick);
            tmrOutletMasterBill.Enabled = true;
            cn.write_Log("OutletMasterBill", "0", "TelvaRio Started Successfully");

            // tmrPo_Instruction_Details keeps its underscores in handler and tag.
            tmrPo_Instruction_Details = new System.Timers.Timer();
            this.tmrPo_Instruction_Details.Interval = 1000 * 5;
            tmrPo_Instruction_Details.Elapsed += new System.Timers.ElapsedEventHandler(tmrPo_Instruction_Details_Tick);
            tmrPo_Instruction_Details.Enabled = true;
            cn.write_Log("Po_Instruction_Details", "0", "TelvaRio Started Successfully");

            // tmrPrinterBSK and tmrCancelBSK above share the BSK suffix but are unrelated timers.
            tmrPrinterBSK = new System.Timers.Timer();
            this.tmrPrinterBSK.Interval = 1000 * 5;
            tmrPrinterBSK.Elapsed += new System.Timers.ElapsedEventHandler(tmrPrinterBSK_Tick);
            tmrPrinterBSK.Enabled = true;
            cn.write_Log("PrinterBSK", "0", "TelvaRio Started Successfully");

            // tmrPrinterMaster is separate from tmrKotPrinterSetting above.
            tmrPrinterMaster = new System.Timers.Timer();
            this.tmrPrinterMaster.Interval = 1000 * 5;
            tmrPrinterMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrPrinterMaster_Tick);
            tmrPrinterMaster.Enabled = true;
            cn.write_Log("PrinterMaster", "0", "TelvaRio Started Successfully");

            // The missing space before = is cosmetic. tmrPurchase starts a run of Purchase timers.
            tmrPurchase= new System.Timers.Timer();
            this.tmrPurchase.Interval = 1000 * 5;
            tmrPurchase.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchase_Tick);
            tmrPurchase.Enabled = true;
            cn.write_Log("Purchase", "0", "TelvaRio Started Successfully");

            // Purchase_DetailsItem has its own handler and is independent of tmrPurchase above.
            tmrPurchase_DetailsItem = new System.Timers.Timer();
            this.tmrPurchase_DetailsItem.Interval = 1000 * 5;
            tmrPurchase_DetailsItem.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchase_DetailsItem_Tick);
            tmrPurchase_DetailsItem.Enabled = true;
            cn.write_Log("Purchase_DetailsItem", "0", "TelvaRio Started Successfully");

            // The uppercase _LOG suffix is kept exactly, so the handler must be
            // tmrPurchase_DetailsItem_LOG_Tick.
            tmrPurchase_DetailsItem_LOG = new System.Timers.Timer();
            this.tmrPurchase_DetailsItem_LOG.Interval = 1000 * 5;
            tmrPurchase_DetailsItem_LOG.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchase_DetailsItem_LOG_Tick);
            tmrPurchase_DetailsItem_LOG.Enabled = true;
            cn.write_Log("Purchase_DetailsItem_LOG", "0", "TelvaRio Started Successfully");

            // Purchase_LOG also uses uppercase LOG, unlike the Log suffix on most other timers.
            tmrPurchase_LOG = new System.Timers.Timer();
            this.tmrPurchase_LOG.Interval = 1000 * 5;
            tmrPurchase_LOG.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchase_LOG_Tick);
            tmrPurchase_LOG.Enabled = true;
            cn.write_Log("Purchase_LOG", "0", "TelvaRio Started Successfully");

            // tmrPurchaseOrder and tmrPurchaseOrderTrans below are separate timers.
            tmrPurchaseOrder = new System.Timers.Timer();
            this.tmrPurchaseOrder.Interval = 1000 * 5;
            tmrPurchaseOrder.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseOrder_Tick);
            tmrPurchaseOrder.Enabled = true;
            cn.write_Log("PurchaseOrder", "0", "TelvaRio Started Successfully");

            // The Trans suffix matches the style of DepartmentIndentGenerateTrans above; it is a
            // separate timer.
            tmrPurchaseOrderTrans = new System.Timers.Timer();
            this.tmrPurchaseOrderTrans.Interval = 1000 * 5;
            tmrPurchaseOrderTrans.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseOrderTrans_Tick);
            tmrPurchaseOrderTrans.Enabled = true;
            cn.write_Log("PurchaseOrderTrans", "0", "TelvaRio Started Successfully");

            // tmrPurchaseReturn begins the PurchaseReturn variants.
            tmrPurchaseReturn = new System.Timers.Timer();
            this.tmrPurchaseReturn.Interval = 1000 * 5;
            tmrPurchaseReturn.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseReturn_Tick);
            tmrPurchaseReturn.Enabled = true;
            cn.write_Log("PurchaseReturn", "0", "TelvaRio Started Successfully");

            // _Items gives a separate timer from tmrPurchaseReturn above.
            tmrPurchaseReturn_Items = new System.Timers.Timer();
            this.tmrPurchaseReturn_Items.Interval = 1000 * 5;
            tmrPurchaseReturn_Items.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseReturn_Items_Tick);
            tmrPurchaseReturn_Items.Enabled = true;
            cn.write_Log("PurchaseReturn_Items", "0", "TelvaRio Started Successfully");

            // _ItemsLog is distinct from PurchaseReturnLog below.
            tmrPurchaseReturn_ItemsLog = new System.Timers.Timer();
            this.tmrPurchaseReturn_ItemsLog.Interval = 1000 * 5;
            tmrPurchaseReturn_ItemsLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseReturn_ItemsLog_Tick);
            tmrPurchaseReturn_ItemsLog.Enabled = true;
            cn.write_Log("PurchaseReturn_ItemsLog", "0", "TelvaRio Started Successfully");

            // PurchaseReturnLog has no underscore and is separate from PurchaseReturn_ItemsLog
            // above.
            tmrPurchaseReturnLog = new System.Timers.Timer();
            this.tmrPurchaseReturnLog.Interval = 1000 * 5;
            tmrPurchaseReturnLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseReturnLog_Tick);
            tmrPurchaseReturnLog.Enabled = true;
            cn.write_Log("PurchaseReturnLog", "0", "TelvaRio Started Successfully");

            // tmrPurchaseTransaction is the last Purchase timer and ticks on the same 5000 ms
            // cycle.
            tmrPurchaseTransaction = new System.Timers.Timer();
            this.tmrPurchaseTransaction.Interval = 1000 * 5;
            tmrPurchaseTransaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrPurchaseTransaction_Tick);
            tmrPurchaseTransaction.Enabled = true;
            cn.write_Log("PurchaseTransaction", "0", "TelvaRio Started Successfully");

            // tmrQueryText runs independently of the Membership_Query timers above.
            tmrQueryText = new System.Timers.Timer();
            this.tmrQueryText.Interval = 1000 * 5;
            tmrQueryText.Elapsed += new System.Timers.ElapsedEventHandler(tmrQueryText_Tick);
            tmrQueryText.Enabled = true;
            cn.write_Log("QueryText", "0", "TelvaRio Started Successfully");

            // tmrReceptionMaster and tmrReceptionSetting below are two timers.
            tmrReceptionMaster = new System.Timers.Timer();
            this.tmrReceptionMaster.Interval = 1000 * 5;
            tmrReceptionMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrReceptionMaster_Tick);
            tmrReceptionMaster.Enabled = true;
            cn.write_Log("ReceptionMaster", "0", "TelvaRio Started Successfully");

            // The Setting suffix gives its own handler, tmrReceptionSetting_Tick.
            tmrReceptionSetting = new System.Timers.Timer();
            this.tmrReceptionSetting.Interval = 1000 * 5;
            tmrReceptionSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrReceptionSetting_Tick);
            tmrReceptionSetting.Enabled = true;
            cn.write_Log("ReceptionSetting", "0", "TelvaRio Started Successfully");

            // Recipe_ItemStockRateSetting is unrelated to the tbl_recipe_* timers further down.
            tmrRecipe_ItemStockRateSetting = new System.Timers.Timer();
            this.tmrRecipe_ItemStockRateSetting.Interval = 1000 * 5;
            tmrRecipe_ItemStockRateSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrRecipe_ItemStockRateSetting_Tick);
            tmrRecipe_ItemStockRateSetting.Enabled = true;
            cn.write_Log("Recipe_ItemStockRateSetting", "0", "TelvaRio Started Successfully");

            // tmrReminderMaster keeps the shared five-second cadence.
            tmrReminderMaster = new System.Timers.Timer();
            this.tmrReminderMaster.Interval = 1000 * 5;
            tmrReminderMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrReminderMaster_Tick);
            tmrReminderMaster.Enabled = true;
            cn.write_Log("ReminderMaster", "0", "TelvaRio Started Successfully");

            // RequirementDepartment and RequirementDepartmentTrans below are separate timers.
            tmrRequirementDepartment = new System.Timers.Timer();
            this.tmrRequirementDepartment.Interval = 1000 * 5;
            tmrRequirementDepartment.Elapsed += new System.Timers.ElapsedEventHandler(tmrRequirementDepartment_Tick);
            tmrRequirementDepartment.Enabled = true;
            cn.write_Log("RequirementDepartment", "0", "TelvaRio Started Successfully");

            // The Trans suffix again marks a separate field, handler and tag.
            tmrRequirementDepartmentTrans = new System.Timers.Timer();
            this.tmrRequirementDepartmentTrans.Interval = 1000 * 5;
            tmrRequirementDepartmentTrans.Elapsed += new System.Timers.ElapsedEventHandler(tmrRequirementDepartmentTrans_Tick);
            tmrRequirementDepartmentTrans.Enabled = true;
            cn.write_Log("RequirementDepartmentTrans", "0", "TelvaRio Started Successfully");

            // Room_Linked and Room_Linked_Booking below are two timers.
            tmrRoom_Linked = new System.Timers.Timer();
            this.tmrRoom_Linked.Interval = 1000 * 5;
            tmrRoom_Linked.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoom_Linked_Tick);
            tmrRoom_Linked.Enabled = true;
            cn.write_Log("Room_Linked", "0", "TelvaRio Started Successfully");

            // _Booking extends the name into another separate timer, distinct from
            // tmrRoomBookingMaster below.
            tmrRoom_Linked_Booking = new System.Timers.Timer();
            this.tmrRoom_Linked_Booking.Interval = 1000 * 5;
            tmrRoom_Linked_Booking.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoom_Linked_Booking_Tick);
            tmrRoom_Linked_Booking.Enabled = true;
            cn.write_Log("Room_Linked_Booking", "0", "TelvaRio Started Successfully");

            // tmrRoomBookingMaster has no underscores and is unrelated to tmrtblBooking further
            // down.
            tmrRoomBookingMaster = new System.Timers.Timer();
            this.tmrRoomBookingMaster.Interval = 1000 * 5;
            tmrRoomBookingMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomBookingMaster_Tick);
            tmrRoomBookingMaster.Enabled = true;
            cn.write_Log("RoomBookingMaster", "0", "TelvaRio Started Successfully");

            // tmrRoomCategoryMaster is separate from tmrCategoryMaster above.
            tmrRoomCategoryMaster = new System.Timers.Timer();
            this.tmrRoomCategoryMaster.Interval = 1000 * 5;
            tmrRoomCategoryMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomCategoryMaster_Tick);
            tmrRoomCategoryMaster.Enabled = true;
            cn.write_Log("RoomCategoryMaster", "0", "TelvaRio Started Successfully");

            // tmrRoomDailyMaster begins the RoomDailyMaster variants, each with its own handler.
            tmrRoomDailyMaster = new System.Timers.Timer();
            this.tmrRoomDailyMaster.Interval = 1000 * 5;
            tmrRoomDailyMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMaster_Tick);
            tmrRoomDailyMaster.Enabled = true;
            cn.write_Log("RoomDailyMaster", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives a separate timer from tmrRoomDailyMaster above.
            tmrRoomDailyMasterBill = new System.Timers.Timer();
            this.tmrRoomDailyMasterBill.Interval = 1000 * 5;
            tmrRoomDailyMasterBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMasterBill_Tick);
            tmrRoomDailyMasterBill.Enabled = true;
            cn.write_Log("RoomDailyMasterBill", "0", "TelvaRio Started Successfully");

            // The Lnk suffix matches the style of GuestMasterLnk above; it is a separate timer.
            tmrRoomDailyMasterLnk = new System.Timers.Timer();
            this.tmrRoomDailyMasterLnk.Interval = 1000 * 5;
            tmrRoomDailyMasterLnk.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMasterLnk_Tick);
            tmrRoomDailyMasterLnk.Enabled = true;
            cn.write_Log("RoomDailyMasterLnk", "0", "TelvaRio Started Successfully");

            // The Log suffix gives its own handler, tmrRoomDailyMasterLog_Tick.
            tmrRoomDailyMasterLog = new System.Timers.Timer();
            this.tmrRoomDailyMasterLog.Interval = 1000 * 5;
            tmrRoomDailyMasterLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMasterLog_Tick);
            tmrRoomDailyMasterLog.Enabled = true;
            cn.write_Log("RoomDailyMasterLog", "0", "TelvaRio Started Successfully");

            // The lowercase _delete suffix is kept exactly in field, handler and tag.
            tmrRoomDailyMasterLog_delete = new System.Timers.Timer();
            this.tmrRoomDailyMasterLog_delete.Interval = 1000 * 5;
            tmrRoomDailyMasterLog_delete.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMasterLog_delete_Tick);
            tmrRoomDailyMasterLog_delete.Enabled = true;
            cn.write_Log("RoomDailyMasterLog_delete", "0", "TelvaRio Started Successfully");

            // The Reservation suffix gives a timer separate from tmrGuestMasterReservation above.
            tmrRoomDailyMasterReservation = new System.Timers.Timer();
            this.tmrRoomDailyMasterReservation.Interval = 1000 * 5;
            tmrRoomDailyMasterReservation.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomDailyMasterReservation_Tick);
            tmrRoomDailyMasterReservation.Enabled = true;
            cn.write_Log("RoomDailyMasterReservation", "0", "TelvaRio Started Successfully");

            // tmrRoomNoMaster keeps the common 5000 ms period.
            tmrRoomNoMaster = new System.Timers.Timer();
            this.tmrRoomNoMaster.Interval = 1000 * 5;
            tmrRoomNoMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomNoMaster_Tick);
            tmrRoomNoMaster.Enabled = true;
            cn.write_Log("RoomNoMaster", "0", "TelvaRio Started Successfully");

            // tmrRoomPlanTypeMaster is independent of tmrRoomTypeMaster below.
            tmrRoomPlanTypeMaster = new System.Timers.Timer();
            this.tmrRoomPlanTypeMaster.Interval = 1000 * 5;
            tmrRoomPlanTypeMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomPlanTypeMaster_Tick);
            tmrRoomPlanTypeMaster.Enabled = true;
            cn.write_Log("RoomPlanTypeMaster", "0", "TelvaRio Started Successfully");

            // tmrRoomShift ticks independently of all other Room timers.
            tmrRoomShift = new System.Timers.Timer();
            this.tmrRoomShift.Interval = 1000 * 5;
            tmrRoomShift.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomShift_Tick);
            tmrRoomShift.Enabled = true;
            cn.write_Log("RoomShift", "0", "TelvaRio Started Successfully");

            // tmrRoomTariffMaster has its own handler and tag.
            tmrRoomTariffMaster = new System.Timers.Timer();
            this.tmrRoomTariffMaster.Interval = 1000 * 5;
            tmrRoomTariffMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomTariffMaster_Tick);
            tmrRoomTariffMaster.Enabled = true;
            cn.write_Log("RoomTariffMaster", "0", "TelvaRio Started Successfully");

            // tmrRoomTypeMaster is distinct from tmrRoomPlanTypeMaster above.
            tmrRoomTypeMaster = new System.Timers.Timer();
            this.tmrRoomTypeMaster.Interval = 1000 * 5;
            tmrRoomTypeMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrRoomTypeMaster_Tick);
            tmrRoomTypeMaster.Enabled = true;
            cn.write_Log("RoomTypeMaster", "0", "TelvaRio Started Successfully");

            // SerialNoCR and SerialNoSetting below are two timers.
            tmrSerialNoCR = new System.Timers.Timer();
            this.tmrSerialNoCR.Interval = 1000 * 5;
            tmrSerialNoCR.Elapsed += new System.Timers.ElapsedEventHandler(tmrSerialNoCR_Tick);
            tmrSerialNoCR.Enabled = true;
            cn.write_Log("SerialNoCR", "0", "TelvaRio Started Successfully");

            // The Setting suffix gives its own handler, tmrSerialNoSetting_Tick.
            tmrSerialNoSetting = new System.Timers.Timer();
            this.tmrSerialNoSetting.Interval = 1000 * 5;
            tmrSerialNoSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrSerialNoSetting_Tick);
            tmrSerialNoSetting.Enabled = true;
            cn.write_Log("SerialNoSetting", "0", "TelvaRio Started Successfully");

            // Service_Booking_* (singular) and Services_Booking_* (plural, further down) are two
            // parallel groups of distinct timers.
            tmrService_Booking_Master = new System.Timers.Timer();
            this.tmrService_Booking_Master.Interval = 1000 * 5;
            tmrService_Booking_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrService_Booking_Master_Tick);
            tmrService_Booking_Master.Enabled = true;
            cn.write_Log("Service_Booking_Master", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives a separate timer from tmrService_Booking_Master above.
            tmrService_Booking_MasterBill = new System.Timers.Timer();
            this.tmrService_Booking_MasterBill.Interval = 1000 * 5;
            tmrService_Booking_MasterBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrService_Booking_MasterBill_Tick);
            tmrService_Booking_MasterBill.Enabled = true;
            cn.write_Log("Service_Booking_MasterBill", "0", "TelvaRio Started Successfully");

            // The singular Service_Booking_Transaction is distinct from the plural
            // Services_Booking_Transaction below.
            tmrService_Booking_Transaction = new System.Timers.Timer();
            this.tmrService_Booking_Transaction.Interval = 1000 * 5;
            tmrService_Booking_Transaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrService_Booking_Transaction_Tick);
            tmrService_Booking_Transaction.Enabled = true;
            cn.write_Log("Service_Booking_Transaction", "0", "TelvaRio Started Successfully");

            // This start entry is tagged "Service_Booking_TransactionBill"; the plural counterpart
            // logs its own tag.
            tmrService_Booking_TransactionBill = new System.Timers.Timer();
            this.tmrService_Booking_TransactionBill.Interval = 1000 * 5;
            tmrService_Booking_TransactionBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrService_Booking_TransactionBill_Tick);
            tmrService_Booking_TransactionBill.Enabled = true;
            cn.write_Log("Service_Booking_TransactionBill", "0", "TelvaRio Started Successfully");

            // Plural Services_Booking_Master differs by one letter from tmrService_Booking_Master
            // above, and both timers run.
            tmrServices_Booking_Master = new System.Timers.Timer();
            this.tmrServices_Booking_Master.Interval = 1000 * 5;
            tmrServices_Booking_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Booking_Master_Tick);
            tmrServices_Booking_Master.Enabled = true;
            cn.write_Log("Services_Booking_Master", "0", "TelvaRio Started Successfully");

            // The plural Bill variant has its own handler, tmrServices_Booking_MasterBill_Tick.
            tmrServices_Booking_MasterBill = new System.Timers.Timer();
            this.tmrServices_Booking_MasterBill.Interval = 1000 * 5;
            tmrServices_Booking_MasterBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Booking_MasterBill_Tick);
            tmrServices_Booking_MasterBill.Enabled = true;
            cn.write_Log("Services_Booking_MasterBill", "0", "TelvaRio Started Successfully");

            // The plural Transaction variant runs alongside the singular one above; their handlers
            // may overlap.
            tmrServices_Booking_Transaction = new System.Timers.Timer();
            this.tmrServices_Booking_Transaction.Interval = 1000 * 5;
            tmrServices_Booking_Transaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Booking_Transaction_Tick);
            tmrServices_Booking_Transaction.Enabled = true;
            cn.write_Log("Services_Booking_Transaction", "0", "TelvaRio Started Successfully");

            // The plural TransactionBill variant closes this group.
            tmrServices_Booking_TransactionBill = new System.Timers.Timer();
            this.tmrServices_Booking_TransactionBill.Interval = 1000 * 5;
            tmrServices_Booking_TransactionBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Booking_TransactionBill_Tick);
            tmrServices_Booking_TransactionBill.Enabled = true;
            cn.write_Log("Services_Booking_TransactionBill", "0", "TelvaRio Started Successfully");

            // tmrServices_Master is separate from tmrOther_Services_Master above.
            tmrServices_Master = new System.Timers.Timer();
            this.tmrServices_Master.Interval = 1000 * 5;
            tmrServices_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Master_Tick);
            tmrServices_Master.Enabled = true;
            cn.write_Log("Services_Master", "0", "TelvaRio Started Successfully");

            // tmrServices_Transaction has no Booking in its name and is distinct from both
            // Booking_Transaction timers.
            tmrServices_Transaction = new System.Timers.Timer();
            this.tmrServices_Transaction.Interval = 1000 * 5;
            tmrServices_Transaction.Elapsed += new System.Timers.ElapsedEventHandler(tmrServices_Transaction_Tick);
            tmrServices_Transaction.Enabled = true;
            cn.write_Log("Services_Transaction", "0", "TelvaRio Started Successfully");

            // SettlementDepartment and SettlementDepartment2 below are separate timers.
            tmrSettlementDepartment = new System.Timers.Timer();
            this.tmrSettlementDepartment.Interval = 1000 * 5;
            tmrSettlementDepartment.Elapsed += new System.Timers.ElapsedEventHandler(tmrSettlementDepartment_Tick);
            tmrSettlementDepartment.Enabled = true;
            cn.write_Log("SettlementDepartment", "0", "TelvaRio Started Successfully");

            // The suffix 2 is part of the name, so the handler is tmrSettlementDepartment2_Tick.
            tmrSettlementDepartment2 = new System.Timers.Timer();
            this.tmrSettlementDepartment2.Interval = 1000 * 5;
            tmrSettlementDepartment2.Elapsed += new System.Timers.ElapsedEventHandler(tmrSettlementDepartment2_Tick);
            tmrSettlementDepartment2.Enabled = true;
            cn.write_Log("SettlementDepartment2", "0", "TelvaRio Started Successfully");

            // The Log variant of SettlementDepartment2 is distinct from SettlementDepartmentLog
            // below.
            tmrSettlementDepartment2Log = new System.Timers.Timer();
            this.tmrSettlementDepartment2Log.Interval = 1000 * 5;
            tmrSettlementDepartment2Log.Elapsed += new System.Timers.ElapsedEventHandler(tmrSettlementDepartment2Log_Tick);
            tmrSettlementDepartment2Log.Enabled = true;
            cn.write_Log("SettlementDepartment2Log", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives its own handler, separate from TaxationDepartmentBill further
            // down.
            tmrSettlementDepartmentBill = new System.Timers.Timer();
            this.tmrSettlementDepartmentBill.Interval = 1000 * 5;
            tmrSettlementDepartmentBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrSettlementDepartmentBill_Tick);
            tmrSettlementDepartmentBill.Enabled = true;
            cn.write_Log("SettlementDepartmentBill", "0", "TelvaRio Started Successfully");

            // SettlementDepartmentLog has no 2 and differs from SettlementDepartment2Log above.
            tmrSettlementDepartmentLog = new System.Timers.Timer();
            this.tmrSettlementDepartmentLog.Interval = 1000 * 5;
            tmrSettlementDepartmentLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrSettlementDepartmentLog_Tick);
            tmrSettlementDepartmentLog.Enabled = true;
            cn.write_Log("SettlementDepartmentLog", "0", "TelvaRio Started Successfully");

            // SMSSettingMaster follows the same shape as EmailSettingMaster above.
            tmrSMSSettingMaster = new System.Timers.Timer();
            this.tmrSMSSettingMaster.Interval = 1000 * 5;
            tmrSMSSettingMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrSMSSettingMaster_Tick);
            tmrSMSSettingMaster.Enabled = true;
            cn.write_Log("SMSSettingMaster", "0", "TelvaRio Started Successfully");

            // tmrStockItemMaster keeps the shared cadence.
            tmrStockItemMaster = new System.Timers.Timer();
            this.tmrStockItemMaster.Interval = 1000 * 5;
            tmrStockItemMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrStockItemMaster_Tick);
            tmrStockItemMaster.Enabled = true;
            cn.write_Log("StockItemMaster", "0", "TelvaRio Started Successfully");

            // tmrSubCategoryMaster is separate from tmrCategoryMaster above.
            tmrSubCategoryMaster = new System.Timers.Timer();
            this.tmrSubCategoryMaster.Interval = 1000 * 5;
            tmrSubCategoryMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrSubCategoryMaster_Tick);
            tmrSubCategoryMaster.Enabled = true;
            cn.write_Log("SubCategoryMaster", "0", "TelvaRio Started Successfully");

            // tmrSubUnitMaster is distinct from tmrUnit_Master further down.
            tmrSubUnitMaster = new System.Timers.Timer();
            this.tmrSubUnitMaster.Interval = 1000 * 5;
            tmrSubUnitMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrSubUnitMaster_Tick);
            tmrSubUnitMaster.Enabled = true;
            cn.write_Log("SubUnitMaster", "0", "TelvaRio Started Successfully");

            // Supplier_Item_Setting keeps its underscores in handler and tag.
            tmrSupplier_Item_Setting = new System.Timers.Timer();
            this.tmrSupplier_Item_Setting.Interval = 1000 * 5;
            tmrSupplier_Item_Setting.Elapsed += new System.Timers.ElapsedEventHandler(tmrSupplier_Item_Setting_Tick);
            tmrSupplier_Item_Setting.Enabled = true;
            cn.write_Log("Supplier_Item_Setting", "0", "TelvaRio Started Successfully");

            // tmrTable_Master and tmrTableAccess below are separate timers.
            tmrTable_Master = new System.Timers.Timer();
            this.tmrTable_Master.Interval = 1000 * 5;
            tmrTable_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrTable_Master_Tick);
            tmrTable_Master.Enabled = true;
            cn.write_Log("Table_Master", "0", "TelvaRio Started Successfully");

            // tmrTableAccess has no underscore, unlike Table_Master above.
            tmrTableAccess = new System.Timers.Timer();
            this.tmrTableAccess.Interval = 1000 * 5;
            tmrTableAccess.Elapsed += new System.Timers.ElapsedEventHandler(tmrTableAccess_Tick);
            tmrTableAccess.Enabled = true;
            cn.write_Log("TableAccess", "0", "TelvaRio Started Successfully");

            // TaxationDepartment and TaxationDepartmentBill below are two timers.
            tmrTaxationDepartment = new System.Timers.Timer();
            this.tmrTaxationDepartment.Interval = 1000 * 5;
            tmrTaxationDepartment.Elapsed += new System.Timers.ElapsedEventHandler(tmrTaxationDepartment_Tick);
            tmrTaxationDepartment.Enabled = true;
            cn.write_Log("TaxationDepartment", "0", "TelvaRio Started Successfully");

            // The Bill suffix gives its own handler, tmrTaxationDepartmentBill_Tick.
            tmrTaxationDepartmentBill = new System.Timers.Timer();
            this.tmrTaxationDepartmentBill.Interval = 1000 * 5;
            tmrTaxationDepartmentBill.Elapsed += new System.Timers.ElapsedEventHandler(tmrTaxationDepartmentBill_Tick);
            tmrTaxationDepartmentBill.Enabled = true;
            cn.write_Log("TaxationDepartmentBill", "0", "TelvaRio Started Successfully");

            // TaxLogMaster and TaxLogTrans below are separate timers.
            tmrTaxLogMaster = new System.Timers.Timer();
            this.tmrTaxLogMaster.Interval = 1000 * 5;
            tmrTaxLogMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrTaxLogMaster_Tick);
            tmrTaxLogMaster.Enabled = true;
            cn.write_Log("TaxLogMaster", "0", "TelvaRio Started Successfully");

            // The Trans suffix again marks a separate timer and handler.
            tmrTaxLogTrans = new System.Timers.Timer();
            this.tmrTaxLogTrans.Interval = 1000 * 5;
            tmrTaxLogTrans.Elapsed += new System.Timers.ElapsedEventHandler(tmrTaxLogTrans_Tick);
            tmrTaxLogTrans.Enabled = true;
            cn.write_Log("TaxLogTrans", "0", "TelvaRio Started Successfully");

            // tmrTaxMaster is independent of the TaxLog timers above.
            tmrTaxMaster = new System.Timers.Timer();
            this.tmrTaxMaster.Interval = 1000 * 5;
            tmrTaxMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrTaxMaster_Tick);
            tmrTaxMaster.Enabled = true;
            cn.write_Log("TaxMaster", "0", "TelvaRio Started Successfully");

            // The uppercase TBL_ prefix is kept exactly; the casing of TBL, tbl and Tbl varies
            // across the following blocks.
            tmrTBL_DiscountUserRights = new System.Timers.Timer();
            this.tmrTBL_DiscountUserRights.Interval = 1000 * 5;
            tmrTBL_DiscountUserRights.Elapsed += new System.Timers.ElapsedEventHandler(tmrTBL_DiscountUserRights_Tick);
            tmrTBL_DiscountUserRights.Enabled = true;
            cn.write_Log("TBL_DiscountUserRights", "0", "TelvaRio Started Successfully");

            // The lowercase tbl_ prefix makes this field distinct from tmrHouseKeeping above.
            tmrtbl_HouseKeeping_Consumption = new System.Timers.Timer();
            this.tmrtbl_HouseKeeping_Consumption.Interval = 1000 * 5;
            tmrtbl_HouseKeeping_Consumption.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_HouseKeeping_Consumption_Tick);
            tmrtbl_HouseKeeping_Consumption.Enabled = true;
            cn.write_Log("tbl_HouseKeeping_Consumption", "0", "TelvaRio Started Successfully");

            // All-lowercase tbl_item_barcode_master is kept as is in handler and tag.
            tmrtbl_item_barcode_master = new System.Timers.Timer();
            this.tmrtbl_item_barcode_master.Interval = 1000 * 5;
            tmrtbl_item_barcode_master.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_item_barcode_master_Tick);
            tmrtbl_item_barcode_master.Enabled = true;
            cn.write_Log("tbl_item_barcode_master", "0", "TelvaRio Started Successfully");

            // The spelling Tbl_Item_Westage_master, with its mixed casing, is used as it stands.
            tmrTbl_Item_Westage_master = new System.Timers.Timer();
            this.tmrTbl_Item_Westage_master.Interval = 1000 * 5;
            tmrTbl_Item_Westage_master.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_Item_Westage_master_Tick);
            tmrTbl_Item_Westage_master.Enabled = true;
            cn.write_Log("Tbl_Item_Westage_master", "0", "TelvaRio Started Successfully");

            // tbl_lost_found_item ticks on its own cycle.
            tmrtbl_lost_found_item = new System.Timers.Timer();
            this.tmrtbl_lost_found_item.Interval = 1000 * 5;
            tmrtbl_lost_found_item.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_lost_found_item_Tick);
            tmrtbl_lost_found_item.Enabled = true;
            cn.write_Log("tbl_lost_found_item", "0", "TelvaRio Started Successfully");

            // The spelling Varification is carried through field, handler and tag here as well.
            tmrTBL_Physical_Stock_Varification = new System.Timers.Timer();
            this.tmrTBL_Physical_Stock_Varification.Interval = 1000 * 5;
            tmrTBL_Physical_Stock_Varification.Elapsed += new System.Timers.ElapsedEventHandler(tmrTBL_Physical_Stock_Varification_Tick);
            tmrTBL_Physical_Stock_Varification.Enabled = true;
            cn.write_Log("TBL_Physical_Stock_Varification", "0", "TelvaRio Started Successfully");

            // tbl_primaryGroup_heads keeps its mixed casing across all three names.
            tmrtbl_primaryGroup_heads = new System.Timers.Timer();
            this.tmrtbl_primaryGroup_heads.Interval = 1000 * 5;
            tmrtbl_primaryGroup_heads.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_primaryGroup_heads_Tick);
            tmrtbl_primaryGroup_heads.Enabled = true;
            cn.write_Log("tbl_primaryGroup_heads", "0", "TelvaRio Started Successfully");

            // TBL_Recipe_Consumption is distinct from the lowercase tbl_recipe_* timers below.
            tmrTBL_Recipe_Consumption = new System.Timers.Timer();
            this.tmrTBL_Recipe_Consumption.Interval = 1000 * 5;
            tmrTBL_Recipe_Consumption.Elapsed += new System.Timers.ElapsedEventHandler(tmrTBL_Recipe_Consumption_Tick);
            tmrTBL_Recipe_Consumption.Enabled = true;
            cn.write_Log("TBL_Recipe_Consumption", "0", "TelvaRio Started Successfully");

            // tbl_recipe_items_master begins a run of recipe item timers.
            tmrtbl_recipe_items_master = new System.Timers.Timer();
            this.tmrtbl_recipe_items_master.Interval = 1000 * 5;
            tmrtbl_recipe_items_master.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_recipe_items_master_Tick);
            tmrtbl_recipe_items_master.Enabled = true;
            cn.write_Log("tbl_recipe_items_master", "0", "TelvaRio Started Successfully");

            // The _log suffix, lowercase here, gives a separate timer.
            tmrtbl_recipe_items_master_log = new System.Timers.Timer();
            this.tmrtbl_recipe_items_master_log.Interval = 1000 * 5;
            tmrtbl_recipe_items_master_log.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_recipe_items_master_log_Tick);
            tmrtbl_recipe_items_master_log.Enabled = true;
            cn.write_Log("tbl_recipe_items_master_log", "0", "TelvaRio Started Successfully");

            // The _Report suffix gives another separate timer and handler.
            tmrtbl_recipe_items_master_Report = new System.Timers.Timer();
            this.tmrtbl_recipe_items_master_Report.Interval = 1000 * 5;
            tmrtbl_recipe_items_master_Report.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_recipe_items_master_Report_Tick);
            tmrtbl_recipe_items_master_Report.Enabled = true;
            cn.write_Log("tbl_recipe_items_master_Report", "0", "TelvaRio Started Successfully");

            // tbl_recipe_master is distinct from tbl_recipe_items_master above.
            tmrtbl_recipe_master = new System.Timers.Timer();
            this.tmrtbl_recipe_master.Interval = 1000 * 5;
            tmrtbl_recipe_master.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_recipe_master_Tick);
            tmrtbl_recipe_master.Enabled = true;
            cn.write_Log("tbl_recipe_master", "0", "TelvaRio Started Successfully");

            // The _Log suffix here is capitalized, unlike the items _log above; each name is kept
            // as it stands.
            tmrtbl_recipe_master_Log = new System.Timers.Timer();
            this.tmrtbl_recipe_master_Log.Interval = 1000 * 5;
            tmrtbl_recipe_master_Log.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_recipe_master_Log_Tick);
            tmrtbl_recipe_master_Log.Enabled = true;
            cn.write_Log("tbl_recipe_master_Log", "0", "TelvaRio Started Successfully");

            // tbl_Room_inventory is unrelated to the Room timers above and has its own handler.
            tmrtbl_Room_inventory = new System.Timers.Timer();
            this.tmrtbl_Room_inventory.Interval = 1000 * 5;
            tmrtbl_Room_inventory.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_Room_inventory_Tick);
            tmrtbl_Room_inventory.Enabled = true;
            cn.write_Log("tbl_Room_inventory", "0", "TelvaRio Started Successfully");

            // Tbl_StatusAll keeps the Tbl casing.
            tmrTbl_StatusAll = new System.Timers.Timer();
            this.tmrTbl_StatusAll.Interval = 1000 * 5;
            tmrTbl_StatusAll.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_StatusAll_Tick);
            tmrTbl_StatusAll.Enabled = true;
            cn.write_Log("Tbl_StatusAll", "0", "TelvaRio Started Successfully");

            // tbl_User_Editing_Rights is separate from tmrUserRights further down.
            tmrtbl_User_Editing_Rights = new System.Timers.Timer();
            this.tmrtbl_User_Editing_Rights.Interval = 1000 * 5;
            tmrtbl_User_Editing_Rights.Elapsed += new System.Timers.ElapsedEventHandler(tmrtbl_User_Editing_Rights_Tick);
            tmrtbl_User_Editing_Rights.Enabled = true;
            cn.write_Log("tbl_User_Editing_Rights", "0", "TelvaRio Started Successfully");

            // TBL_Void_Reason_Master follows the uppercase TBL_ style.
            tmrTBL_Void_Reason_Master = new System.Timers.Timer();
            this.tmrTBL_Void_Reason_Master.Interval = 1000 * 5;
            tmrTBL_Void_Reason_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrTBL_Void_Reason_Master_Tick);
            tmrTBL_Void_Reason_Master.Enabled = true;
            cn.write_Log("TBL_Void_Reason_Master", "0", "TelvaRio Started Successfully");

            // Tbl_Voucher_Master begins a run of Voucher timers.
            tmrTbl_Voucher_Master = new System.Timers.Timer();
            this.tmrTbl_Voucher_Master.Interval = 1000 * 5;
            tmrTbl_Voucher_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_Voucher_Master_Tick);
            tmrTbl_Voucher_Master.Enabled = true;
            cn.write_Log("Tbl_Voucher_Master", "0", "TelvaRio Started Successfully");

            // The Delete suffix gives a separate timer from Tbl_Voucher_Master above.
            tmrTbl_Voucher_MasterDelete = new System.Timers.Timer();
            this.tmrTbl_Voucher_MasterDelete.Interval = 1000 * 5;
            tmrTbl_Voucher_MasterDelete.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_Voucher_MasterDelete_Tick);
            tmrTbl_Voucher_MasterDelete.Enabled = true;
            cn.write_Log("Tbl_Voucher_MasterDelete", "0", "TelvaRio Started Successfully");


            // DeleteSp extends Delete into yet another separate timer and handler.
            tmrTbl_Voucher_MasterDeleteSp = new System.Timers.Timer();
            this.tmrTbl_Voucher_MasterDeleteSp.Interval = 1000 * 5;
            tmrTbl_Voucher_MasterDeleteSp.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_Voucher_MasterDeleteSp_Tick);
            tmrTbl_Voucher_MasterDeleteSp.Enabled = true;
            cn.write_Log("Tbl_Voucher_MasterDeleteSp", "0", "TelvaRio Started Successfully");

            // The Log suffix gives the last Voucher timer its own handler.
            tmrTbl_Voucher_MasterLog = new System.Timers.Timer();
            this.tmrTbl_Voucher_MasterLog.Interval = 1000 * 5;
            tmrTbl_Voucher_MasterLog.Elapsed += new System.Timers.ElapsedEventHandler(tmrTbl_Voucher_MasterLog_Tick);
            tmrTbl_Voucher_MasterLog.Enabled = true;
            cn.write_Log("Tbl_Voucher_MasterLog", "0", "TelvaRio Started Successfully");



            // tmrtblBooking is unrelated to tmrRoomBookingMaster and Banquet_Booking above.
            tmrtblBooking = new System.Timers.Timer();
            this.tmrtblBooking.Interval = 1000 * 5;
            tmrtblBooking.Elapsed += new System.Timers.ElapsedEventHandler(tmrtblBooking_Tick);
            tmrtblBooking.Enabled = true;
            cn.write_Log("tblBooking", "0", "TelvaRio Started Successfully");

            // tmrtblClient and tmrtblClientRenew below are two timers.
            tmrtblClient = new System.Timers.Timer();
            this.tmrtblClient.Interval = 1000 * 5;
            tmrtblClient.Elapsed += new System.Timers.ElapsedEventHandler(tmrtblClient_Tick);
            tmrtblClient.Enabled = true;
            cn.write_Log("tblClient", "0", "TelvaRio Started Successfully");

            // The Renew suffix gives its own handler, tmrtblClientRenew_Tick.
            tmrtblClientRenew = new System.Timers.Timer();
            this.tmrtblClientRenew.Interval = 1000 * 5;
            tmrtblClientRenew.Elapsed += new System.Timers.ElapsedEventHandler(tmrtblClientRenew_Tick);
            tmrtblClientRenew.Enabled = true;
            cn.write_Log("tblClientRenew", "0", "TelvaRio Started Successfully");

            // The uppercase TBL prefix is kept in TBLFieldSetting.
            tmrTBLFieldSetting = new System.Timers.Timer();
            this.tmrTBLFieldSetting.Interval = 1000 * 5;
            tmrTBLFieldSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrTBLFieldSetting_Tick);
            tmrTBLFieldSetting.Enabled = true;
            cn.write_Log("TBLFieldSetting", "0", "TelvaRio Started Successfully");

            // TblKotTransfer is separate from tmrKotPrinterSetting above.
            tmrTblKotTransfer = new System.Timers.Timer();
            this.tmrTblKotTransfer.Interval = 1000 * 5;
            tmrTblKotTransfer.Elapsed += new System.Timers.ElapsedEventHandler(tmrTblKotTransfer_Tick);
            tmrTblKotTransfer.Enabled = true;
            cn.write_Log("TblKotTransfer", "0", "TelvaRio Started Successfully");

            // tmrtblMenuItemSetting is distinct from tmrMenuItemSetting above and logs its own
            // tag.
            tmrtblMenuItemSetting = new System.Timers.Timer();
            this.tmrtblMenuItemSetting.Interval = 1000 * 5;
            tmrtblMenuItemSetting.Elapsed += new System.Timers.ElapsedEventHandler(tmrtblMenuItemSetting_Tick);
            tmrtblMenuItemSetting.Enabled = true;
            cn.write_Log("tblMenuItemSetting", "0", "TelvaRio Started Successfully");

            // tblOffersSend ticks independently of the FnBOffer timers above.
            tmrtblOffersSend = new System.Timers.Timer();
            this.tmrtblOffersSend.Interval = 1000 * 5;
            tmrtblOffersSend.Elapsed += new System.Timers.ElapsedEventHandler(tmrtblOffersSend_Tick);
            tmrtblOffersSend.Enabled = true;
            cn.write_Log("tblOffersSend", "0", "TelvaRio Started Successfully");

            // tmrTelephoneDirectory keeps the common 5000 ms period.
            tmrTelephoneDirectory = new System.Timers.Timer();
            this.tmrTelephoneDirectory.Interval = 1000 * 5;
            tmrTelephoneDirectory.Elapsed += new System.Timers.ElapsedEventHandler(tmrTelephoneDirectory_Tick);
            tmrTelephoneDirectory.Enabled = true;
            cn.write_Log("TelephoneDirectory", "0", "TelvaRio Started Successfully");

            // TypeNames, TypeNames1 and UserTypeNames further down are three separate timers.
            tmrTypeNames = new System.Timers.Timer();
            this.tmrTypeNames.Interval = 1000 * 5;
            tmrTypeNames.Elapsed += new System.Timers.ElapsedEventHandler(tmrTypeNames_Tick);
            tmrTypeNames.Enabled = true;
            cn.write_Log("TypeNames", "0", "TelvaRio Started Successfully");

            // The suffix 1 is part of the field name, so the handler is tmrTypeNames1_Tick.
            tmrTypeNames1 = new System.Timers.Timer();
            this.tmrTypeNames1.Interval = 1000 * 5;
            tmrTypeNames1.Elapsed += new System.Timers.ElapsedEventHandler(tmrTypeNames1_Tick);
            tmrTypeNames1.Enabled = true;
            cn.write_Log("TypeNames1", "0", "TelvaRio Started Successfully");

            // tmrUnit_Master is distinct from tmrSubUnitMaster above.
            tmrUnit_Master = new System.Timers.Timer();
            this.tmrUnit_Master.Interval = 1000 * 5;
            tmrUnit_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrUnit_Master_Tick);
            tmrUnit_Master.Enabled = true;
            cn.write_Log("Unit_Master", "0", "TelvaRio Started Successfully");

            // UpdateLogMaster and UpdateLogTransactionMaster below are separate timers.
            tmrUpdateLogMaster = new System.Timers.Timer();
            this.tmrUpdateLogMaster.Interval = 1000 * 5;
            tmrUpdateLogMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrUpdateLogMaster_Tick);
            tmrUpdateLogMaster.Enabled = true;
            cn.write_Log("UpdateLogMaster", "0", "TelvaRio Started Successfully");

            // The longer UpdateLogTransactionMaster name gives its own handler and tag.
            tmrUpdateLogTransactionMaster = new System.Timers.Timer();
            this.tmrUpdateLogTransactionMaster.Interval = 1000 * 5;
            tmrUpdateLogTransactionMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrUpdateLogTransactionMaster_Tick);
            tmrUpdateLogTransactionMaster.Enabled = true;
            cn.write_Log("UpdateLogTransactionMaster", "0", "TelvaRio Started Successfully");

            // tmrUserForm begins the User timers, each independent of the others.
            tmrUserForm = new System.Timers.Timer();
            this.tmrUserForm.Interval = 1000 * 5;
            tmrUserForm.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserForm_Tick);
            tmrUserForm.Enabled = true;
            cn.write_Log("UserForm", "0", "TelvaRio Started Successfully");

            // tmrUserLogMaster is unrelated to tmrUpdateLogMaster above.
            tmrUserLogMaster = new System.Timers.Timer();
            this.tmrUserLogMaster.Interval = 1000 * 5;
            tmrUserLogMaster.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserLogMaster_Tick);
            tmrUserLogMaster.Enabled = true;
            cn.write_Log("UserLogMaster", "0", "TelvaRio Started Successfully");

            // UserMenu, UserSubMenu and UserSubSubMenu below are three separate timers.
            tmrUserMenu = new System.Timers.Timer();
            this.tmrUserMenu.Interval = 1000 * 5;
            tmrUserMenu.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserMenu_Tick);
            tmrUserMenu.Enabled = true;
            cn.write_Log("UserMenu", "0", "TelvaRio Started Successfully");

            // tmrUserRights is distinct from tmrUserRightsForm below and from
            // tbl_User_Editing_Rights above.
            tmrUserRights = new System.Timers.Timer();
            this.tmrUserRights.Interval = 1000 * 5;
            tmrUserRights.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserRights_Tick);
            tmrUserRights.Enabled = true;
            cn.write_Log("UserRights", "0", "TelvaRio Started Successfully");

            // The Form suffix gives a separate timer from tmrUserRights above.
            tmrUserRightsForm = new System.Timers.Timer();
            this.tmrUserRightsForm.Interval = 1000 * 5;
            tmrUserRightsForm.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserRightsForm_Tick);
            tmrUserRightsForm.Enabled = true;
            cn.write_Log("UserRightsForm", "0", "TelvaRio Started Successfully");

            // UserRole_Master keeps its underscore in handler and tag.
            tmrUserRole_Master = new System.Timers.Timer();
            this.tmrUserRole_Master.Interval = 1000 * 5;
            tmrUserRole_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserRole_Master_Tick);
            tmrUserRole_Master.Enabled = true;
            cn.write_Log("UserRole_Master", "0", "TelvaRio Started Successfully");

            // tmrUserSubMenu is separate from tmrUserMenu above.
            tmrUserSubMenu = new System.Timers.Timer();
            this.tmrUserSubMenu.Interval = 1000 * 5;
            tmrUserSubMenu.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserSubMenu_Tick);
            tmrUserSubMenu.Enabled = true;
            cn.write_Log("UserSubMenu", "0", "TelvaRio Started Successfully");

            // SubSubMenu extends SubMenu into another separate timer.
            tmrUserSubSubMenu = new System.Timers.Timer();
            this.tmrUserSubSubMenu.Interval = 1000 * 5;
            tmrUserSubSubMenu.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserSubSubMenu_Tick);
            tmrUserSubSubMenu.Enabled = true;
            cn.write_Log("UserSubSubMenu", "0", "TelvaRio Started Successfully");

            // tmrUserTypeNames is distinct from tmrTypeNames and tmrTypeNames1 above.
            tmrUserTypeNames = new System.Timers.Timer();
            this.tmrUserTypeNames.Interval = 1000 * 5;
            tmrUserTypeNames.Elapsed += new System.Timers.ElapsedEventHandler(tmrUserTypeNames_Tick);
            tmrUserTypeNames.Enabled = true;
            cn.write_Log("UserTypeNames", "0", "TelvaRio Started Successfully");

            // tmrWaiter_Master keeps the shared five-second cadence.
            tmrWaiter_Master = new System.Timers.Timer();
            this.tmrWaiter_Master.Interval = 1000 * 5;
            tmrWaiter_Master.Elapsed += new System.Timers.ElapsedEventHandler(tmrWaiter_Master_Tick);
            tmrWaiter_Master.Enabled = true;
            cn.write_Log("Waiter_Master", "0", "TelvaRio Started Successfully");

            // Last timer created. Once its start entry is written the method returns, and every
            // timer enabled above keeps raising Elapsed on its own until stopped.
            tmrWorkExcelSheet = new System.Timers.Timer();
            this.tmrWorkExcelSheet.Interval = 1000 * 5;
            tmrWorkExcelSheet.Elapsed += new System.Timers.ElapsedEventHandler(tmrWorkExcelSheet_Tick);
            tmrWorkExcelSheet.Enabled = true;
            cn.write_Log("WorkExcelSheet", "0", "TelvaRio Started Successfully");

        }
    }
}

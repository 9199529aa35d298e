/*
 * Turns off 233 timer fields of this partial Service1 class and writes one log entry for each.
 * ServerUploadStop does this in one straight sequence with no loop. For each timer it sets Enabled
 * to false, then calls write_Log on cn with three arguments: a tag naming that timer, the literal
 * "0", and the fixed text "TelvaRio Stopped Successfully". The steps run in alphabetical order of
 * tag, compared after lowering case. The timer fields and cn belong to the wider class and must
 * already hold objects before the call, because the first null one throws and ends the sequence at
 * that point.
 */
using System.Web;
using System.Web.Security;
using System.Timers;

using System.Drawing.Drawing2D;

using System.ServiceProcess;
using System.Management;
using System.Security.Principal;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
       

       #region ----------Server Upload Stop-----------
        /// <summary>
        /// The timers stopped are exactly those written out below, because nothing is collected or
        /// looped over. Nothing checks whether a timer was running, so a second call writes every
        /// stop entry again even though no timer changes state. No exception is caught. If a field
        /// is null or write_Log throws, every timer after that step keeps its current Enabled value
        /// and gets no entry.
        /// </summary>
        private void ServerUploadStop()
        {
            // Each step disables first and logs second, so an entry reporting the stop appears
            // only after Enabled is already false. With the order reversed, a throwing log call
            // would leave that timer running and unlogged. Setting Enabled to false only prevents
            // later ticks. It does not wait for or abort a tick handler already in progress, so
            // work started just before this call can still finish after the method returns.
            this.tmrAgentMaster.Enabled = false;
            // The tag is the field name without its "tmr" prefix, in the same case. For example,
            // tmrAgentMaster gives "AgentMaster". The other two arguments never vary, so the tag
            // is the only thing that tells one entry from another.
            this.cn.write_Log("AgentMaster", "0", "TelvaRio Stopped Successfully");
            // Banquet_Bill through Banquet_TransactionLog come before BanquetMenuSelection
            // because, once case is lowered, an underscore has a smaller character code than any
            // letter. Comparing "banquet_" with "banquetm", the "_" wins. Putting a new timer at
            // its sorted position keeps the list easy to check against the field declarations.
            this.tmrBanquet_Bill.Enabled = false;
            this.cn.write_Log("Banquet_Bill", "0", "TelvaRio Stopped Successfully");
            // Banquet_Bill, Banquet_Bill_Transaction, Banquet_Bill_TransactionLog and
            // Banquet_BillLog are four separate fields, and disabling one here has no effect on
            // the others. Each therefore needs its own pair of lines. The underscore rule places
            // Banquet_Bill_TransactionLog before Banquet_BillLog.
            this.tmrBanquet_Bill_Transaction.Enabled = false;
            this.cn.write_Log("Banquet_Bill_Transaction", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Bill_TransactionLog.Enabled = false;
            this.cn.write_Log("Banquet_Bill_TransactionLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_BillLog.Enabled = false;
            this.cn.write_Log("Banquet_BillLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Booking.Enabled = false;
            this.cn.write_Log("Banquet_Booking", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_BookingLog.Enabled = false;
            this.cn.write_Log("Banquet_BookingLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Instructions.Enabled = false;
            this.cn.write_Log("Banquet_Instructions", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_OrderMaster.Enabled = false;
            this.cn.write_Log("Banquet_OrderMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_OrderMasterLog.Enabled = false;
            this.cn.write_Log("Banquet_OrderMasterLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Req.Enabled = false;
            this.cn.write_Log("Banquet_Req", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_ReqLog.Enabled = false;
            this.cn.write_Log("Banquet_ReqLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Sale.Enabled = false;
            this.cn.write_Log("Banquet_Sale", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_Transaction.Enabled = false;
            this.cn.write_Log("Banquet_Transaction", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquet_TransactionLog.Enabled = false;
            this.cn.write_Log("Banquet_TransactionLog", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquetMenuSelection.Enabled = false;
            this.cn.write_Log("BanquetMenuSelection", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquetSessionSetting.Enabled = false;
            this.cn.write_Log("BanquetSessionSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrBanquetVendorRate.Enabled = false;
            this.cn.write_Log("BanquetVendorRate", "0", "TelvaRio Stopped Successfully");
            // BillingService, BillingServiceBill, BillingServices and BillingServicesBill differ
            // only by an "s" or a suffix, yet each is its own field with its own tag. When adding
            // or removing one, both lines of its pair must name the same timer. A mismatch would
            // disable one timer while logging another timer's tag.
            this.tmrBillingDetails.Enabled = false;
            this.cn.write_Log("BillingDetails", "0", "TelvaRio Stopped Successfully");
            this.tmrBillingService.Enabled = false;
            this.cn.write_Log("BillingService", "0", "TelvaRio Stopped Successfully");
            this.tmrBillingServiceBill.Enabled = false;
            this.cn.write_Log("BillingServiceBill", "0", "TelvaRio Stopped Successfully");
            this.tmrBillingServices.Enabled = false;
            this.cn.write_Log("BillingServices", "0", "TelvaRio Stopped Successfully");
            this.tmrBillingServicesBill.Enabled = false;
            this.cn.write_Log("BillingServicesBill", "0", "TelvaRio Stopped Successfully");
            this.tmrBranchRegistration.Enabled = false;
            this.cn.write_Log("BranchRegistration", "0", "TelvaRio Stopped Successfully");
            this.tmrCancelBSK.Enabled = false;
            this.cn.write_Log("CancelBSK", "0", "TelvaRio Stopped Successfully");
            this.tmrCategoryMaster.Enabled = false;
            this.cn.write_Log("CategoryMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrCheckOut.Enabled = false;
            this.cn.write_Log("CheckOut", "0", "TelvaRio Stopped Successfully");
            this.tmrCheckOutLog.Enabled = false;
            this.cn.write_Log("CheckOutLog", "0", "TelvaRio Stopped Successfully");
            // tmrcommonId_Master continues in lower case after the prefix, and its tag keeps that
            // case. It still sorts between CheckOutLog and CompanyInfo because the ordering lowers
            // case first: "comm" precedes "comp".
            this.tmrcommonId_Master.Enabled = false;
            this.cn.write_Log("commonId_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrCompanyInfo.Enabled = false;
            this.cn.write_Log("CompanyInfo", "0", "TelvaRio Stopped Successfully");
            this.tmrDeliveryOrderMaster.Enabled = false;
            this.cn.write_Log("DeliveryOrderMaster", "0", "TelvaRio Stopped Successfully");
            // Department_Varification_Report precedes DepartmentIndentGenerate by the underscore
            // rule. The tag repeats the field's spelling exactly, so a search of the log for this
            // timer has to use the same text.
            this.tmrDepartment_Varification_Report.Enabled = false;
            this.cn.write_Log("Department_Varification_Report", "0", "TelvaRio Stopped Successfully");
            this.tmrDepartmentIndentGenerate.Enabled = false;
            this.cn.write_Log("DepartmentIndentGenerate", "0", "TelvaRio Stopped Successfully");
            this.tmrDepartmentIndentGenerateTrans.Enabled = false;
            this.cn.write_Log("DepartmentIndentGenerateTrans", "0", "TelvaRio Stopped Successfully");
            this.tmrDepartmentMaster.Enabled = false;
            this.cn.write_Log("DepartmentMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrDepartmentTaxsetting.Enabled = false;
            this.cn.write_Log("DepartmentTaxsetting", "0", "TelvaRio Stopped Successfully");
            this.tmrDept_AddLossDamage.Enabled = false;
            this.cn.write_Log("Dept_AddLossDamage", "0", "TelvaRio Stopped Successfully");
            this.tmrDeptOpeningStock.Enabled = false;
            this.cn.write_Log("DeptOpeningStock", "0", "TelvaRio Stopped Successfully");
            this.tmrDocumentReportSetting.Enabled = false;
            this.cn.write_Log("DocumentReportSetting", "0", "TelvaRio Stopped Successfully");
            // Email_MSG and Email_MSG_Log are stopped one after the other, but no step reads
            // anything another step wrote. Each touches only its own field and passes fixed
            // strings. Reordering the steps would change only which timers stay enabled if a step
            // throws part-way.
            this.tmrEmail_MSG.Enabled = false;
            this.cn.write_Log("Email_MSG", "0", "TelvaRio Stopped Successfully");
            this.tmrEmail_MSG_Log.Enabled = false;
            this.cn.write_Log("Email_MSG_Log", "0", "TelvaRio Stopped Successfully");
            this.tmrEmailSettingMaster.Enabled = false;
            this.cn.write_Log("EmailSettingMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrFinancialYearMaster.Enabled = false;
            this.cn.write_Log("FinancialYearMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrFnBOfferSettingItem.Enabled = false;
            this.cn.write_Log("FnBOfferSettingItem", "0", "TelvaRio Stopped Successfully");
            this.tmrFnBOfferSettingItemOffer.Enabled = false;
            this.cn.write_Log("FnBOfferSettingItemOffer", "0", "TelvaRio Stopped Successfully");
            this.tmrFnbSessionSetting.Enabled = false;
            this.cn.write_Log("FnbSessionSetting", "0", "TelvaRio Stopped Successfully");
            // Guest_Master, Guest_MasterAdv and GuestMaster are three distinct fields whose tags
            // differ only by an underscore or a suffix. The two underscore forms sort ahead of
            // GuestMaster, and GuestMasterLnk and GuestMasterReservation follow it.
            this.tmrGuest_Master.Enabled = false;
            this.cn.write_Log("Guest_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrGuest_MasterAdv.Enabled = false;
            this.cn.write_Log("Guest_MasterAdv", "0", "TelvaRio Stopped Successfully");
            this.tmrGuestMaster.Enabled = false;
            this.cn.write_Log("GuestMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrGuestMasterLnk.Enabled = false;
            this.cn.write_Log("GuestMasterLnk", "0", "TelvaRio Stopped Successfully");
            this.tmrGuestMasterReservation.Enabled = false;
            this.cn.write_Log("GuestMasterReservation", "0", "TelvaRio Stopped Successfully");
            this.tmrGuestServicesStatus.Enabled = false;
            this.cn.write_Log("GuestServicesStatus", "0", "TelvaRio Stopped Successfully");
            this.tmrHouseKeeping.Enabled = false;
            this.cn.write_Log("HouseKeeping", "0", "TelvaRio Stopped Successfully");
            this.tmrImagePathSetting.Enabled = false;
            this.cn.write_Log("ImagePathSetting", "0", "TelvaRio Stopped Successfully");
            // issue_laundry_rateDefine lands before IssueMaster for two reasons. Case is ignored,
            // and after "issue" its "_" sorts before the "m" of "master".
            this.tmrissue_laundry_rateDefine.Enabled = false;
            this.cn.write_Log("issue_laundry_rateDefine", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMaster.Enabled = false;
            this.cn.write_Log("IssueMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMaster_Laundary.Enabled = false;
            this.cn.write_Log("IssueMaster_Laundary", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMaster_Maintainance.Enabled = false;
            this.cn.write_Log("IssueMaster_Maintainance", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMasterReturn.Enabled = false;
            this.cn.write_Log("IssueMasterReturn", "0", "TelvaRio Stopped Successfully");
            // The IssueMasterTransction timers follow IssueMasterReturn because "t" comes after
            // "r". The bare name precedes its _Laundary and _Maintainance variants because a name
            // sorts before any longer name that begins with it.
            this.tmrIssueMasterTransction.Enabled = false;
            this.cn.write_Log("IssueMasterTransction", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMasterTransction_Laundary.Enabled = false;
            this.cn.write_Log("IssueMasterTransction_Laundary", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueMasterTransction_Maintainance.Enabled = false;
            this.cn.write_Log("IssueMasterTransction_Maintainance", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueSetting.Enabled = false;
            this.cn.write_Log("IssueSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrIssueTransctionReturn.Enabled = false;
            this.cn.write_Log("IssueTransctionReturn", "0", "TelvaRio Stopped Successfully");
            this.tmrItemCategoryMaster.Enabled = false;
            this.cn.write_Log("ItemCategoryMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrItemCategorySetting.Enabled = false;
            this.cn.write_Log("ItemCategorySetting", "0", "TelvaRio Stopped Successfully");
            this.tmrItemLedgerHeadLinking.Enabled = false;
            this.cn.write_Log("ItemLedgerHeadLinking", "0", "TelvaRio Stopped Successfully");
            this.tmrItemManualConsumtion.Enabled = false;
            this.cn.write_Log("ItemManualConsumtion", "0", "TelvaRio Stopped Successfully");
            this.tmrItemPrepareSale_Receving.Enabled = false;
            this.cn.write_Log("ItemPrepareSale_Receving", "0", "TelvaRio Stopped Successfully");
            this.tmrKotPrinterSetting.Enabled = false;
            this.cn.write_Log("KotPrinterSetting", "0", "TelvaRio Stopped Successfully");
            // LogInlog precedes LogInMaster because the comparison lowers case first, so "l" meets
            // "m". In a plain character-code order the capital "M" (77) would come before the
            // lower-case "l" (108) and swap them.
            this.tmrLogInlog.Enabled = false;
            this.cn.write_Log("LogInlog", "0", "TelvaRio Stopped Successfully");
            this.tmrLogInMaster.Enabled = false;
            this.cn.write_Log("LogInMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrMaintainanceItemConsumption.Enabled = false;
            this.cn.write_Log("MaintainanceItemConsumption", "0", "TelvaRio Stopped Successfully");
            // MasterLevel precedes MasterLevel0 to MasterLevel3 because it is a prefix of each,
            // and the digits then sort by value. MasterSetting and MasterSettings come next as two
            // separate timers with separate tags.
            this.tmrMasterCommonCode.Enabled = false;
            this.cn.write_Log("MasterCommonCode", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterLevel.Enabled = false;
            this.cn.write_Log("MasterLevel", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterLevel0.Enabled = false;
            this.cn.write_Log("MasterLevel0", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterLevel1.Enabled = false;
            this.cn.write_Log("MasterLevel1", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterLevel2.Enabled = false;
            this.cn.write_Log("MasterLevel2", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterLevel3.Enabled = false;
            this.cn.write_Log("MasterLevel3", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterSetting.Enabled = false;
            this.cn.write_Log("MasterSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrMasterSettings.Enabled = false;
            this.cn.write_Log("MasterSettings", "0", "TelvaRio Stopped Successfully");
            // Six Membership_ timers are disabled in sequence. Membership_QueryRemark is last of
            // them because, after "membership_query", the "_" of the Service names sorts before
            // the "r".
            this.tmrMembership_Followup.Enabled = false;
            this.cn.write_Log("Membership_Followup", "0", "TelvaRio Stopped Successfully");
            this.tmrMembership_Query.Enabled = false;
            this.cn.write_Log("Membership_Query", "0", "TelvaRio Stopped Successfully");
            this.tmrMembership_Query_Service.Enabled = false;
            this.cn.write_Log("Membership_Query_Service", "0", "TelvaRio Stopped Successfully");
            this.tmrMembership_Query_Service_Delete.Enabled = false;
            this.cn.write_Log("Membership_Query_Service_Delete", "0", "TelvaRio Stopped Successfully");
            this.tmrMembership_Query_Service_Details.Enabled = false;
            this.cn.write_Log("Membership_Query_Service_Details", "0", "TelvaRio Stopped Successfully");
            this.tmrMembership_QueryRemark.Enabled = false;
            this.cn.write_Log("Membership_QueryRemark", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItem_Group_Master.Enabled = false;
            this.cn.write_Log("MenuItem_Group_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItem_Group_Setting.Enabled = false;
            this.cn.write_Log("MenuItem_Group_Setting", "0", "TelvaRio Stopped Successfully");
            // MenuItemMasterLog, MenuitemMasterRateLog and MenuItemRateLog are three fields. The
            // middle one has a lower-case "i" in both field and tag, which the case-ignoring order
            // does not notice, so it sits between the other two.
            this.tmrMenuItemMaster.Enabled = false;
            this.cn.write_Log("MenuItemMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemMasterLog.Enabled = false;
            this.cn.write_Log("MenuItemMasterLog", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuitemMasterRateLog.Enabled = false;
            this.cn.write_Log("MenuitemMasterRateLog", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemRateLog.Enabled = false;
            this.cn.write_Log("MenuItemRateLog", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemSetting.Enabled = false;
            this.cn.write_Log("MenuItemSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemSetting_Laundry.Enabled = false;
            this.cn.write_Log("MenuItemSetting_Laundry", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemSettingLog.Enabled = false;
            this.cn.write_Log("MenuItemSettingLog", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemSettingUpdate.Enabled = false;
            this.cn.write_Log("MenuItemSettingUpdate", "0", "TelvaRio Stopped Successfully");
            // MenuItemsGroupSetting follows all the MenuItemSetting timers. After the shared
            // "menuitems", its next letter "g" is compared with "e", and "e" comes first.
            this.tmrMenuItemsGroupSetting.Enabled = false;
            this.cn.write_Log("MenuItemsGroupSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuItemType.Enabled = false;
            this.cn.write_Log("MenuItemType", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuLevel.Enabled = false;
            this.cn.write_Log("MenuLevel", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuLevel2.Enabled = false;
            this.cn.write_Log("MenuLevel2", "0", "TelvaRio Stopped Successfully");
            this.tmrMenuLevel3.Enabled = false;
            this.cn.write_Log("MenuLevel3", "0", "TelvaRio Stopped Successfully");
            // MMS_AddLossDamage sits after MenuLevel3 because the second letters decide it once
            // case is lowered: "e" comes before "m". This timer and Dept_AddLossDamage are
            // unrelated fields, each stopped only by its own step.
            this.tmrMMS_AddLossDamage.Enabled = false;
            this.cn.write_Log("MMS_AddLossDamage", "0", "TelvaRio Stopped Successfully");
            this.tmrMobile_MSG.Enabled = false;
            this.cn.write_Log("Mobile_MSG", "0", "TelvaRio Stopped Successfully");
            this.tmrMobile_MSG_Log.Enabled = false;
            this.cn.write_Log("Mobile_MSG_Log", "0", "TelvaRio Stopped Successfully");
            this.tmrNCDepartmentMaster.Enabled = false;
            this.cn.write_Log("NCDepartmentMaster", "0", "TelvaRio Stopped Successfully");
            // NightAudit and NightAuditCancel are stopped in two separate steps. Either may still
            // have a tick handler finishing when this method returns, since disabling does not
            // wait.
            this.tmrNightAudit.Enabled = false;
            this.cn.write_Log("NightAudit", "0", "TelvaRio Stopped Successfully");
            this.tmrNightAuditCancel.Enabled = false;
            this.cn.write_Log("NightAuditCancel", "0", "TelvaRio Stopped Successfully");
            // Nine Order timers run from OrderMaster to OrderTransactionReturn. The Master group
            // precedes the Transaction group, and within each group the bare name comes first and
            // the suffixes follow in sorted order: Bill, Copy, Log, Return.
            this.tmrOrderMaster.Enabled = false;
            this.cn.write_Log("OrderMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderMasterBill.Enabled = false;
            this.cn.write_Log("OrderMasterBill", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderMasterLog.Enabled = false;
            this.cn.write_Log("OrderMasterLog", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderMasterReturn.Enabled = false;
            this.cn.write_Log("OrderMasterReturn", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderTransaction.Enabled = false;
            this.cn.write_Log("OrderTransaction", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderTransactionBill.Enabled = false;
            this.cn.write_Log("OrderTransactionBill", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderTransactionCopy.Enabled = false;
            this.cn.write_Log("OrderTransactionCopy", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderTransactionLog.Enabled = false;
            this.cn.write_Log("OrderTransactionLog", "0", "TelvaRio Stopped Successfully");
            this.tmrOrderTransactionReturn.Enabled = false;
            this.cn.write_Log("OrderTransactionReturn", "0", "TelvaRio Stopped Successfully");
            // The three Other_Services_Client timers and Other_Services_Master come before
            // OutletMaster because "h" comes before "u" in the third position.
            this.tmrOther_Services_Client.Enabled = false;
            this.cn.write_Log("Other_Services_Client", "0", "TelvaRio Stopped Successfully");
            this.tmrOther_Services_ClientAdv.Enabled = false;
            this.cn.write_Log("Other_Services_ClientAdv", "0", "TelvaRio Stopped Successfully");
            this.tmrOther_Services_ClientBill.Enabled = false;
            this.cn.write_Log("Other_Services_ClientBill", "0", "TelvaRio Stopped Successfully");
            this.tmrOther_Services_Master.Enabled = false;
            this.cn.write_Log("Other_Services_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrOutletMaster.Enabled = false;
            this.cn.write_Log("OutletMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrOutletMasterBill.Enabled = false;
            this.cn.write_Log("OutletMasterBill", "0", "TelvaRio Stopped Successfully");
            this.tmrPo_Instruction_Details.Enabled = false;
            this.cn.write_Log("Po_Instruction_Details", "0", "TelvaRio Stopped Successfully");
            this.tmrPrinterBSK.Enabled = false;
            this.cn.write_Log("PrinterBSK", "0", "TelvaRio Stopped Successfully");
            this.tmrPrinterMaster.Enabled = false;
            this.cn.write_Log("PrinterMaster", "0", "TelvaRio Stopped Successfully");
            // The Purchase timers show the underscore rule twice. Purchase_DetailsItem and
            // Purchase_LOG precede PurchaseOrder, and PurchaseReturn_Items and its Log variant
            // precede PurchaseReturnLog.
            this.tmrPurchase.Enabled = false;
            this.cn.write_Log("Purchase", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchase_DetailsItem.Enabled = false;
            this.cn.write_Log("Purchase_DetailsItem", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchase_DetailsItem_LOG.Enabled = false;
            this.cn.write_Log("Purchase_DetailsItem_LOG", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchase_LOG.Enabled = false;
            this.cn.write_Log("Purchase_LOG", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseOrder.Enabled = false;
            this.cn.write_Log("PurchaseOrder", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseOrderTrans.Enabled = false;
            this.cn.write_Log("PurchaseOrderTrans", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseReturn.Enabled = false;
            this.cn.write_Log("PurchaseReturn", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseReturn_Items.Enabled = false;
            this.cn.write_Log("PurchaseReturn_Items", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseReturn_ItemsLog.Enabled = false;
            this.cn.write_Log("PurchaseReturn_ItemsLog", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseReturnLog.Enabled = false;
            this.cn.write_Log("PurchaseReturnLog", "0", "TelvaRio Stopped Successfully");
            this.tmrPurchaseTransaction.Enabled = false;
            this.cn.write_Log("PurchaseTransaction", "0", "TelvaRio Stopped Successfully");
            this.tmrQueryText.Enabled = false;
            this.cn.write_Log("QueryText", "0", "TelvaRio Stopped Successfully");
            this.tmrReceptionMaster.Enabled = false;
            this.cn.write_Log("ReceptionMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrReceptionSetting.Enabled = false;
            this.cn.write_Log("ReceptionSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrRecipe_ItemStockRateSetting.Enabled = false;
            this.cn.write_Log("Recipe_ItemStockRateSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrReminderMaster.Enabled = false;
            this.cn.write_Log("ReminderMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRequirementDepartment.Enabled = false;
            this.cn.write_Log("RequirementDepartment", "0", "TelvaRio Stopped Successfully");
            this.tmrRequirementDepartmentTrans.Enabled = false;
            this.cn.write_Log("RequirementDepartmentTrans", "0", "TelvaRio Stopped Successfully");
            // Room_Linked and Room_Linked_Booking precede RoomBookingMaster. The RoomDailyMaster
            // family then runs as bare name, Bill, Lnk, Log, Log_delete and Reservation, which is
            // its sorted order.
            this.tmrRoom_Linked.Enabled = false;
            this.cn.write_Log("Room_Linked", "0", "TelvaRio Stopped Successfully");
            this.tmrRoom_Linked_Booking.Enabled = false;
            this.cn.write_Log("Room_Linked_Booking", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomBookingMaster.Enabled = false;
            this.cn.write_Log("RoomBookingMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomCategoryMaster.Enabled = false;
            this.cn.write_Log("RoomCategoryMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMaster.Enabled = false;
            this.cn.write_Log("RoomDailyMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMasterBill.Enabled = false;
            this.cn.write_Log("RoomDailyMasterBill", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMasterLnk.Enabled = false;
            this.cn.write_Log("RoomDailyMasterLnk", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMasterLog.Enabled = false;
            this.cn.write_Log("RoomDailyMasterLog", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMasterLog_delete.Enabled = false;
            this.cn.write_Log("RoomDailyMasterLog_delete", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomDailyMasterReservation.Enabled = false;
            this.cn.write_Log("RoomDailyMasterReservation", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomNoMaster.Enabled = false;
            this.cn.write_Log("RoomNoMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomPlanTypeMaster.Enabled = false;
            this.cn.write_Log("RoomPlanTypeMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomShift.Enabled = false;
            this.cn.write_Log("RoomShift", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomTariffMaster.Enabled = false;
            this.cn.write_Log("RoomTariffMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrRoomTypeMaster.Enabled = false;
            this.cn.write_Log("RoomTypeMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrSerialNoCR.Enabled = false;
            this.cn.write_Log("SerialNoCR", "0", "TelvaRio Stopped Successfully");
            this.tmrSerialNoSetting.Enabled = false;
            this.cn.write_Log("SerialNoSetting", "0", "TelvaRio Stopped Successfully");
            // Service_Booking_ and Services_Booking_ are two parallel sets of four timers each.
            // The singular set is stopped first because "_" sorts before "s". Mixing up the two
            // prefixes on one line of a pair would log the wrong tag.
            this.tmrService_Booking_Master.Enabled = false;
            this.cn.write_Log("Service_Booking_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrService_Booking_MasterBill.Enabled = false;
            this.cn.write_Log("Service_Booking_MasterBill", "0", "TelvaRio Stopped Successfully");
            this.tmrService_Booking_Transaction.Enabled = false;
            this.cn.write_Log("Service_Booking_Transaction", "0", "TelvaRio Stopped Successfully");
            this.tmrService_Booking_TransactionBill.Enabled = false;
            this.cn.write_Log("Service_Booking_TransactionBill", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Booking_Master.Enabled = false;
            this.cn.write_Log("Services_Booking_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Booking_MasterBill.Enabled = false;
            this.cn.write_Log("Services_Booking_MasterBill", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Booking_Transaction.Enabled = false;
            this.cn.write_Log("Services_Booking_Transaction", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Booking_TransactionBill.Enabled = false;
            this.cn.write_Log("Services_Booking_TransactionBill", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Master.Enabled = false;
            this.cn.write_Log("Services_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrServices_Transaction.Enabled = false;
            this.cn.write_Log("Services_Transaction", "0", "TelvaRio Stopped Successfully");
            // SettlementDepartment2 and SettlementDepartment2Log come before
            // SettlementDepartmentBill because the digit "2" has a smaller code than any letter.
            this.tmrSettlementDepartment.Enabled = false;
            this.cn.write_Log("SettlementDepartment", "0", "TelvaRio Stopped Successfully");
            this.tmrSettlementDepartment2.Enabled = false;
            this.cn.write_Log("SettlementDepartment2", "0", "TelvaRio Stopped Successfully");
            this.tmrSettlementDepartment2Log.Enabled = false;
            this.cn.write_Log("SettlementDepartment2Log", "0", "TelvaRio Stopped Successfully");
            this.tmrSettlementDepartmentBill.Enabled = false;
            this.cn.write_Log("SettlementDepartmentBill", "0", "TelvaRio Stopped Successfully");
            this.tmrSettlementDepartmentLog.Enabled = false;
            this.cn.write_Log("SettlementDepartmentLog", "0", "TelvaRio Stopped Successfully");
            this.tmrSMSSettingMaster.Enabled = false;
            this.cn.write_Log("SMSSettingMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrStockItemMaster.Enabled = false;
            this.cn.write_Log("StockItemMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrSubCategoryMaster.Enabled = false;
            this.cn.write_Log("SubCategoryMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrSubUnitMaster.Enabled = false;
            this.cn.write_Log("SubUnitMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrSupplier_Item_Setting.Enabled = false;
            this.cn.write_Log("Supplier_Item_Setting", "0", "TelvaRio Stopped Successfully");
            // Table_Master precedes TableAccess by the underscore rule, and both precede the
            // Taxation and Tax timers because "b" comes before "x".
            this.tmrTable_Master.Enabled = false;
            this.cn.write_Log("Table_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrTableAccess.Enabled = false;
            this.cn.write_Log("TableAccess", "0", "TelvaRio Stopped Successfully");
            this.tmrTaxationDepartment.Enabled = false;
            this.cn.write_Log("TaxationDepartment", "0", "TelvaRio Stopped Successfully");
            this.tmrTaxationDepartmentBill.Enabled = false;
            this.cn.write_Log("TaxationDepartmentBill", "0", "TelvaRio Stopped Successfully");
            this.tmrTaxLogMaster.Enabled = false;
            this.cn.write_Log("TaxLogMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrTaxLogTrans.Enabled = false;
            this.cn.write_Log("TaxLogTrans", "0", "TelvaRio Stopped Successfully");
            this.tmrTaxMaster.Enabled = false;
            this.cn.write_Log("TaxMaster", "0", "TelvaRio Stopped Successfully");
            // From here on, fields starting TBL, Tbl and tbl are interleaved as one group because
            // case is ignored in the ordering. Each tag keeps its own field's capitals, so the
            // case of a tag in the log matches its field, not its neighbours.
            this.tmrTBL_DiscountUserRights.Enabled = false;
            this.cn.write_Log("TBL_DiscountUserRights", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_HouseKeeping_Consumption.Enabled = false;
            this.cn.write_Log("tbl_HouseKeeping_Consumption", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_item_barcode_master.Enabled = false;
            this.cn.write_Log("tbl_item_barcode_master", "0", "TelvaRio Stopped Successfully");
            this.tmrTbl_Item_Westage_master.Enabled = false;
            this.cn.write_Log("Tbl_Item_Westage_master", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_lost_found_item.Enabled = false;
            this.cn.write_Log("tbl_lost_found_item", "0", "TelvaRio Stopped Successfully");
            this.tmrTBL_Physical_Stock_Varification.Enabled = false;
            this.cn.write_Log("TBL_Physical_Stock_Varification", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_primaryGroup_heads.Enabled = false;
            this.cn.write_Log("tbl_primaryGroup_heads", "0", "TelvaRio Stopped Successfully");
            this.tmrTBL_Recipe_Consumption.Enabled = false;
            this.cn.write_Log("TBL_Recipe_Consumption", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_recipe_items_master.Enabled = false;
            this.cn.write_Log("tbl_recipe_items_master", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_recipe_items_master_log.Enabled = false;
            this.cn.write_Log("tbl_recipe_items_master_log", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_recipe_items_master_Report.Enabled = false;
            this.cn.write_Log("tbl_recipe_items_master_Report", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_recipe_master.Enabled = false;
            this.cn.write_Log("tbl_recipe_master", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_recipe_master_Log.Enabled = false;
            this.cn.write_Log("tbl_recipe_master_Log", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_Room_inventory.Enabled = false;
            this.cn.write_Log("tbl_Room_inventory", "0", "TelvaRio Stopped Successfully");
            this.tmrTbl_StatusAll.Enabled = false;
            this.cn.write_Log("Tbl_StatusAll", "0", "TelvaRio Stopped Successfully");
            this.tmrtbl_User_Editing_Rights.Enabled = false;
            this.cn.write_Log("tbl_User_Editing_Rights", "0", "TelvaRio Stopped Successfully");
            this.tmrTBL_Void_Reason_Master.Enabled = false;
            this.cn.write_Log("TBL_Void_Reason_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrTbl_Voucher_Master.Enabled = false;
            this.cn.write_Log("Tbl_Voucher_Master", "0", "TelvaRio Stopped Successfully");
            // Tbl_Voucher_MasterDelete, Tbl_Voucher_MasterDeleteSp and Tbl_Voucher_MasterLog are
            // three more separate timers. The bare Delete precedes DeleteSp because it is a prefix
            // of it.
            this.tmrTbl_Voucher_MasterDelete.Enabled = false;
            this.cn.write_Log("Tbl_Voucher_MasterDelete", "0", "TelvaRio Stopped Successfully");
            this.tmrTbl_Voucher_MasterDeleteSp.Enabled = false;
            this.cn.write_Log("Tbl_Voucher_MasterDeleteSp", "0", "TelvaRio Stopped Successfully");
            this.tmrTbl_Voucher_MasterLog.Enabled = false;
            this.cn.write_Log("Tbl_Voucher_MasterLog", "0", "TelvaRio Stopped Successfully");
            // tblBooking follows Tbl_Voucher_MasterLog because the underscore after "tbl" in the
            // earlier names sorts before "b". The run from tblBooking to tblOffersSend differs
            // only in the case of the prefix.
            this.tmrtblBooking.Enabled = false;
            this.cn.write_Log("tblBooking", "0", "TelvaRio Stopped Successfully");
            this.tmrtblClient.Enabled = false;
            this.cn.write_Log("tblClient", "0", "TelvaRio Stopped Successfully");
            this.tmrtblClientRenew.Enabled = false;
            this.cn.write_Log("tblClientRenew", "0", "TelvaRio Stopped Successfully");
            this.tmrTBLFieldSetting.Enabled = false;
            this.cn.write_Log("TBLFieldSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrTblKotTransfer.Enabled = false;
            this.cn.write_Log("TblKotTransfer", "0", "TelvaRio Stopped Successfully");
            this.tmrtblMenuItemSetting.Enabled = false;
            this.cn.write_Log("tblMenuItemSetting", "0", "TelvaRio Stopped Successfully");
            this.tmrtblOffersSend.Enabled = false;
            this.cn.write_Log("tblOffersSend", "0", "TelvaRio Stopped Successfully");
            this.tmrTelephoneDirectory.Enabled = false;
            this.cn.write_Log("TelephoneDirectory", "0", "TelvaRio Stopped Successfully");
            // TypeNames and TypeNames1 are two fields. The shorter name sorts first because it is
            // a prefix of the longer one.
            this.tmrTypeNames.Enabled = false;
            this.cn.write_Log("TypeNames", "0", "TelvaRio Stopped Successfully");
            this.tmrTypeNames1.Enabled = false;
            this.cn.write_Log("TypeNames1", "0", "TelvaRio Stopped Successfully");
            this.tmrUnit_Master.Enabled = false;
            this.cn.write_Log("Unit_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrUpdateLogMaster.Enabled = false;
            this.cn.write_Log("UpdateLogMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrUpdateLogTransactionMaster.Enabled = false;
            this.cn.write_Log("UpdateLogTransactionMaster", "0", "TelvaRio Stopped Successfully");
            // The User timers run UserForm, UserLogMaster, UserMenu, UserRights, UserRightsForm,
            // UserRole_Master, then the submenu and type timers. UserRights precedes
            // UserRole_Master because "i" comes before "o".
            this.tmrUserForm.Enabled = false;
            this.cn.write_Log("UserForm", "0", "TelvaRio Stopped Successfully");
            this.tmrUserLogMaster.Enabled = false;
            this.cn.write_Log("UserLogMaster", "0", "TelvaRio Stopped Successfully");
            this.tmrUserMenu.Enabled = false;
            this.cn.write_Log("UserMenu", "0", "TelvaRio Stopped Successfully");
            this.tmrUserRights.Enabled = false;
            this.cn.write_Log("UserRights", "0", "TelvaRio Stopped Successfully");
            this.tmrUserRightsForm.Enabled = false;
            this.cn.write_Log("UserRightsForm", "0", "TelvaRio Stopped Successfully");
            this.tmrUserRole_Master.Enabled = false;
            this.cn.write_Log("UserRole_Master", "0", "TelvaRio Stopped Successfully");
            this.tmrUserSubMenu.Enabled = false;
            this.cn.write_Log("UserSubMenu", "0", "TelvaRio Stopped Successfully");
            this.tmrUserSubSubMenu.Enabled = false;
            this.cn.write_Log("UserSubSubMenu", "0", "TelvaRio Stopped Successfully");
            this.tmrUserTypeNames.Enabled = false;
            this.cn.write_Log("UserTypeNames", "0", "TelvaRio Stopped Successfully");
            this.tmrWaiter_Master.Enabled = false;
            this.cn.write_Log("Waiter_Master", "0", "TelvaRio Stopped Successfully");
            // WorkExcelSheet is the final step, and no summary entry is written after it. Its stop
            // entry therefore appears in the log only when every earlier step completed without
            // throwing.
            this.tmrWorkExcelSheet.Enabled = false;
            this.cn.write_Log("WorkExcelSheet", "0", "TelvaRio Stopped Successfully");
        }
        #endregion
    }
}

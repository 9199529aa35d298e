/*
 * Pushes pending rows from a local database to an upload server one table at a time, using a
 * per-row flag so that each row is sent again until the server confirms it. A setup pass,
 * ServerUpload, runs a stored procedure for each table. The procedure returns two strings, a
 * column list and an UPDATE SET clause, which are stored in per-table fields. Each table's timer
 * handler then reads one row whose ServerUpdate1 is 0 for the current branch and bulk-copies it
 * into a Z_Temp_ staging table on the server. There it merges the row by update-or-insert on its
 * key and BranchId, and on success marks the local row with ServerUpdate1=1 through the same
 * staging technique on the local database. A table's setup must run before its handler, because
 * the handler splices those strings into its SQL, and failures are logged through cn.write_Log
 * with the table name and a stage number.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Windows;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Fills the per-table column-list and SET-clause fields by calling each table's setup
        /// method in turn on the calling thread. The setup methods defined here have no exception
        /// handling of their own, so an exception in one of them leaves ServerUpload at once, and
        /// the calls after it do not run.
        /// </summary>
        private void ServerUpload()
        {
            tmrAgentMaster_Get();
            tmrBanquet_Bill_Get();
            tmrBanquet_Bill_Transaction_Get();
            tmrBanquet_Bill_TransactionLog_Get();
            tmrBanquet_BillLog_Get();
            tmrBanquet_Booking_Get();
            tmrBanquet_BookingLog_Get();
            tmrBanquet_Instructions_Get();
            tmrBanquet_OrderMaster_Get();
            tmrBanquet_OrderMasterLog_Get();
            tmrBanquet_Req_Get();
            tmrBanquet_ReqLog_Get();
            tmrBanquet_Sale_Get();
            tmrBanquet_Transaction_Get();
            tmrBanquet_TransactionLog_Get();
            tmrBanquetMenuSelection_Get();
            tmrBanquetSessionSetting_Get();
            tmrBanquetVendorRate_Get();
            tmrBillingDetails_Get();
            tmrBillingService_Get();
            tmrBillingServiceBill_Get();
            tmrBillingServices_Get();
            tmrBillingServicesBill_Get();
            tmrBranchRegistration_Get();
            tmrCancelBSK_Get();
            tmrCategoryMaster_Get();
            tmrCheckOut_Get();
            tmrCheckOutLog_Get();
            tmrcommonId_Master_Get();
            tmrCompanyInfo_Get();
            tmrDeliveryOrderMaster_Get();
            tmrDepartment_Varification_Report_Get();
            tmrDepartmentIndentGenerate_Get();
            tmrDepartmentIndentGenerateTrans_Get();
            tmrDepartmentMaster_Get();
            tmrDepartmentTaxsetting_Get();
            tmrDept_AddLossDamage_Get();
            tmrDeptOpeningStock_Get();
            tmrDocumentReportSetting_Get();
            tmrEmail_MSG_Get();
            tmrEmail_MSG_Log_Get();
            tmrEmailSettingMaster_Get();
            tmrFinancialYearMaster_Get();
            tmrFnBOfferSettingItem_Get();
            tmrFnBOfferSettingItemOffer_Get();
            tmrFnbSessionSetting_Get();
            tmrGuest_Master_Get();
            tmrGuest_MasterAdv_Get();
            tmrGuestMaster_Get();
            tmrGuestMasterLnk_Get();
            tmrGuestMasterReservation_Get();
            tmrGuestServicesStatus_Get();
            tmrHouseKeeping_Get();
            tmrImagePathSetting_Get();
            tmrissue_laundry_rateDefine_Get();
            tmrIssueMaster_Get();
            tmrIssueMaster_Laundary_Get();
            tmrIssueMaster_Maintainance_Get();
            tmrIssueMasterReturn_Get();
            tmrIssueMasterTransction_Get();
            tmrIssueMasterTransction_Laundary_Get();
            tmrIssueMasterTransction_Maintainance_Get();
            tmrIssueSetting_Get();
            tmrIssueTransctionReturn_Get();
            tmrItemCategoryMaster_Get();
            tmrItemCategorySetting_Get();
            tmrItemLedgerHeadLinking_Get();
            tmrItemManualConsumtion_Get();
            tmrItemPrepareSale_Receving_Get();
            tmrKotPrinterSetting_Get();
            tmrLogInlog_Get();
            tmrLogInMaster_Get();
            tmrMaintainanceItemConsumption_Get();
            tmrMasterCommonCode_Get();
            tmrMasterLevel_Get();
            tmrMasterLevel0_Get();
            tmrMasterLevel1_Get();
            tmrMasterLevel2_Get();
            tmrMasterLevel3_Get();
            tmrMasterSetting_Get();
            tmrMasterSettings_Get();
            tmrMembership_Followup_Get();
            tmrMembership_Query_Get();
            tmrMembership_Query_Service_Get();
            tmrMembership_Query_Service_Delete_Get();
            tmrMembership_Query_Service_Details_Get();
            tmrMembership_QueryRemark_Get();
            tmrMenuItem_Group_Master_Get();
            tmrMenuItem_Group_Setting_Get();
            tmrMenuItemMaster_Get();
            tmrMenuItemMasterLog_Get();
            tmrMenuitemMasterRateLog_Get();
            tmrMenuItemRateLog_Get();
            tmrMenuItemSetting_Get();
            tmrMenuItemSetting_Laundry_Get();
            tmrMenuItemSettingLog_Get();
            tmrMenuItemSettingUpdate_Get();
            tmrMenuItemsGroupSetting_Get();
            tmrMenuItemType_Get();
            tmrMenuLevel_Get();
            tmrMenuLevel2_Get();
            tmrMenuLevel3_Get();
            tmrMMS_AddLossDamage_Get();
            tmrMobile_MSG_Get();
            tmrMobile_MSG_Log_Get();
            tmrNCDepartmentMaster_Get();
            tmrNightAudit_Get();
            tmrNightAuditCancel_Get();
            tmrOrderMaster_Get();
            tmrOrderMasterBill_Get();
            tmrOrderMasterLog_Get();
            tmrOrderMasterReturn_Get();
            tmrOrderTransaction_Get();
            tmrOrderTransactionBill_Get();
            tmrOrderTransactionCopy_Get();
            tmrOrderTransactionLog_Get();
            tmrOrderTransactionReturn_Get();
            tmrOther_Services_Client_Get();
            tmrOther_Services_ClientAdv_Get();
            tmrOther_Services_ClientBill_Get();
            tmrOther_Services_Master_Get();
            tmrOutletMaster_Get();
            tmrOutletMasterBill_Get();
            tmrPo_Instruction_Details_Get();
            tmrPrinterBSK_Get();
            tmrPrinterMaster_Get();
            tmrPurchase_Get();
            tmrPurchase_DetailsItem_Get();
            tmrPurchase_DetailsItem_LOG_Get();
            tmrPurchase_LOG_Get();
            tmrPurchaseOrder_Get();
            tmrPurchaseOrderTrans_Get();
            tmrPurchaseReturn_Get();
            tmrPurchaseReturn_Items_Get();
            tmrPurchaseReturn_ItemsLog_Get();
            tmrPurchaseReturnLog_Get();
            tmrPurchaseTransaction_Get();
            tmrQueryText_Get();
            tmrReceptionMaster_Get();
            tmrReceptionSetting_Get();
            tmrRecipe_ItemStockRateSetting_Get();
            tmrReminderMaster_Get();
            tmrRequirementDepartment_Get();
            tmrRequirementDepartmentTrans_Get();
            tmrRoom_Linked_Get();
            tmrRoom_Linked_Booking_Get();
            tmrRoomBookingMaster_Get();
            tmrRoomCategoryMaster_Get();
            tmrRoomDailyMaster_Get();
            tmrRoomDailyMasterBill_Get();
            tmrRoomDailyMasterLnk_Get();
            tmrRoomDailyMasterLog_Get();
            tmrRoomDailyMasterLog_delete_Get();
            tmrRoomDailyMasterReservation_Get();
            tmrRoomNoMaster_Get();
            tmrRoomPlanTypeMaster_Get();
            tmrRoomShift_Get();
            tmrRoomTariffMaster_Get();
            tmrRoomTypeMaster_Get();
            tmrSerialNoCR_Get();
            tmrSerialNoSetting_Get();
            tmrService_Booking_Master_Get();
            tmrService_Booking_MasterBill_Get();
            tmrService_Booking_Transaction_Get();
            tmrService_Booking_TransactionBill_Get();
            tmrServices_Booking_Master_Get();
            tmrServices_Booking_MasterBill_Get();
            tmrServices_Booking_Transaction_Get();
            tmrServices_Booking_TransactionBill_Get();
            tmrServices_Master_Get();
            tmrServices_Transaction_Get();
            tmrSettlementDepartment_Get();
            tmrSettlementDepartment2_Get();
            tmrSettlementDepartment2Log_Get();
            tmrSettlementDepartmentBill_Get();
            tmrSettlementDepartmentLog_Get();
            tmrSMSSettingMaster_Get();
            tmrStockItemMaster_Get();
            tmrSubCategoryMaster_Get();
            tmrSubUnitMaster_Get();
            tmrSupplier_Item_Setting_Get();
            tmrTable_Master_Get();
            tmrTableAccess_Get();
            tmrTaxationDepartment_Get();
            tmrTaxationDepartmentBill_Get();
            tmrTaxLogMaster_Get();
            tmrTaxLogTrans_Get();
            tmrTaxMaster_Get();
            tmrTBL_DiscountUserRights_Get();
            tmrtbl_HouseKeeping_Consumption_Get();
            tmrtbl_item_barcode_master_Get();
            tmrTbl_Item_Westage_master_Get();
            tmrtbl_lost_found_item_Get();
            tmrTBL_Physical_Stock_Varification_Get();
            tmrtbl_primaryGroup_heads_Get();
            tmrTBL_Recipe_Consumption_Get();
            tmrtbl_recipe_items_master_Get();
            tmrtbl_recipe_items_master_log_Get();
            tmrtbl_recipe_items_master_Report_Get();
            tmrtbl_recipe_master_Get();
            tmrtbl_recipe_master_Log_Get();
            tmrtbl_Room_inventory_Get();
            tmrTbl_StatusAll_Get();
            tmrtbl_User_Editing_Rights_Get();
            tmrTBL_Void_Reason_Master_Get();
            tmrTbl_Voucher_Master_Get();
            tmrTbl_Voucher_MasterDelete_Get();
            tmrTbl_Voucher_MasterDeleteSp_Get();
            tmrTbl_Voucher_MasterLog_Get();
            tmrtblBooking_Get();
            tmrtblClient_Get();
            tmrtblClientRenew_Get();
            tmrTBLFieldSetting_Get();
            tmrTblKotTransfer_Get();
            tmrtblMenuItemSetting_Get();
            tmrtblOffersSend_Get();
            tmrTelephoneDirectory_Get();
            tmrTypeNames_Get();
            tmrTypeNames1_Get();
            tmrUnit_Master_Get();
            tmrUpdateLogMaster_Get();
            tmrUpdateLogTransactionMaster_Get();
            tmrUserForm_Get();
            tmrUserLogMaster_Get();
            tmrUserMenu_Get();
            tmrUserRights_Get();
            tmrUserRightsForm_Get();
            tmrUserRole_Master_Get();
            tmrUserSubMenu_Get();
            tmrUserSubSubMenu_Get();
            tmrUserTypeNames_Get();
            tmrWaiter_Master_Get();
            tmrWorkExcelSheet_Get();
        }

        #region tmrAgentMaster

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for AgentMaster and keeps the first cell of its first result
        /// set in strAgentMaster1 and the first cell of its second result set in strAgentMaster2.
        /// tmrAgentMaster_Tick uses strAgentMaster1 as the column list of its SELECT and INSERT and
        /// strAgentMaster2 as the body of its UPDATE ... SET, so both must name columns that exist
        /// in AgentMaster and Z_Temp_AgentMaster.
        /// </summary>
        private void tmrAgentMaster_Get()
        {
            using (SqlConnection objcon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objcmd = new SqlCommand())
                {
                    using (SqlDataAdapter objda = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            string strQ = "EXEC Set_XMLdata1_TypeIUD 'AgentMaster'";
                            if (objcon.State == System.Data.ConnectionState.Open) objcon.Close(); objcon.Open();
                            // Fill stores every result set the procedure returns as a separate
                            // table in DS, in order, which is what lets Tables[0] and Tables[1] be
                            // read below.
                            objcmd.CommandText = strQ; objcmd.Connection = objcon; objda.SelectCommand = objcmd; objda.Fill(DS);
                            objcon.Close();
                            // Only the table count is checked, yet both the first and the second
                            // table are read, so the procedure is expected to return two result
                            // sets with at least one row each. When it returns none, the fields
                            // keep their previous values.
                            if (DS.Tables.Count > 0)
                            {
                                strAgentMaster1 = DS.Tables[0].Rows[0][0].ToString();
                                strAgentMaster2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads at most one pending AgentMaster row per tick, in AgentId order, and marks it as
        /// uploaded only when the server reports at least one affected row for it.
        /// </summary>
        private void tmrAgentMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling the timer first keeps the next tick from starting while this one is
                // still working against both databases; both the normal path and the outer catch
                // turn it back on.
                tmrAgentMaster.Enabled = false;
                int intSuccess = 0; string qry2 = "";
                using (SqlConnection objcon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objcmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objda = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // TOP 1 with ORDER BY AgentId picks the lowest pending AgentId for
                                // this branch. A row leaves the pending set only once it is
                                // marked, so a row that keeps failing is picked again on every
                                // tick, ahead of the rows after it.
                                qry2 = "SELECT TOP 1 " + strAgentMaster1 + " FROM AgentMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY AgentId";
                                // The branch goes in as a parameter, while the column list is
                                // spliced in as text taken from tmrAgentMaster_Get.
                                objcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                if (objcon.State == ConnectionState.Open) objcon.Close();
                                // The local connection is closed before the server upload opens
                                // its own, so this handler holds only one open connection at a
                                // time.
                                objcon.Open(); objcmd.CommandText = qry2; objcmd.Connection = objcon; objda.SelectCommand = objcmd; objda.Fill(dt);
                                objcon.Close();
                                // With no pending row the handler does nothing but re-enable the
                                // timer.
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    //Server Upload
                                    using (SqlConnection objconServerUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objcmdServerUpdate = new SqlCommand("", objconServerUpload))
                                        {
                                            try
                                            {
                                                objcmdServerUpdate.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's rows from the server
                                                // staging table first means the UPDATE and INSERT
                                                // below see only the row copied in this tick. The
                                                // @BranchId parameter stays on this command and
                                                // serves every later statement run through it.
                                                objconServerUpload.Open(); objcmdServerUpdate.CommandText = "DELETE FROM Z_Temp_AgentMaster WHERE BranchId=@BranchId"; objcmdServerUpdate.ExecuteNonQuery();
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(objconServerUpload))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. No column mappings
                                                        // are set, so the DataTable's columns go to the
                                                        // staging table by position, and the column list
                                                        // must follow the staging table's column order.
                                                        sbc.BulkCopyTimeout = 60000; sbc.DestinationTableName = "Z_Temp_AgentMaster"; sbc.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // A bulk-copy failure is logged as stage 1 and
                                                        // swallowed, so the statements below still run
                                                        // against an empty staging table. They then affect
                                                        // no rows, intSuccess stays 0 and the local row
                                                        // stays pending.
                                                        cn.write_Log("AgentMaster", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds and covers the
                                                // UPDATE, INSERT and DELETE that follow; the first
                                                // DELETE above ran with the default timeout.
                                                objcmdServerUpdate.CommandTimeout = 60;
                                                // Updates the server row that matches the staged row
                                                // on AgentId and BranchId, using the SET clause from
                                                // strAgentMaster2, and adds the affected-row count
                                                // to intSuccess. Example: if AgentId 7 already
                                                // exists on the server, this returns 1 and the
                                                // INSERT below returns 0.
                                                qry2 = "UPDATE d1 SET " + strAgentMaster2 + " FROM AgentMaster d1 INNER JOIN Z_Temp_AgentMaster d2 ON d1.AgentId=d2.AgentId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objcmdServerUpdate.CommandText = qry2; intSuccess = intSuccess + objcmdServerUpdate.ExecuteNonQuery();
                                                // Inserts the staged row only when no server row has
                                                // the same AgentId and BranchId. For a single staged
                                                // row held at most once on the server, one of the
                                                // two statements affects it, so intSuccess totals 1
                                                // either way.
                                                qry2 = " INSERT INTO AgentMaster (" + strAgentMaster1 + ")"; qry2 = qry2 + " SELECT " + strAgentMaster1; qry2 = qry2 + " FROM Z_Temp_AgentMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT AgentId,BranchId FROM AgentMaster tbl WHERE tbl.AgentId=tb.AgentId AND tbl.BranchId=tb.BranchId)";
                                                objcmdServerUpdate.CommandText = qry2; intSuccess = intSuccess + objcmdServerUpdate.ExecuteNonQuery();
                                                // The staging rows are removed after the merge so
                                                // the next tick starts clean; this count is not
                                                // added to intSuccess.
                                                qry2 = " ;DELETE FROM Z_Temp_AgentMaster WHERE BranchId=@BranchId";
                                                objcmdServerUpdate.CommandText = qry2; objcmdServerUpdate.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                // A failure anywhere in the server steps is logged
                                                // as stage 2. intSuccess keeps whatever counts were
                                                // added before the failure, and the local row is
                                                // marked only if those counts reach the row count.
                                                cn.write_Log("AgentMaster", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                objconServerUpload.Close();
                                            }
                                        }
                                    }

                                    // The local row is marked only when the server reported at
                                    // least as many affected rows as were uploaded, which with TOP
                                    // 1 means one. Example: UPDATE 0 + INSERT 1 = 1 ≥ 1, so the
                                    // row is marked; 0 + 0 = 0 < 1, so it stays pending for the
                                    // next tick.
                                    if (intSuccess >= dt.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection objcon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objcmd1 = new SqlCommand("", objcon1))
                                            {
                                                try
                                                {
                                                    objcmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The same staging technique runs on the local
                                                    // database: the uploaded row is copied into the
                                                    // local Z_Temp_AgentMaster so that the flag UPDATE
                                                    // can find it by joining on AgentId and BranchId.
                                                    objcon1.Open(); objcmd1.CommandText = "DELETE FROM Z_Temp_AgentMaster WHERE BranchId=@BranchId"; objcmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy sbc1 = new SqlBulkCopy(objcon1))
                                                    {
                                                        try
                                                        {
                                                            sbc1.BulkCopyTimeout = 60000; sbc1.DestinationTableName = "Z_Temp_AgentMaster"; sbc1.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception exp)
                                                        {
                                                            // If this copy fails, the flag UPDATE below matches
                                                            // nothing and the row is sent again on a later tick.
                                                            // The server merge then updates that row in place
                                                            // rather than inserting a second copy.
                                                            cn.write_Log("AgentMaster", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc1.Close();
                                                        }
                                                    }
                                                    // This local timeout is in seconds and is set
                                                    // separately from the 60 seconds used for the server
                                                    // commands.
                                                    objcmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row that was
                                                    // just confirmed, which drops it from the pending
                                                    // query at the top, then clears this branch's
                                                    // staging rows in the same batch. The join matches
                                                    // on AgentId and BranchId and has no separate
                                                    // @BranchId filter.
                                                    qry2 = "UPDATE d1 SET ServerUpdate1=1 FROM AgentMaster d1 INNER JOIN Z_Temp_AgentMaster d2 ON d1.AgentId=d2.AgentId AND d1.BranchId=d2.BranchId;";
                                                    qry2 = qry2 + " ;DELETE FROM Z_Temp_AgentMaster WHERE BranchId=@BranchId";
                                                    objcmd1.CommandText = qry2; objcmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    cn.write_Log("AgentMaster", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    objcon1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry2 = null;
                tmrAgentMaster.Enabled = true;
            }
            catch (Exception exp)
            {
                // Stage 5 covers failures outside the inner try blocks, such as the local
                // pending-row query. The timer is re-enabled here too, so uploading resumes on the
                // next tick.
                cn.write_Log("AgentMaster", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrAgentMaster.Enabled = true;
            }
        }

        #endregion
        #region tmrBanquet_Bill
        /// <summary>
        /// Same setup as tmrAgentMaster_Get for Banquet_Bill. The first result set's first cell
        /// becomes the column list strBanquet_Bill1, and the second result set's first cell becomes
        /// the SET clause strBanquet_Bill2, both used by tmrBanquet_Bill_Tick.
        /// </summary>
        private void tmrBanquet_Bill_Get()
        {
            using (SqlConnection objcon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objcmd = new SqlCommand())
                {
                    using (SqlDataAdapter objda = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            string strQ = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Bill'";
                            if (objcon.State == System.Data.ConnectionState.Open) objcon.Close(); objcon.Open();
                            objcmd.CommandText = strQ; objcmd.Connection = objcon; objda.SelectCommand = objcmd; objda.Fill(DS);
                            objcon.Close();
                            // As in the AgentMaster setup, both result sets are read once any
                            // exists; if the procedure returns nothing, both fields keep their
                            // previous values.
                            if (DS.Tables.Count > 0)
                            {
                                strBanquet_Bill1 = DS.Tables[0].Rows[0][0].ToString();
                                strBanquet_Bill2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same one-row upload-and-confirm cycle as tmrAgentMaster_Tick, keyed on MROrderId and
        /// BranchId, with log entries under Banquet_Bill stages 1 to 5.
        /// </summary>
        private void tmrBanquet_Bill_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_Bill.Enabled = false;
                int intSuccess = 0; string qry2 = "";
                using (SqlConnection objcon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objcmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objda = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // Picks the lowest pending MROrderId for this branch. The key used
                                // here, in the joins and in the NOT EXISTS check must be the same
                                // column, so that the merge and the flag update reach the row that
                                // was read.
                                qry2 = "SELECT TOP 1 " + strBanquet_Bill1 + " FROM Banquet_Bill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MROrderId";
                                objcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                if (objcon.State == ConnectionState.Open) objcon.Close();
                                objcon.Open(); objcmd.CommandText = qry2; objcmd.Connection = objcon; objda.SelectCommand = objcmd; objda.Fill(dt);
                                objcon.Close();
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    //Server Upload
                                    using (SqlConnection objconServerUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objcmdServerUpdate = new SqlCommand("", objconServerUpload))
                                        {
                                            try
                                            {
                                                objcmdServerUpdate.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Only this branch's staging rows on the server are
                                                // cleared before the copy, so rows staged for other
                                                // branches are left alone.
                                                objconServerUpload.Open(); objcmdServerUpdate.CommandText = "DELETE FROM Z_Temp_Banquet_Bill WHERE BranchId=@BranchId"; objcmdServerUpdate.ExecuteNonQuery();
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(objconServerUpload))
                                                {
                                                    try
                                                    {
                                                        sbc.BulkCopyTimeout = 60000; sbc.DestinationTableName = "Z_Temp_Banquet_Bill"; sbc.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        cn.write_Log("Banquet_Bill", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }
                                                objcmdServerUpdate.CommandTimeout = 60;
                                                // Update-or-insert on MROrderId and BranchId: an
                                                // existing server row adds 1 here and a new row adds
                                                // 1 from the INSERT below, so a successful
                                                // single-row upload totals 1.
                                                qry2 = "UPDATE d1 SET " + strBanquet_Bill2 + " FROM Banquet_Bill d1 INNER JOIN Z_Temp_Banquet_Bill d2 ON d1.MROrderId=d2.MROrderId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objcmdServerUpdate.CommandText = qry2; intSuccess = intSuccess + objcmdServerUpdate.ExecuteNonQuery();
                                                qry2 = " INSERT INTO Banquet_Bill (" + strBanquet_Bill1 + ")"; qry2 = qry2 + " SELECT " + strBanquet_Bill1; qry2 = qry2 + " FROM Z_Temp_Banquet_Bill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MROrderId,BranchId FROM Banquet_Bill tbl WHERE tbl.MROrderId=tb.MROrderId AND tbl.BranchId=tb.BranchId)";
                                                objcmdServerUpdate.CommandText = qry2; intSuccess = intSuccess + objcmdServerUpdate.ExecuteNonQuery();
                                                qry2 = " ;DELETE FROM Z_Temp_Banquet_Bill WHERE BranchId=@BranchId";
                                                objcmdServerUpdate.CommandText = qry2; objcmdServerUpdate.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                cn.write_Log("Banquet_Bill", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                objconServerUpload.Close();
                                            }
                                        }
                                    }

                                    // Same confirmation rule: the local flag is set only if the
                                    // server merge affected at least one row for each uploaded
                                    // row.
                                    if (intSuccess >= dt.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection objcon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objcmd1 = new SqlCommand("", objcon1))
                                            {
                                                try
                                                {
                                                    objcmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    objcon1.Open(); objcmd1.CommandText = "DELETE FROM Z_Temp_Banquet_Bill WHERE BranchId=@BranchId"; objcmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy sbc1 = new SqlBulkCopy(objcon1))
                                                    {
                                                        try
                                                        {
                                                            sbc1.BulkCopyTimeout = 60000; sbc1.DestinationTableName = "Z_Temp_Banquet_Bill"; sbc1.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception exp)
                                                        {
                                                            cn.write_Log("Banquet_Bill", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc1.Close();
                                                        }
                                                    }
                                                    objcmd1.CommandTimeout = 60000;
                                                    // Marks the confirmed local Banquet_Bill row, so
                                                    // that the next tick's query moves on to the next
                                                    // pending MROrderId.
                                                    qry2 = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_Bill d1 INNER JOIN Z_Temp_Banquet_Bill d2 ON d1.MROrderId=d2.MROrderId AND d1.BranchId=d2.BranchId;";
                                                    qry2 = qry2 + " ;DELETE FROM Z_Temp_Banquet_Bill WHERE BranchId=@BranchId";
                                                    objcmd1.CommandText = qry2; objcmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    cn.write_Log("Banquet_Bill", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    objcon1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry2 = null;
                tmrBanquet_Bill.Enabled = true;
            }
            catch (Exception exp)
            {
                // Stage 5 logs failures outside the inner blocks, and the timer is still
                // re-enabled so the pending row is tried again.
                cn.write_Log("Banquet_Bill", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrBanquet_Bill.Enabled = true;
            }
        }

        #endregion
        #region tmrBanquet_Bill_Transaction
        /// <summary>
        /// Loads the column list and SET clause for Banquet_Bill_Transaction into
        /// strBanquet_Bill_Transaction1 and strBanquet_Bill_Transaction2, in the same way as the
        /// other setup methods.
        /// </summary>
        private void tmrBanquet_Bill_Transaction_Get()
        {
            using (SqlConnection objcon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objcmd = new SqlCommand())
                {
                    using (SqlDataAdapter objda = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            string strQ = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Bill_Transaction'";
                            if (objcon.State == System.Data.ConnectionState.Open) objcon.Close(); objcon.Open();
                            objcmd.CommandText = strQ; objcmd.Connection = objcon; objda.SelectCommand = objcmd; objda.Fill(DS);
                            objcon.Close();
                            // The two strings stay paired: the first is used as a column list and
                            // the second as an UPDATE SET clause, so swapping the result-set order
                            // would break the generated SQL.
                            if (DS.Tables.Count > 0)
                            {
                                strBanquet_Bill_Transaction1 = DS.Tables[0].Rows[0][0].ToString();
                                strBanquet_Bill_Transaction2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}

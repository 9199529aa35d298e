/*
 * Copies rows of four tables (FinancialYearMaster, FnBOfferSettingItem, FnBOfferSettingItemOffer
 * and FnbSessionSetting) from the getConnection database to the getConnectionServerUpload
 * database, moving one row per timer tick and flagging it with ServerUpdate1=1 once the
 * server-side counts cover it. Each table has a _Get method that runs Set_XMLdata1_TypeIUD with
 * the table name and keeps the first cell of two result sets in class fields. The matching _Tick
 * handler uses the first field as the column list for SELECT and INSERT and the second as the SET
 * clause of the server UPDATE, so its queries only hold real text once that _Get has run. A tick
 * stages the lowest-keyed pending row for PageBase.BranchId in a Z_Temp_ table on the server and
 * merges it there, then stages it again locally and flags it. Tick handlers log failures through
 * write_Log with the table name and a step tag from 1 to 5 instead of throwing, and they turn
 * their timer off for the length of a tick and back on afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region [ private void tmrGuest_Master_Get() ]
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Guest_Master' and keeps row 0, column 0 of its first and
        /// second result sets in strGuest_Master1 and strGuest_Master2, the same pattern the other
        /// _Get methods use for their tables. Nothing here catches exceptions, so a failure to
        /// connect or to run the procedure reaches the caller.
        /// </summary>
        private void tmrGuest_Master_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Only the first cell of the first two result sets is read; any
                            // further rows, columns or result sets are ignored.
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'Guest_Master'";

                            if (con.State == ConnectionState.Open)
                                con.Close();

                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, which is why Tables[0] and Tables[1] map to its first
                            // and second SELECT.
                            da.Fill(ds);
                            con.Close();

                            // Only the table count is checked: with a single result set Tables[1]
                            // throws IndexOutOfRangeException, and an empty first table makes
                            // Rows[0] throw, both reaching the caller. With no result sets at all
                            // the two fields keep whatever they held before.
                            if (ds.Tables.Count > 0)
                            {
                                strGuest_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strGuest_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region [ private void tmrFinancialYearMaster_Tick(object sender, EventArgs e) ]
        /// <summary>
        /// Moves at most one pending FinancialYearMaster row per call: reads it locally, upserts it
        /// on the upload server through Z_Temp_FinancialYearMaster, and, when the upsert counts
        /// cover it, flags it with ServerUpdate1=1 through the local Z_Temp_FinancialYearMaster. A
        /// row that is not flagged stays at ServerUpdate1=0 and is picked again on a later tick, so
        /// a failed upload is retried. Column list and SET clause come from strFinancialYearMaster1
        /// and strFinancialYearMaster2.
        /// </summary>
        private void tmrFinancialYearMaster_Tick(object sender, EventArgs e)
        {
            // Sums rows touched by the server UPDATE and INSERT; at the end it is compared with
            // the number of rows read to decide whether to flag them locally.
            int iRowAffected = 0;
            String strQuery = "";

            try
            {
                // Stops further Tick events while this one runs, so a slow upload cannot overlap
                // the next tick; both the normal path and the outer catch turn the timer back on.
                tmrFinancialYearMaster.Enabled = false;

                iRowAffected = 0;
                strQuery = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            // The query built below takes TOP 1 with ServerUpdate1=0, so at most
                            // one row moves per tick, and ORDER BY FinancialYearID makes it the
                            // lowest pending key; strFinancialYearMaster1 is spliced in as the
                            // column list, so the staged DataTable has exactly those columns.
                            using (DataSet ds = new DataSet())
                            {
                                // Getting data from Local DB Server
                                strQuery = "SELECT TOP 1 " + strFinancialYearMaster1 + " FROM FinancialYearMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY FinancialYearID";

                                if (con.State == ConnectionState.Open)
                                    con.Close();

                                con.Open();
                                cmd.CommandText = strQuery;
                                // @BranchId restricts the read to PageBase.BranchId; the same
                                // value is bound again on each later command so every staging
                                // delete and server statement stays inside this branch.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                // With no pending row the tick does nothing more than re-enable
                                // the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // First phase, run against the getConnectionServerUpload
                                    // connection: merge the row into the server's
                                    // FinancialYearMaster.
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // Added once: SqlCommand keeps its Parameters
                                                // collection when CommandText changes, so every
                                                // statement run on cmd1 below reads this @BranchId.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears leftover staging rows for this branch
                                                // first, so the UPDATE and INSERT below see only
                                                // this tick's row.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_FinancialYearMaster WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();

                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so 60 * 1000 allows
                                                        // up to 60000 seconds for the copy.
                                                        objbulk.BulkCopyTimeout = 60 * 1000;
                                                        objbulk.DestinationTableName = "Z_Temp_FinancialYearMaster";
                                                        // Without ColumnMappings, WriteToServer maps
                                                        // DataTable columns to the destination by ordinal
                                                        // position, so the column order from
                                                        // strFinancialYearMaster1 has to line up with
                                                        // Z_Temp_FinancialYearMaster.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is logged with tag 1 and not
                                                        // rethrown; if no row reached the staging table, the
                                                        // UPDATE and INSERT below affect 0 rows,
                                                        // iRowAffected stays 0 and the row is left unflagged
                                                        // for the next tick.
                                                        cn.write_Log("FinancialYearMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }

                                                // CommandTimeout is in seconds: 60 seconds for each
                                                // of the UPDATE, INSERT and clean-up statements that
                                                // follow.
                                                cmd1.CommandTimeout = 60;
                                                // Updates server rows whose (FinancialYearID,
                                                // BranchId) pair matches a staged row;
                                                // strFinancialYearMaster2 supplies the text between
                                                // SET and FROM, so it has to be valid against the d1
                                                // and d2 aliases used here.
                                                strQuery = "UPDATE d1 SET " + strFinancialYearMaster2 +
                                                            " FROM FinancialYearMaster d1 INNER JOIN Z_Temp_FinancialYearMaster d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strQuery;
                                                // ExecuteNonQuery returns the rows the UPDATE
                                                // changed; for a staged key that already exists on
                                                // the server this adds 1.
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                // Inserts staged rows whose (FinancialYearID,
                                                // BranchId) pair is not yet on the server, so
                                                // together with the UPDATE this is an upsert: a
                                                // staged row is matched by the UPDATE when its pair
                                                // exists and picked by the INSERT when it does not.
                                                strQuery = " INSERT INTO FinancialYearMaster (" + strFinancialYearMaster1 + ")";
                                                strQuery = strQuery + " SELECT " + strFinancialYearMaster1;
                                                strQuery = strQuery + " FROM Z_Temp_FinancialYearMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT FinancialYearID,BranchId FROM FinancialYearMaster tbl WHERE tbl.FinancialYearID=tb.FinancialYearID AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strQuery;
                                                // Worked case: a new key gives 0 from the UPDATE and
                                                // 1 from the INSERT, an existing key gives 1 and 0;
                                                // either way iRowAffected reaches 1, equal to the
                                                // single row read.
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                // Leaves the server staging table empty for this
                                                // branch once the row is merged.
                                                strQuery = " ;DELETE FROM Z_Temp_FinancialYearMaster WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strQuery;
                                                cmd1.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other failure in this phase (opening the
                                                // connection, the delete, the UPDATE or the INSERT)
                                                // is logged with tag 2; iRowAffected keeps whatever
                                                // was added before the failure and execution goes on
                                                // to the flag check.
                                                cn.write_Log("FinancialYearMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closes the server connection whether or not the
                                                // phase failed, before the local phase opens its
                                                // own.
                                                con1.Close();
                                            }
                                        }
                                    }

                                    // Flags only when the server statements touched at least as
                                    // many rows as were read: with TOP 1, one row read needs
                                    // iRowAffected of at least 1. If the upload failed before any
                                    // count was added, 0 is less than 1, nothing is flagged and
                                    // the row is read again next tick.
                                    if (iRowAffected >= ds.Tables[0].Rows.Count)
                                    {
                                        // Second phase, on the getConnection connection the row
                                        // was read from: mark it as sent.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Same staging clean-up as on the server, now in the
                                                    // local Z_Temp_FinancialYearMaster, so the join
                                                    // below sees only this tick's row for the branch.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_FinancialYearMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60 * 1000;
                                                            objbulk.DestinationTableName = "Z_Temp_FinancialYearMaster";
                                                            // Stages the same DataTable locally; its
                                                            // FinancialYearID and BranchId columns are what the
                                                            // flag UPDATE joins on.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged with tag 3; if nothing reached the local
                                                            // staging table, the flag UPDATE matches no row and
                                                            // the row is uploaded again on a later tick.
                                                            cn.write_Log("FinancialYearMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }

                                                    // 60 * 1000 seconds for the flag batch, against 60
                                                    // seconds for the server statements.
                                                    cmd1.CommandTimeout = 60 * 1000;
                                                    // Sets ServerUpdate1=1 on local rows whose
                                                    // (FinancialYearID, BranchId) appears in the staging
                                                    // table, then empties the branch's staging rows, as
                                                    // one two-statement batch. A flagged row no longer
                                                    // matches the ServerUpdate1=0 read, so the next tick
                                                    // moves on to the next key.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM FinancialYearMaster d1 INNER JOIN Z_Temp_FinancialYearMaster d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_FinancialYearMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged with tag 4; the row stays unflagged and is
                                                    // sent again later, where the server upsert takes it
                                                    // through the UPDATE instead of the INSERT.
                                                    cn.write_Log("FinancialYearMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }
                }

                strQuery = null;

                // Re-enabled only after both phases finish, so the next tick reads the
                // ServerUpdate1 state this tick left behind.
                tmrFinancialYearMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches what escapes the inner blocks, such as a failed local read, for example
                // when strFinancialYearMaster1 has not yet been filled and the SELECT has no
                // column list; logs it with tag 5 and restarts the timer so one error does not
                // stop the sync.
                cn.write_Log("FinancialYearMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrFinancialYearMaster.Enabled = true;
            }

        }
        #endregion

        #region [ private void tmrFnBOfferSettingItem_Get() ]
        /// <summary>
        /// Fills strFnBOfferSettingItem1 and strFnBOfferSettingItem2 from the first cell of the
        /// first two result sets of Set_XMLdata1_TypeIUD 'FnBOfferSettingItem'.
        /// tmrFnBOfferSettingItem_Tick uses the first as its column list and the second as its SET
        /// clause, so this has to run before that handler's queries are usable.
        /// </summary>
        private void tmrFnBOfferSettingItem_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'FnBOfferSettingItem'";

                            if (con.State == ConnectionState.Open)
                                con.Close();

                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            // As in tmrGuest_Master_Get, a single result set or an empty first
                            // table throws here and the exception reaches the caller; with none
                            // the fields keep their old values.
                            if (ds.Tables.Count > 0)
                            {
                                strFnBOfferSettingItem1 = ds.Tables[0].Rows[0][0].ToString();
                                strFnBOfferSettingItem2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region [ private void tmrFnBOfferSettingItem_Tick(object sender, EventArgs e) ]
        /// <summary>
        /// Same two-phase transfer as tmrFinancialYearMaster_Tick for FnBOfferSettingItem, keyed on
        /// (OSCId, BranchId) and staged through Z_Temp_FnBOfferSettingItem on both sides; log tags
        /// 1 to 5 mark the same steps.
        /// </summary>
        private void tmrFnBOfferSettingItem_Tick(object sender, EventArgs e)
        {
            int iRowAffected = 0;
            String strQuery = "";

            try
            {
                // Timer off for the length of the tick so runs never overlap; turned back on in
                // both exit paths below.
                tmrFnBOfferSettingItem.Enabled = false;

                iRowAffected = 0;
                strQuery = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            // The SELECT built below takes the single lowest-OSCId row of this
                            // branch with ServerUpdate1=0, using strFnBOfferSettingItem1 as its
                            // column list.
                            using (DataSet ds = new DataSet())
                            {
                                // Getting data from Local DB Server
                                strQuery = "SELECT TOP 1 " + strFnBOfferSettingItem1 + " FROM FnBOfferSettingItem WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSCId";

                                if (con.State == ConnectionState.Open)
                                    con.Close();

                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                // Stops here when no FnBOfferSettingItem row is pending.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // One @BranchId serves the staging delete, UPDATE,
                                                // INSERT and final delete, since changing
                                                // CommandText keeps the parameter.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmd1.CommandText = "DELETE FROM Z_Temp_FnBOfferSettingItem WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();

                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60 * 1000;
                                                        objbulk.DestinationTableName = "Z_Temp_FnBOfferSettingItem";
                                                        // Columns are copied by position, so
                                                        // strFnBOfferSettingItem1's order has to match
                                                        // Z_Temp_FnBOfferSettingItem; a failure is logged
                                                        // with tag 1 and the merge below then finds nothing
                                                        // to count.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("FnBOfferSettingItem", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }

                                                cmd1.CommandTimeout = 60;
                                                // Updates the server row that shares OSCId and
                                                // BranchId with the staged row;
                                                // strFnBOfferSettingItem2 is the SET text placed
                                                // before FROM.
                                                strQuery = "UPDATE d1 SET " + strFnBOfferSettingItem2 +
                                                            " FROM FnBOfferSettingItem d1 INNER JOIN Z_Temp_FnBOfferSettingItem d2 ON d1.OSCId=d2.OSCId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strQuery;
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                // Inserts the staged row only when no server row has
                                                // its (OSCId, BranchId), so a row sent twice updates
                                                // rather than duplicates.
                                                strQuery = " INSERT INTO FnBOfferSettingItem (" + strFnBOfferSettingItem1 + ")";
                                                strQuery = strQuery + " SELECT " + strFnBOfferSettingItem1;
                                                strQuery = strQuery + " FROM Z_Temp_FnBOfferSettingItem tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSCId,BranchId FROM FnBOfferSettingItem tbl WHERE tbl.OSCId=tb.OSCId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strQuery;
                                                // After both statements, iRowAffected is 1 for a
                                                // normal single-row upsert: 1 + 0 for an existing
                                                // OSCId, 0 + 1 for a new one.
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_FnBOfferSettingItem WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strQuery;
                                                cmd1.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Tag 2 covers failures in this phase outside the
                                                // bulk copy; the count so far is kept for the check
                                                // below.
                                                cn.write_Log("FnBOfferSettingItem", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }
                                    }

                                    // One row read needs a count of at least 1 before the local
                                    // row is flagged; otherwise it stays pending and is retried
                                    // next tick.
                                    if (iRowAffected >= ds.Tables[0].Rows.Count)
                                    {
                                        // Local flagging phase on the getConnection connection.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows so only
                                                    // this tick's OSCId is joined below.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_FnBOfferSettingItem WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60 * 1000;
                                                            objbulk.DestinationTableName = "Z_Temp_FnBOfferSettingItem";
                                                            // Tag 3 on failure; an empty local staging table
                                                            // leaves the row unflagged.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("FnBOfferSettingItem", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60 * 1000;
                                                    // Flags local rows matched by (OSCId, BranchId) in
                                                    // the staging table, then clears this branch's
                                                    // staging rows in the same batch.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM FnBOfferSettingItem d1 INNER JOIN Z_Temp_FnBOfferSettingItem d2 ON d1.OSCId=d2.OSCId AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_FnBOfferSettingItem WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Tag 4: the row stays unflagged and is sent again,
                                                    // which the server upsert absorbs.
                                                    cn.write_Log("FnBOfferSettingItem", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }
                }

                strQuery = null;

                // Normal exit re-enables the timer so the next pending row is picked up on the
                // next tick.
                tmrFnBOfferSettingItem.Enabled = true;
            }
            catch (Exception ex)
            {
                // Tag 5 for anything not caught inside, such as the local read failing; the timer
                // is restarted either way.
                cn.write_Log("FnBOfferSettingItem", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrFnBOfferSettingItem.Enabled = true;
            }
        }
        #endregion


        #region [ private void tmrFnBOfferSettingItemOffer_Get() ]
        /// <summary>
        /// Fills strFnBOfferSettingItemOffer1 and strFnBOfferSettingItemOffer2 from the first cell
        /// of the first two result sets of Set_XMLdata1_TypeIUD 'FnBOfferSettingItemOffer', used by
        /// tmrFnBOfferSettingItemOffer_Tick as column list and SET clause.
        /// </summary>
        private void tmrFnBOfferSettingItemOffer_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'FnBOfferSettingItemOffer'";

                            if (con.State == ConnectionState.Open)
                                con.Close();

                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            // Only the table count is checked: a missing second table or an empty
                            // first one throws here, uncaught.
                            if (ds.Tables.Count > 0)
                            {
                                strFnBOfferSettingItemOffer1 = ds.Tables[0].Rows[0][0].ToString();
                                strFnBOfferSettingItemOffer2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region [ private void tmrFnBOfferSettingItemOffer_Tick(object sender, EventArgs e) ]
        /// <summary>
        /// Same two-phase transfer for FnBOfferSettingItemOffer, keyed on (OSCI_Id, BranchId) and
        /// staged through Z_Temp_FnBOfferSettingItemOffer on the server and locally.
        /// </summary>
        private void tmrFnBOfferSettingItemOffer_Tick(object sender, EventArgs e)
        {
            int iRowAffected = 0;
            String strQuery = "";

            try
            {
                // Disabled first so a slow tick is not re-entered; restored on both exit paths.
                tmrFnBOfferSettingItemOffer.Enabled = false;

                iRowAffected = 0;
                strQuery = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            // The SELECT built below picks the lowest pending OSCI_Id for the
                            // branch, one row per tick, with strFnBOfferSettingItemOffer1 as the
                            // column list.
                            using (DataSet ds = new DataSet())
                            {
                                // Getting data from Local DB Server
                                strQuery = "SELECT TOP 1 " + strFnBOfferSettingItemOffer1 + " FROM FnBOfferSettingItemOffer WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSCI_Id";

                                if (con.State == ConnectionState.Open)
                                    con.Close();

                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                // No pending row means no server or local work this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties the server staging rows for this branch
                                                // before the copy, so the merge sees only this
                                                // tick's row.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_FnBOfferSettingItemOffer WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();

                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60 * 1000;
                                                        objbulk.DestinationTableName = "Z_Temp_FnBOfferSettingItemOffer";
                                                        // Positional copy into
                                                        // Z_Temp_FnBOfferSettingItemOffer; on failure, tag 1
                                                        // is logged and the row stays pending.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("FnBOfferSettingItemOffer", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }

                                                cmd1.CommandTimeout = 60;
                                                // Server UPDATE joined on OSCI_Id and BranchId with
                                                // strFnBOfferSettingItemOffer2 as the SET text.
                                                strQuery = "UPDATE d1 SET " + strFnBOfferSettingItemOffer2 +
                                                            " FROM FnBOfferSettingItemOffer d1 INNER JOIN Z_Temp_FnBOfferSettingItemOffer d2 ON d1.OSCI_Id=d2.OSCI_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strQuery;
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                // INSERT for staged rows whose (OSCI_Id, BranchId)
                                                // pair is absent on the server, completing the
                                                // upsert.
                                                strQuery = " INSERT INTO FnBOfferSettingItemOffer (" + strFnBOfferSettingItemOffer1 + ")";
                                                strQuery = strQuery + " SELECT " + strFnBOfferSettingItemOffer1;
                                                strQuery = strQuery + " FROM Z_Temp_FnBOfferSettingItemOffer tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSCI_Id,BranchId FROM FnBOfferSettingItemOffer tbl WHERE tbl.OSCI_Id=tb.OSCI_Id AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strQuery;
                                                // For the single staged row the two counts add up to
                                                // 1 when the merge works, which is what the check
                                                // below requires.
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_FnBOfferSettingItemOffer WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strQuery;
                                                cmd1.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Tag 2 for failures in the server phase; execution
                                                // continues to the count check.
                                                cn.write_Log("FnBOfferSettingItemOffer", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }
                                    }

                                    // Flag only when the merge counted at least the one row read.
                                    if (iRowAffected >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows in the local staging
                                                    // table before restaging the row there.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_FnBOfferSettingItemOffer WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60 * 1000;
                                                            objbulk.DestinationTableName = "Z_Temp_FnBOfferSettingItemOffer";
                                                            // Restages the same row locally so the flag UPDATE
                                                            // can join on it; tag 3 on failure.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("FnBOfferSettingItemOffer", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60 * 1000;
                                                    // Marks the local row sent by joining on (OSCI_Id,
                                                    // BranchId), then clears this branch's staging rows
                                                    // in one batch.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM FnBOfferSettingItemOffer d1 INNER JOIN Z_Temp_FnBOfferSettingItemOffer d2 ON d1.OSCI_Id=d2.OSCI_Id AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_FnBOfferSettingItemOffer WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Tag 4; an unflagged row is uploaded again on a
                                                    // later tick.
                                                    cn.write_Log("FnBOfferSettingItemOffer", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }
                }

                strQuery = null;

                // Timer back on after a completed tick.
                tmrFnBOfferSettingItemOffer.Enabled = true;
            }
            catch (Exception ex)
            {
                // Tag 5 for uncaught failures such as the local read; the timer is restarted so
                // later ticks still run.
                cn.write_Log("FnBOfferSettingItemOffer", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrFnBOfferSettingItemOffer.Enabled = true;
            }
        }
        #endregion

        #region [ private void tmrFnbSessionSetting_Get() ]
        /// <summary>
        /// Fills strFnbSessionSetting1 and strFnbSessionSetting2 from the first cell of the first
        /// two result sets of Set_XMLdata1_TypeIUD 'FnbSessionSetting'; tmrFnbSessionSetting_Tick
        /// splices them into its SELECT, INSERT and UPDATE text.
        /// </summary>
        private void tmrFnbSessionSetting_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'FnbSessionSetting'";

                            if (con.State == ConnectionState.Open)
                                con.Close();

                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            // As in the other _Get methods, fewer than two result sets or an empty
                            // first table throws here with no catch.
                            if (ds.Tables.Count > 0)
                            {
                                strFnbSessionSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strFnbSessionSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region [ private void tmrFnbSessionSetting_Tick(object sender, EventArgs e) ]
        /// <summary>
        /// Same two-phase transfer for FnbSessionSetting, keyed on (sid, BranchId) and staged
        /// through Z_Temp_FnbSessionSetting on both sides.
        /// </summary>
        private void tmrFnbSessionSetting_Tick(object sender, EventArgs e)
        {
            int iRowAffected = 0;
            String strQuery = "";

            try
            {
                // Disabled during the tick so two runs cannot overlap.
                tmrFnbSessionSetting.Enabled = false;

                iRowAffected = 0;
                strQuery = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            // The SELECT built below takes the lowest pending sid for this branch,
                            // one row per tick, using strFnbSessionSetting1 as the column list.
                            using (DataSet ds = new DataSet())
                            {
                                // Getting data from Local DB Server
                                strQuery = "SELECT TOP 1 " + strFnbSessionSetting1 + " FROM FnbSessionSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY sid";

                                if (con.State == ConnectionState.Open)
                                    con.Close();

                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                // Nothing to send when no FnbSessionSetting row is pending.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Server staging rows for this branch are removed
                                                // before the copy so the merge handles only this
                                                // tick's sid.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_FnbSessionSetting WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();

                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60 * 1000;
                                                        objbulk.DestinationTableName = "Z_Temp_FnbSessionSetting";
                                                        // Copies by column position into
                                                        // Z_Temp_FnbSessionSetting; on failure, tag 1 is
                                                        // logged and the zero counts keep the row pending.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("FnbSessionSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }

                                                cmd1.CommandTimeout = 60;
                                                // Updates the server row with the same sid and
                                                // BranchId, using strFnbSessionSetting2 as the SET
                                                // text.
                                                strQuery = "UPDATE d1 SET " + strFnbSessionSetting2 +
                                                            " FROM FnbSessionSetting d1 INNER JOIN Z_Temp_FnbSessionSetting d2 ON d1.sid=d2.sid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strQuery;
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                // Inserts the staged row when its (sid, BranchId) is
                                                // not yet on the server.
                                                strQuery = " INSERT INTO FnbSessionSetting (" + strFnbSessionSetting1 + ")";
                                                strQuery = strQuery + " SELECT " + strFnbSessionSetting1;
                                                strQuery = strQuery + " FROM Z_Temp_FnbSessionSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT sid,BranchId FROM FnbSessionSetting tbl WHERE tbl.sid=tb.sid AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strQuery;
                                                // A new sid counts 0 + 1 and an existing one 1 + 0,
                                                // so a working merge always leaves iRowAffected at
                                                // 1.
                                                iRowAffected = iRowAffected + cmd1.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_FnbSessionSetting WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strQuery;
                                                cmd1.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Tag 2; the partial count carries into the check
                                                // below.
                                                cn.write_Log("FnbSessionSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }
                                    }

                                    // The local row is flagged only when the server merge counted
                                    // at least as many rows as were read.
                                    if (iRowAffected >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Local staging rows for this branch are cleared
                                                    // before the row is restaged.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_FnbSessionSetting WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60 * 1000;
                                                            objbulk.DestinationTableName = "Z_Temp_FnbSessionSetting";
                                                            // Tag 3 if the local staging copy fails; the flag
                                                            // UPDATE then matches nothing.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("FnbSessionSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60 * 1000;
                                                    // Flags local rows joined on (sid, BranchId) to the
                                                    // staging table and clears this branch's staging
                                                    // rows in the same batch.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM FnbSessionSetting d1 INNER JOIN Z_Temp_FnbSessionSetting d2 ON d1.sid=d2.sid AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_FnbSessionSetting WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Tag 4; the row is sent again on a later tick and
                                                    // the server upsert updates it in place.
                                                    cn.write_Log("FnbSessionSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }
                }

                strQuery = null;

                // Re-enabled after both phases so the next tick picks the next pending sid.
                tmrFnbSessionSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Tag 5 for failures outside the inner handlers; the timer is restarted so the
                // sync keeps running.
                cn.write_Log("FnbSessionSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrFnbSessionSetting.Enabled = true;
            }
        }
        #endregion
    }
}

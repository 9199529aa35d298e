/*
 * Copies unsynced rows of several tables from a local SQL Server database to an upload server, one
 * row per timer tick per table. Each `_Get` method runs the stored procedure
 * `Set_XMLdata1_TypeIUD` for one table and stores two SQL fragments in fields. The matching
 * `_Tick` handler splices those fragments into its SELECT, UPDATE and INSERT text, so `_Get` must
 * run before the first tick. A tick reads the lowest-keyed row of the current branch that still
 * has `ServerUpdate1=0`, bulk-copies it into a `Z_Temp_` staging table on the server, then merges
 * it into the real table by updating or inserting. Only when the server reports enough affected
 * rows does it stage the same row locally and set `ServerUpdate1=1`. A row that does not get
 * through stays at 0 and is picked again on a later tick.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {

        #region Properties





        #endregion

        #region  tmrBillingServicesBill_Tick

        /// <summary>
        /// Runs one sync pass for `BillingServicesBill`, keyed on `BSBId` plus `BranchId`. It has
        /// three phases, each on its own connection: read locally, merge on the server, then flag
        /// locally. Data flows as a single `DataTable` from the local read into both bulk copies,
        /// so the server merge and the local flag act on the same row. Failures in the inner phases
        /// are logged and swallowed. The timer is switched back on in both the normal and the error
        /// path, so polling keeps going.
        /// </summary>
        private void tmrBillingServicesBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer while this pass runs, so a slow pass is not started again before
                // it finishes; it is switched back on at the end or in the outer catch.
                tmrBillingServicesBill.Enabled = false;
                // Sums the affected-row counts of the server UPDATE and INSERT. It is later
                // compared with the number of rows read, to decide whether the local row may be
                // marked as sent.
                int _responseFromCloud1 = 0;
                String sql = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with `ORDER BY BSBId` moves at most one row per tick,
                                // starting with the lowest pending key. `strBillingServicesBill1`
                                // is used as a plain column list here and again in the INSERT, so
                                // it must be filled by `tmrBillingServicesBill_Get` beforehand.
                                sql = "" 
                                        + "SELECT TOP 1 " 
                                        + strBillingServicesBill1 
                                        + " FROM BillingServicesBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BSBId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();

                                cmd.CommandText = sql;
                                cmd.Connection = con;
                                // Only the branch id is passed as a parameter; the column list and
                                // SET text are joined into the SQL string as they are.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                
                                // With nothing pending, no connection to the upload server is
                                // opened and the pass simply re-enables the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdUpload = new SqlCommand("", cnUpload))
                                        {
                                            try
                                            {
                                                cnUpload.Open();
                                                // The parameter added once stays on `cmdUpload` and
                                                // serves every command text assigned to it below.
                                                cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clears this branch's leftovers in the server
                                                // staging table first, so the merge below sees only
                                                // the row being sent now.
                                                cmdUpload.CommandText = "DELETE FROM Z_Temp_BillingServicesBill WHERE BranchId=@BranchId";
                                                cmdUpload.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkInsert = new SqlBulkCopy(cnUpload))
                                                {
                                                    try
                                                    {
                                                        // `BulkCopyTimeout` is in seconds. Without column
                                                        // mappings, `SqlBulkCopy` matches columns by
                                                        // position, so the staging table's column order must
                                                        // match the order of `strBillingServicesBill1`.
                                                        bulkInsert.BulkCopyTimeout = 60000;
                                                        bulkInsert.DestinationTableName = "Z_Temp_BillingServicesBill";
                                                        bulkInsert.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is only logged with stage "1".
                                                        // The UPDATE and INSERT still run, but against an
                                                        // empty staging set, so both return 0 and the local
                                                        // row keeps `ServerUpdate1=0`.
                                                        cn.write_Log("BillingServicesBill", "1","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkInsert.Close();
                                                    }
                                                }
                                                // `CommandTimeout` is 60 seconds for the server
                                                // merge statements that follow.
                                                cmdUpload.CommandTimeout = 60;
                                                // `strBillingServicesBill2` is spliced in as the SET
                                                // list. It updates server rows whose `BSBId` and
                                                // `BranchId` already match the staged row; for a row
                                                // already on the server this returns 1.
                                                sql = "UPDATE d1 SET " + strBillingServicesBill2 + " FROM BillingServicesBill d1 INNER JOIN Z_Temp_BillingServicesBill d2 ON d1.BSBId=d2.BSBId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery(); // this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                // Builds the INSERT in parts. The same column list
                                                // names both the target columns and the selected
                                                // staging columns, so their order lines up one to
                                                // one.
                                                sql = " INSERT INTO BillingServicesBill (" + strBillingServicesBill1 + ")";

                                                sql += " SELECT " + strBillingServicesBill1;


                                                // `NOT EXISTS` skips keys the UPDATE above already
                                                // matched. A row is therefore counted once: an
                                                // existing row gives UPDATE 1 + INSERT 0, and a new
                                                // row gives UPDATE 0 + INSERT 1.
                                                sql += " FROM Z_Temp_BillingServicesBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BSBId,BranchId FROM BillingServicesBill tbl WHERE tbl.BSBId=tb.BSBId AND tbl.BranchId=tb.BranchId)";

                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery();// this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                // Empties the server staging rows for this branch
                                                // again after the merge; the count is not affected
                                                // by this delete.
                                                sql = " ;DELETE FROM Z_Temp_BillingServicesBill WHERE BranchId=@BranchId";
                                                cmdUpload.CommandText = sql;
                                                cmdUpload.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage "2" covers opening the upload connection and
                                                // the merge statements. Whatever
                                                // `_responseFromCloud1` reached before the exception
                                                // is kept and still used by the check below.
                                                cn.write_Log("BillingServicesBill", "2","***Error Found******" + ex.ToString() +"******Error Found***");
                                            }
                                            finally
                                            {
                                                cnUpload.Close();
                                            }
                                        }
                                    }


                                    // With one row read, the local flag is set only if the server
                                    // merge touched at least 1 row. For example, a count of 1 ≥ 1
                                    // marks the row, while a count of 0 < 1 leaves it pending for
                                    // the next tick.
                                    if (_responseFromCloud1 >= ds.Tables[0].Rows.Count)
                                    {
                                        // A new local connection is used because `con` was closed
                                        // right after the read.
                                        using (var cnLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        cnLocal.Open();
                                                        cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        // Clears this branch's rows from the local staging
                                                        // table, which has the same name as the server one
                                                        // but lives in the local database.
                                                        cmdLocal.CommandText = "DELETE FROM Z_Temp_BillingServicesBill WHERE BranchId=@BranchId";
                                                        cmdLocal.ExecuteNonQuery();

                                                        using (var bulkInsert = new SqlBulkCopy(cnLocal))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_BillingServicesBill";

                                                                // Writes the same `DataTable` that was sent to the
                                                                // server, so only the key that was actually uploaded
                                                                // gets marked below.
                                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("BillingServicesBill", "3","***Error Found******" + ex.ToString() +"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkInsert.Close();
                                                            }
                                                        }

                                                        // Local `CommandTimeout` is set to 60000 seconds,
                                                        // unlike the 60 seconds used on the server command.
                                                        cmdLocal.CommandTimeout = 60000;
                                                        // Sets `ServerUpdate1=1` on every local row whose
                                                        // `BSBId` and `BranchId` match a row in local
                                                        // staging. The trailing DELETE then clears this
                                                        // branch's staging rows, and both run in one batch.
                                                        sql = "UPDATE d1 SET ServerUpdate1=1 FROM BillingServicesBill d1 INNER JOIN Z_Temp_BillingServicesBill d2 ON d1.BSBId=d2.BSBId AND d1.BranchId=d2.BranchId;";

                                                        sql = sql + " ;DELETE FROM Z_Temp_BillingServicesBill WHERE BranchId=@BranchId";
                                                        cmdLocal.CommandText = sql;
                                                        cmdLocal.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage "4" logs a failure of the local staging or
                                                        // flag step. The row then stays at 0 and will be
                                                        // sent again, which the server's update-or-insert
                                                        // merge handles.
                                                        cn.write_Log("BillingServicesBill", "4","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                }
                                                finally
                                                {
                                                    cnLocal.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                // Re-enabling here is the normal path; all inner failures were already caught
                // above.
                sql = null;
                tmrBillingServicesBill.Enabled = true;

            }
            catch (Exception ex)
            {
                // Stage "5" catches anything outside the inner try blocks, such as a failing local
                // read, and still re-enables the timer so polling does not stop.
                cn.write_Log("BillingServicesBill", "5","***Error Found******" + ex.ToString() +"******Error Found***");
                tmrBillingServicesBill.Enabled = true;
            }
        }
        #endregion  tmrBillingServicesBill_Tick

        #region  tmrBranchRegistration_Get

        /// <summary>
        /// Loads the two SQL fragments `tmrBranchRegistration_Tick` needs. It takes the first cell
        /// of the first and second result sets returned by the stored procedure for
        /// `BranchRegistration`.
        /// </summary>
        private void tmrBranchRegistration_Get()
        {

            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a literal argument in the EXEC text; no parameters
                            // are added.
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'BranchRegistration'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();

                            cmd.CommandText = sql;
                            cmd.Connection = con;

                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            // Only the table count is checked. The code reads row 0 of result sets
                            // 0 and 1, so the procedure has to return two sets with at least one
                            // row each.
                            if (ds.Tables.Count > 0)
                            {
                                // Becomes the column list used in the tick's SELECT and INSERT.
                                strBranchRegistration1 = ds.Tables[0].Rows[0][0].ToString();
                                // Becomes the text after `SET` in the tick's server-side UPDATE.
                                strBranchRegistration2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same three-phase sync as the billing pass, for `BranchRegistration`. Here `BranchId` is
        /// both the filter and the only key, so each branch has at most one row to match.
        /// </summary>
        private void tmrBranchRegistration_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBranchRegistration.Enabled = false;
                int _responseFromCloud1 = 0;
                String sql = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The filter and the ordering both use `BranchId`. TOP 1 still
                                // limits the pass to one row per tick.
                                sql = "SELECT TOP 1 " + strBranchRegistration1 + " FROM BranchRegistration WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BranchId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();

                                cmd.CommandText = sql;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdUpload = new SqlCommand("", cnUpload))
                                        {
                                            try
                                            {
                                                cnUpload.Open();
                                                cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                cmdUpload.CommandText = "DELETE FROM Z_Temp_BranchRegistration WHERE BranchId=@BranchId";
                                                cmdUpload.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkInsert = new SqlBulkCopy(cnUpload))
                                                {
                                                    try
                                                    {
                                                        bulkInsert.BulkCopyTimeout = 60000;
                                                        bulkInsert.DestinationTableName = "Z_Temp_BranchRegistration";
                                                        bulkInsert.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("BranchRegistration", "1","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkInsert.Close();
                                                    }
                                                }
                                                cmdUpload.CommandTimeout = 60;
                                                // Both join conditions compare `BranchId`, so an
                                                // existing server row is matched on `BranchId`
                                                // alone.
                                                sql = "UPDATE d1 SET " + strBranchRegistration2 + " FROM BranchRegistration d1 INNER JOIN Z_Temp_BranchRegistration d2 ON d1.BranchId=d2.BranchId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery(); // this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " INSERT INTO BranchRegistration (" + strBranchRegistration1 + ")";

                                                sql += " SELECT " + strBranchRegistration1;


                                                // The `NOT EXISTS` check likewise tests only
                                                // `BranchId`. A server row for this branch means no
                                                // insert, and the UPDATE above has already counted
                                                // it.
                                                sql += " FROM Z_Temp_BranchRegistration tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BranchId,BranchId FROM BranchRegistration tbl WHERE tbl.BranchId=tb.BranchId AND tbl.BranchId=tb.BranchId)";

                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery();// this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " ;DELETE FROM Z_Temp_BranchRegistration WHERE BranchId=@BranchId";
                                                cmdUpload.CommandText = sql;
                                                cmdUpload.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("BranchRegistration", "2","***Error Found******" + ex.ToString() +"******Error Found***");
                                            }
                                            finally
                                            {
                                                cnUpload.Close();
                                            }
                                        }
                                    }


                                    // One row read means the local flag needs a server count of at
                                    // least 1.
                                    if (_responseFromCloud1 >= ds.Tables[0].Rows.Count)
                                    {
                                        using (var cnLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        cnLocal.Open();
                                                        cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        cmdLocal.CommandText = "DELETE FROM Z_Temp_BranchRegistration WHERE BranchId=@BranchId";
                                                        cmdLocal.ExecuteNonQuery();

                                                        using (var bulkInsert = new SqlBulkCopy(cnLocal))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_BranchRegistration";

                                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("BranchRegistration", "3","***Error Found******" + ex.ToString() +"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkInsert.Close();
                                                            }
                                                        }

                                                        cmdLocal.CommandTimeout = 60000;
                                                        // Marks the local row whose `BranchId` appears in
                                                        // the local staging table.
                                                        sql = "UPDATE d1 SET ServerUpdate1=1 FROM BranchRegistration d1 INNER JOIN Z_Temp_BranchRegistration d2 ON d1.BranchId=d2.BranchId AND d1.BranchId=d2.BranchId;";

                                                        sql = sql + " ;DELETE FROM Z_Temp_BranchRegistration WHERE BranchId=@BranchId";
                                                        cmdLocal.CommandText = sql;
                                                        cmdLocal.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("BranchRegistration", "4","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                }
                                                finally
                                                {
                                                    cnLocal.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                tmrBranchRegistration.Enabled = true;

            }
            catch (Exception ex)
            {
                // Stage "5" for `BranchRegistration`; the timer restarts even after an unexpected
                // failure.
                cn.write_Log("BranchRegistration", "5","***Error Found******" + ex.ToString() +"******Error Found***");
                tmrBranchRegistration.Enabled = true;
            }
        }
        #endregion  tmrBranchRegistration_Tick

        #region  tmrCancelBSK_Get

        /// <summary>
        /// Fills `strCancelBSK1` and `strCancelBSK2` from the same stored procedure, called with
        /// `CancelBSK`. The first result set gives the column list and the second the SET text for
        /// `tmrCancelBSK_Tick`.
        /// </summary>
        private void tmrCancelBSK_Get()
        {

            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Same call shape as the other `_Get` methods; only the literal table
                            // name differs.
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'CancelBSK'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();

                            cmd.CommandText = sql;
                            cmd.Connection = con;

                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Row 0 of both result sets is read without a row-count check, so
                                // both must return at least one row.
                                strCancelBSK1 = ds.Tables[0].Rows[0][0].ToString();
                                strCancelBSK2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sync pass for `CancelBSK`, where a row is identified by `CancelId` together with
        /// `BranchId`. It follows the same read, server merge and local flag order as the other
        /// tick handlers.
        /// </summary>
        private void tmrCancelBSK_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrCancelBSK.Enabled = false;
                int _responseFromCloud1 = 0;
                String sql = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest pending `CancelId` of this branch. Later
                                // cancellations wait for further ticks, one per tick.
                                sql = "SELECT TOP 1 " + strCancelBSK1 + " FROM CancelBSK WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CancelId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();

                                cmd.CommandText = sql;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdUpload = new SqlCommand("", cnUpload))
                                        {
                                            try
                                            {
                                                cnUpload.Open();
                                                cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                cmdUpload.CommandText = "DELETE FROM Z_Temp_CancelBSK WHERE BranchId=@BranchId";
                                                cmdUpload.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkInsert = new SqlBulkCopy(cnUpload))
                                                {
                                                    try
                                                    {
                                                        bulkInsert.BulkCopyTimeout = 60000;
                                                        bulkInsert.DestinationTableName = "Z_Temp_CancelBSK";
                                                        bulkInsert.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("CancelBSK", "1","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkInsert.Close();
                                                    }
                                                }
                                                cmdUpload.CommandTimeout = 60;
                                                // Updates the server row that has the same
                                                // `CancelId` and `BranchId` as the staged row, using
                                                // `strCancelBSK2` as the SET list.
                                                sql = "UPDATE d1 SET " + strCancelBSK2 + " FROM CancelBSK d1 INNER JOIN Z_Temp_CancelBSK d2 ON d1.CancelId=d2.CancelId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery(); // this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " INSERT INTO CancelBSK (" + strCancelBSK1 + ")";

                                                sql += " SELECT " + strCancelBSK1;


                                                // Inserts only staged rows whose
                                                // `CancelId`/`BranchId` pair is not yet on the
                                                // server, so update and insert never both count the
                                                // same row.
                                                sql += " FROM Z_Temp_CancelBSK tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CancelId,BranchId FROM CancelBSK tbl WHERE tbl.CancelId=tb.CancelId AND tbl.BranchId=tb.BranchId)";

                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery();// this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " ;DELETE FROM Z_Temp_CancelBSK WHERE BranchId=@BranchId";
                                                cmdUpload.CommandText = sql;
                                                cmdUpload.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("CancelBSK", "2","***Error Found******" + ex.ToString() +"******Error Found***");
                                            }
                                            finally
                                            {
                                                cnUpload.Close();
                                            }
                                        }
                                    }


                                    // Compares the update plus insert count with the rows read;
                                    // for a single row, any count of 1 or more lets the local flag
                                    // be set.
                                    if (_responseFromCloud1 >= ds.Tables[0].Rows.Count)
                                    {
                                        using (var cnLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        cnLocal.Open();
                                                        cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        cmdLocal.CommandText = "DELETE FROM Z_Temp_CancelBSK WHERE BranchId=@BranchId";
                                                        cmdLocal.ExecuteNonQuery();

                                                        using (var bulkInsert = new SqlBulkCopy(cnLocal))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_CancelBSK";

                                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("CancelBSK", "3","***Error Found******" + ex.ToString() +"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkInsert.Close();
                                                            }
                                                        }

                                                        cmdLocal.CommandTimeout = 60000;
                                                        // The join on `CancelId` and `BranchId` limits the
                                                        // flag to the staged key; the DELETE in the same
                                                        // batch then clears local staging.
                                                        sql = "UPDATE d1 SET ServerUpdate1=1 FROM CancelBSK d1 INNER JOIN Z_Temp_CancelBSK d2 ON d1.CancelId=d2.CancelId AND d1.BranchId=d2.BranchId;";

                                                        sql = sql + " ;DELETE FROM Z_Temp_CancelBSK WHERE BranchId=@BranchId";
                                                        cmdLocal.CommandText = sql;
                                                        cmdLocal.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("CancelBSK", "4","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                }
                                                finally
                                                {
                                                    cnLocal.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                tmrCancelBSK.Enabled = true;

            }
            catch (Exception ex)
            {
                // Any failure outside the inner blocks is logged as stage "5", and polling for
                // `CancelBSK` continues.
                cn.write_Log("CancelBSK", "5","***Error Found******" + ex.ToString() +"******Error Found***");
                tmrCancelBSK.Enabled = true;
            }
        }
        #endregion  tmrCancelBSK_Tick 

        #region  tmrCategoryMaster_Get

        /// <summary>
        /// Loads the column list and SET text for `CategoryMaster` from the stored procedure's
        /// first two result sets. They are stored for `tmrCategoryMaster_Tick`.
        /// </summary>
        private void tmrCategoryMaster_Get()
        {

            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // EXEC text naming `CategoryMaster`; the result sets are read with a
                            // `DataAdapter` after the connection is opened.
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'CategoryMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();

                            cmd.CommandText = sql;
                            cmd.Connection = con;

                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first result set's first cell is reused three times in the
                                // tick: in the SELECT, the INSERT column list and the INSERT's
                                // SELECT.
                                strCategoryMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strCategoryMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sync pass for `CategoryMaster`, keyed on `CategoryID` with `BranchId`. It uses the same
        /// staging-table merge and the same stage codes "1" to "5" in the log as the other
        /// handlers.
        /// </summary>
        private void tmrCategoryMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrCategoryMaster.Enabled = false;
                int _responseFromCloud1 = 0;
                String sql = "";



                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Pending rows are taken one per tick in ascending `CategoryID`
                                // order.
                                sql = "SELECT TOP 1 " + strCategoryMaster1 + " FROM CategoryMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CategoryID";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();

                                cmd.CommandText = sql;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdUpload = new SqlCommand("", cnUpload))
                                        {
                                            try
                                            {
                                                cnUpload.Open();
                                                cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                cmdUpload.CommandText = "DELETE FROM Z_Temp_CategoryMaster WHERE BranchId=@BranchId";
                                                cmdUpload.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkInsert = new SqlBulkCopy(cnUpload))
                                                {
                                                    try
                                                    {
                                                        bulkInsert.BulkCopyTimeout = 60000;
                                                        bulkInsert.DestinationTableName = "Z_Temp_CategoryMaster";
                                                        bulkInsert.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("CategoryMaster", "1","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkInsert.Close();
                                                    }
                                                }
                                                cmdUpload.CommandTimeout = 60;
                                                // Matches on `CategoryID` and `BranchId`; an
                                                // existing server category adds 1 to the count
                                                // through this UPDATE.
                                                sql = "UPDATE d1 SET " + strCategoryMaster2 + " FROM CategoryMaster d1 INNER JOIN Z_Temp_CategoryMaster d2 ON d1.CategoryID=d2.CategoryID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery(); // this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " INSERT INTO CategoryMaster (" + strCategoryMaster1 + ")";

                                                sql += " SELECT " + strCategoryMaster1;


                                                // New categories are added only where no server row
                                                // has the same `CategoryID` and `BranchId`; a new
                                                // one adds 1 through this INSERT.
                                                sql += " FROM Z_Temp_CategoryMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CategoryID,BranchId FROM CategoryMaster tbl WHERE tbl.CategoryID=tb.CategoryID AND tbl.BranchId=tb.BranchId)";

                                                cmdUpload.CommandText = sql;
                                                _responseFromCloud1 = _responseFromCloud1 + cmdUpload.ExecuteNonQuery();// this variable was used if exception occur can i reupdate back to ServerUpdate=0 so that records will upload again

                                                sql = " ;DELETE FROM Z_Temp_CategoryMaster WHERE BranchId=@BranchId";
                                                cmdUpload.CommandText = sql;
                                                cmdUpload.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("CategoryMaster", "2","***Error Found******" + ex.ToString() +"******Error Found***");
                                            }
                                            finally
                                            {
                                                cnUpload.Close();
                                            }
                                        }
                                    }


                                    // If the bulk copy or merge failed, the count stays below the
                                    // row count, and the category remains at `ServerUpdate1=0` for
                                    // a later retry.
                                    if (_responseFromCloud1 >= ds.Tables[0].Rows.Count)
                                    {
                                        using (var cnLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        cnLocal.Open();
                                                        cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        cmdLocal.CommandText = "DELETE FROM Z_Temp_CategoryMaster WHERE BranchId=@BranchId";
                                                        cmdLocal.ExecuteNonQuery();

                                                        using (var bulkInsert = new SqlBulkCopy(cnLocal))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_CategoryMaster";

                                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("CategoryMaster", "3","***Error Found******" + ex.ToString() +"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkInsert.Close();
                                                            }
                                                        }

                                                        cmdLocal.CommandTimeout = 60000;
                                                        // Local flag update joined on `CategoryID` and
                                                        // `BranchId` against the freshly staged copy of the
                                                        // uploaded row.
                                                        sql = "UPDATE d1 SET ServerUpdate1=1 FROM CategoryMaster d1 INNER JOIN Z_Temp_CategoryMaster d2 ON d1.CategoryID=d2.CategoryID AND d1.BranchId=d2.BranchId;";

                                                        sql = sql + " ;DELETE FROM Z_Temp_CategoryMaster WHERE BranchId=@BranchId";
                                                        cmdLocal.CommandText = sql;
                                                        cmdLocal.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("CategoryMaster", "4","***Error Found******" + ex.ToString() +"******Error Found***");
                                                    }
                                                }
                                                finally
                                                {
                                                    cnLocal.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                tmrCategoryMaster.Enabled = true;

            }
            catch (Exception ex)
            {
                // Stage "5" for `CategoryMaster`; the timer is turned back on here as well.
                cn.write_Log("CategoryMaster", "5","***Error Found******" + ex.ToString() +"******Error Found***");
                tmrCategoryMaster.Enabled = true;
            }
        }
        #endregion  tmrCategoryMaster_Tick

        /// <summary>
        /// Loads `strCheckOut1` and `strCheckOut2` the same way as the other `_Get` methods, from
        /// the stored procedure run for `CheckOut`. It reads the first cell of its first two result
        /// sets.
        /// </summary>
        private void tmrCheckOut_Get()
        {

            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The literal `CheckOut` selects which table's fragments the procedure
                            // returns.
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'CheckOut'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();

                            cmd.CommandText = sql;
                            cmd.Connection = con;

                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // As in the other loaders, the second result set must exist and
                                // have a row, or reading index 1 throws.
                                strCheckOut1 = ds.Tables[0].Rows[0][0].ToString();
                                strCheckOut2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

    }
}

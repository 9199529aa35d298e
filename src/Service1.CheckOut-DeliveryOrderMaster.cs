/*
 * Copies locally changed rows of several tables to an upload database, one row per timer tick, and
 * then marks each copied row as sent in the local database. The _Get methods run the stored
 * procedure Set_XMLdata1_TypeIUD for a table name and keep two strings per table: a column list
 * and an UPDATE SET clause. Each _Tick handler uses that pair in the same cycle. It reads the
 * oldest row for the current branch whose ServerUpdate1 is 0, bulk copies it into a Z_Temp_
 * staging table on the upload server, updates or inserts it into the real table there, and clears
 * the staging rows. Only when that upsert reports enough affected rows does it stage the row again
 * in the local database and set ServerUpdate1 to 1. Each handler turns its own timer off while it
 * runs, turns it back on at the end, and logs failures through cn.write_Log with the table name
 * and a numbered stage.
 */
using System;
using System.ServiceProcess;
using System.Data;
using System.Data.SqlClient;

namespace TelvaRio
{
	/// <summary> 
	/// Sync service
	/// </summary>
	public partial class Service1 : System.ServiceProcess.ServiceBase
	{
        #region CheckOut

        /// <summary>
        /// Sends at most one pending CheckOut row per tick. The SELECT column list comes from
        /// strCheckOut1 and the UPDATE SET clause from strCheckOut2, so both fields must already
        /// hold values when the timer fires. The row is read from cn.getConnection() and upserted
        /// through cn.getConnectionServerUpload(). After a successful upsert it is flagged
        /// ServerUpdate1=1 locally. If it is not flagged, it stays pending and the next tick picks
        /// the same row again.
        /// </summary>
        private void tmrCheckOut_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Stops the timer before any database work so no second tick can start while this
                // run still has connections open. The timer is turned back on whether the run ends
                // normally or in the outer catch.
                tmrCheckOut.Enabled = false;
                // Running total of rows that the UPDATE and the INSERT report as affected on the
                // upload server. It decides later whether the local row may be flagged as sent.
                int i = 0;
                string sql = "";
                
                #region CheckOut
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY COId picks the lowest-numbered unsent row
                                // for this branch, so rows go out in id order, one per tick.
                                // SqlBulkCopy maps columns by position when no mappings are given.
                                // Because of that, the order of the columns in strCheckOut1 must
                                // match the column order of Z_Temp_CheckOut.
                                sql = "SELECT TOP 1 " + strCheckOut1 + " FROM CheckOut " +
                                    "WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY COId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = sql;
                                // Limits the read to the branch this service runs for. Every later
                                // statement filters or joins on the same BranchId.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                dsTemp.SelectCommand = cmd;
                                dsTemp.Fill(ds);
                                // The read connection is closed right after the fill. The rest of
                                // the work uses separate connections held in the DataSet's copy of
                                // the row.
                                con.Close();
                            
                                // When nothing is pending, both inner blocks are skipped and the
                                // tick only turns the timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // First phase: the upload database receives the row.
                                    using (SqlConnection conU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdU = new SqlCommand("", conU))
                                        {
                                            try
                                            {
                                                conU.Open();
                                                // The parameter is added once and stays on cmdU
                                                // while its CommandText changes. Every later
                                                // statement on this command can use @BranchId
                                                // without adding it again.
                                                cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes any staging rows left over for this
                                                // branch, for example from a run that failed before
                                                // its final DELETE. Without this, the join below
                                                // could also update or insert stale rows.
                                                cmdU.CommandText = "DELETE FROM Z_Temp_CheckOut WHERE BranchId=@BranchId";
                                                cmdU.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                {
                                                    try
                                                    {
                                                        // The bulk copy timeout is in seconds, so the copy
                                                        // can run for a very long time before it gives up.
                                                        objbulk.BulkCopyTimeout = 60000;

                                                        objbulk.DestinationTableName = "Z_Temp_CheckOut";
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Logged as stage 1 and not rethrown, so the UPDATE
                                                        // and INSERT below still run. The staging table was
                                                        // emptied above, so they affect 0 rows, i stays 0,
                                                        // the row is not flagged, and the next tick sends it
                                                        // again.
                                                        cn.write_Log("CheckOut", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // The timeout is in seconds. It applies to every
                                                // later statement on cmdU, because the value stays
                                                // on the command.
                                                cmdU.CommandTimeout = 60;
                                                // Overwrites the row on the server if it already
                                                // exists, matched by COId and BranchId. strCheckOut2
                                                // supplies the SET list, which is expected to assign
                                                // d1 columns from d2.
                                                sql = "UPDATE d1 SET " + strCheckOut2 +
                                                        " FROM CheckOut d1 INNER JOIN Z_Temp_CheckOut d2 ON d1.COId=d2.COId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdU.CommandText = sql;
                                                // Counts the rows the UPDATE changed. If the row was
                                                // sent before and then edited locally, this is 1.
                                                i += cmdU.ExecuteNonQuery();

                                                // Inserts only the staged rows that have no COId and
                                                // BranchId match on the server yet. The UPDATE and
                                                // the INSERT together behave as an upsert. Example:
                                                // a new row gives UPDATE 0 and INSERT 1, so i is 1;
                                                // a changed row gives UPDATE 1 and INSERT 0, so i is
                                                // also 1.
                                                sql = " INSERT INTO CheckOut (" + strCheckOut1 + ")";
                                                sql = sql + " SELECT " + strCheckOut1;
                                                sql = sql + " FROM Z_Temp_CheckOut tb WHERE tb.BranchId=@BranchId AND NOT EXISTS " +
                                                                " (SELECT COId,BranchId FROM CheckOut tbl WHERE tbl.COId=tb.COId AND tbl.BranchId=tb.BranchId)";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Empties the staging table again so its rows do not
                                                // affect the next table load or the next run.
                                                sql = " ;DELETE FROM Z_Temp_CheckOut WHERE BranchId=@BranchId";
                                                cmdU.CommandText = sql;
                                                cmdU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Logged as stage 2. If the exception came after the
                                                // UPDATE, i keeps whatever that statement already
                                                // counted.
                                                cn.write_Log("CheckOut", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conU.Close();
                                            }
                                        }
                                    }

                                    // Same as i >= Rows.Count. With TOP 1 the row count is 1, so
                                    // at least one upload statement must have reported an affected
                                    // row before the local row is marked. Example: bulk copy
                                    // failed → i = 0 → 0 < 1 → flag skipped.
                                    if (!(i < ds.Tables[0].Rows.Count))
                                    {
                                        // Second phase, on the local database. The same row is
                                        // staged in a local Z_Temp_CheckOut table so it can be
                                        // joined to the source table for flagging.
                                        using (SqlConnection conU = new SqlConnection(cn.getConnection()))   //For Server Table Update
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", conU))
                                            {
                                                try
                                                {
                                                    conU.Open();
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows first, for
                                                    // the same reason as on the upload side.
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_CheckOut WHERE BranchId=@BranchId";
                                                    cmdU.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;

                                                            objbulk.DestinationTableName = "Z_Temp_CheckOut";
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Logged as stage 3. If this copy fails, the UPDATE
                                                            // below matches nothing and the row stays unsent.
                                                            // The server already has the row, so the next tick
                                                            // upserts it again, and the update side of the
                                                            // upsert makes that harmless.
                                                            cn.write_Log("CheckOut", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    // The timeout is in seconds, much larger than the 60
                                                    // seconds used for the upload statements.
                                                    cmdU.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1 to 1 removes the row from
                                                    // the WHERE ServerUpdate1=0 selection. The next tick
                                                    // therefore moves on to the next COId.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM CheckOut d1 INNER JOIN Z_Temp_CheckOut d2 " +
                                                            "ON d1.COId=d2.COId AND d1.BranchId=d2.BranchId;";
                                                    // Both statements run as one batch. The trailing
                                                    // DELETE still needs @BranchId, which stays on cmdU.
                                                    sql = sql + " ;DELETE FROM Z_Temp_CheckOut WHERE BranchId=@BranchId";
                                                    cmdU.CommandText = sql;
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Logged as stage 4. The row keeps ServerUpdate1=0
                                                    // and is sent again on a later tick.
                                                    cn.write_Log("CheckOut", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conU.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion CheckOut
                
				sql = null;
                // Turns the timer back on for the next row only after both phases have finished.
                tmrCheckOut.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 catches failures outside the inner try blocks, such as the initial
                // SELECT or opening the read connection. The timer is turned back on here too, so
                // one error does not stop the sync for good.
                cn.write_Log("CheckOut", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrCheckOut.Enabled = true;
            }
        }

        #endregion CheckOut

        #region CheckOutLog

        /// <summary>
        /// Loads the two SQL fragments that tmrCheckOutLog_Tick needs. The first cell of the first
        /// result set becomes strCheckOutLog1, the column list used in both the SELECT and the
        /// INSERT. The first cell of the second result set becomes strCheckOutLog2, the SET clause
        /// of the server UPDATE. It should run before the timer fires, or the tick builds its SQL
        /// from whatever those fields hold.
        /// </summary>
        private void tmrCheckOutLog_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is passed as a literal to the stored procedure. No
                            // user value goes into this string.
                            String sql = "EXEC Set_XMLdata1_TypeIUD 'CheckOutLog'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = sql;
                            cmd.Connection = con;
                            dsTemp.SelectCommand = cmd;
                            dsTemp.Fill(ds);
                            con.Close();
                            // Only the first table is counted here. The next lines also read a
                            // second table and the first row of each.
                            if (ds.Tables.Count > 0)
                            {
                                strCheckOutLog1 = ds.Tables[0].Rows[0][0].ToString();
                                strCheckOutLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same two-phase cycle as the CheckOut handler for CheckOutLog, keyed by COIdLog
        /// and BranchId. It reads one unsent row, upserts it on the upload server through
        /// Z_Temp_CheckOutLog, and flags it locally only when the upsert counted at least one row.
        /// </summary>
        private void tmrCheckOutLog_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer stays off during the run so ticks never overlap; it is turned back on
                // at the end or in the catch.
                tmrCheckOutLog.Enabled = false;
                // Sums the rows affected by the server UPDATE and INSERT. Compared with the number
                // of rows read before flagging.
                int i = 0;
                string sql = "";
                #region CheckOutLog
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest COIdLog with ServerUpdate1=0 is sent first. The
                                // column order of strCheckOutLog1 must match Z_Temp_CheckOutLog,
                                // because the bulk copy maps columns by position.
                                sql = "SELECT TOP 1 " + strCheckOutLog1 + " FROM CheckOutLog " +
                                    "WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY COIdLog";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = sql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                dsTemp.SelectCommand = cmd;
                                dsTemp.Fill(ds);
                                con.Close();

                                // Skips all server work when this branch has no pending log rows.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdU = new SqlCommand("", conU))
                                        {
                                            try
                                            {
                                                conU.Open();
                                                cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears leftover staging rows for this branch so
                                                // only the row just read takes part in the join.
                                                cmdU.CommandText = "DELETE FROM Z_Temp_CheckOutLog WHERE BranchId=@BranchId";
                                                cmdU.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;

                                                        objbulk.DestinationTableName = "Z_Temp_CheckOutLog";
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Logged as stage 1. The statements below then find
                                                        // empty staging, i stays 0, and the row is retried
                                                        // next tick.
                                                        cn.write_Log("CheckOutLog", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdU.CommandTimeout = 60;
                                                // Updates a server row that already has the same
                                                // COIdLog and BranchId, using the SET clause from
                                                // strCheckOutLog2.
                                                sql = "UPDATE d1 SET " + strCheckOutLog2 +
                                                        " FROM CheckOutLog d1 INNER JOIN Z_Temp_CheckOutLog d2 ON d1.COIdLog=d2.COIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Inserts the staged row only when no server row has
                                                // its COIdLog and BranchId. Example: the first send
                                                // gives 0 updated plus 1 inserted, so i is 1.
                                                sql = " INSERT INTO CheckOutLog (" + strCheckOutLog1 + ")";
                                                sql = sql + " SELECT " + strCheckOutLog1;
                                                sql = sql + " FROM Z_Temp_CheckOutLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS " +
                                                                " (SELECT COIdLog,BranchId FROM CheckOutLog tbl WHERE tbl.COIdLog=tb.COIdLog AND tbl.BranchId=tb.BranchId)";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Clears the server staging rows for this branch
                                                // after the upsert.
                                                sql = " ;DELETE FROM Z_Temp_CheckOutLog WHERE BranchId=@BranchId";
                                                cmdU.CommandText = sql;
                                                cmdU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Logged as stage 2. Whatever i counted before the
                                                // failure still decides the flag step.
                                                cn.write_Log("CheckOutLog", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conU.Close();
                                            }
                                        }
                                    }

                                    // i must be at least the number of rows read, which is 1 with
                                    // TOP 1. Otherwise the local row keeps ServerUpdate1=0.
                                    if (!(i < ds.Tables[0].Rows.Count))
                                    {
                                        // Stages the same row in the local database so it can be
                                        // joined to CheckOutLog and flagged.
                                        using (SqlConnection conU = new SqlConnection(cn.getConnection()))   //For Server Table Update
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", conU))
                                            {
                                                try
                                                {
                                                    conU.Open();
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_CheckOutLog WHERE BranchId=@BranchId";
                                                    cmdU.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;

                                                            objbulk.DestinationTableName = "Z_Temp_CheckOutLog";
                                                            // Writes the row into the local staging table, again
                                                            // mapping columns by position.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            cn.write_Log("CheckOutLog", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdU.CommandTimeout = 60000;
                                                    // Marking ServerUpdate1=1 takes the row out of the
                                                    // pending set, so the next tick sends the next
                                                    // COIdLog.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM CheckOutLog d1 INNER JOIN Z_Temp_CheckOutLog d2 " +
                                                            "ON d1.COIdLog=d2.COIdLog AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_CheckOutLog WHERE BranchId=@BranchId";
                                                    cmdU.CommandText = sql;
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Logged as stage 4. The row stays pending and will
                                                    // be upserted again on a later tick.
                                                    cn.write_Log("CheckOutLog", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conU.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion CheckOutLog
                
                sql = null;
                // Turns the timer back on once both phases are done.
                tmrCheckOutLog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 covers the initial read and anything else outside the inner handlers,
                // and the timer is turned back on.
                cn.write_Log("CheckOutLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrCheckOutLog.Enabled = true;
            }
        }

        #endregion CheckOutLog


        #region commonId_Master

        /// <summary>
        /// Fills strcommonId_Master1 (column list) and strcommonId_Master2 (SET clause) from the
        /// two result sets the stored procedure returns for commonId_Master. The tick handler for
        /// that table builds its SQL from these fields.
        /// </summary>
        private void tmrcommonId_Master_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            String sql = "EXEC Set_XMLdata1_TypeIUD 'commonId_Master'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = sql;
                            cmd.Connection = con;
                            dsTemp.SelectCommand = cmd;
                            dsTemp.Fill(ds);
                            con.Close();
                            // Only the number of tables is checked. Both cells are taken from the
                            // first row of the first and second tables.
                            if (ds.Tables.Count > 0)
                            {
                                strcommonId_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strcommonId_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Syncs commonId_Master one row per tick with the same staged upsert-then-flag cycle,
        /// matching rows on commonId and BranchId in every join and NOT EXISTS check.
        /// </summary>
        private void tmrcommonId_Master_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Keeps ticks from overlapping while connections are open. The timer is turned
                // back on on both exit paths.
                tmrcommonId_Master.Enabled = false;
                int i = 0;
                string sql = "";
                #region commonId_Master
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest commonId not yet sent for this branch is read. The
                                // columns of strcommonId_Master1 must line up by position with
                                // Z_Temp_commonId_Master for the bulk copy.
                                sql = "SELECT TOP 1 " + strcommonId_Master1 + " FROM commonId_Master " +
                                    "WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY commonId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = sql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                dsTemp.SelectCommand = cmd;
                                dsTemp.Fill(ds);
                                con.Close();
                                // With no pending row, the handler goes straight to turning the
                                // timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdU = new SqlCommand("", conU))
                                        {
                                            try
                                            {
                                                conU.Open();
                                                // Added once, this parameter serves the staging
                                                // DELETE, the UPDATE, the INSERT and the final
                                                // DELETE.
                                                cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears stale staging rows for the branch so the
                                                // joins see only the current row.
                                                cmdU.CommandText = "DELETE FROM Z_Temp_commonId_Master WHERE BranchId=@BranchId";
                                                cmdU.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;

                                                        objbulk.DestinationTableName = "Z_Temp_commonId_Master";
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Logged as stage 1. With empty staging, i ends at 0
                                                        // and the row is retried next tick.
                                                        cn.write_Log("commonId_Master", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdU.CommandTimeout = 60;
                                                // Updates a matching server row in place, using the
                                                // SET list from strcommonId_Master2.
                                                sql = "UPDATE d1 SET " + strcommonId_Master2 +
                                                        " FROM commonId_Master d1 INNER JOIN Z_Temp_commonId_Master d2 ON d1.commonId=d2.commonId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdU.CommandText = sql;
                                                // Adds the UPDATE's affected-row count to i.
                                                i += cmdU.ExecuteNonQuery();

                                                // Inserts the staged row when the server has no row
                                                // with the same commonId and BranchId. The UPDATE or
                                                // the INSERT applies to a single staged row, not
                                                // both, so a successful send normally leaves i at 1.
                                                sql = " INSERT INTO commonId_Master (" + strcommonId_Master1 + ")";
                                                sql = sql + " SELECT " + strcommonId_Master1;
                                                sql = sql + " FROM Z_Temp_commonId_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS " +
                                                                " (SELECT commonId,BranchId FROM commonId_Master tbl WHERE tbl.commonId=tb.commonId AND tbl.BranchId=tb.BranchId)";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Clears the branch's staging rows on the server.
                                                sql = " ;DELETE FROM Z_Temp_commonId_Master WHERE BranchId=@BranchId";
                                                cmdU.CommandText = sql;
                                                cmdU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Logged as stage 2. The flag check below still uses
                                                // whatever i reached.
                                                cn.write_Log("commonId_Master", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conU.Close();
                                            }
                                        }
                                    }

                                    // Flags the row only when the upsert counted at least as many
                                    // rows as were read.
                                    if (!(i < ds.Tables[0].Rows.Count))
                                    {
                                        // Local staging of the same row, used only to find the
                                        // source row to flag.
                                        using (SqlConnection conU = new SqlConnection(cn.getConnection()))   //For Server Table Update
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", conU))
                                            {
                                                try
                                                {
                                                    conU.Open();
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_commonId_Master WHERE BranchId=@BranchId";
                                                    cmdU.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;

                                                            objbulk.DestinationTableName = "Z_Temp_commonId_Master";
                                                            // Copies the row into local staging. If this fails
                                                            // (stage 3), the UPDATE below matches nothing and
                                                            // the row stays pending.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            cn.write_Log("commonId_Master", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdU.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1 to 1 on the matched local
                                                    // row removes it from the next tick's selection.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM commonId_Master d1 INNER JOIN Z_Temp_commonId_Master d2 " +
                                                            "ON d1.commonId=d2.commonId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_commonId_Master WHERE BranchId=@BranchId";
                                                    cmdU.CommandText = sql;
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Logged as stage 4. The local row keeps
                                                    // ServerUpdate1=0 and is sent again later.
                                                    cn.write_Log("commonId_Master", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conU.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion commonId_Master
                sql = null;
                // Turns the timer back on after a complete run.
                tmrcommonId_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 handles errors from the initial read and other code outside the inner
                // try blocks, and turns the timer back on.
                cn.write_Log("commonId_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrcommonId_Master.Enabled = true;
            }
        }

        #endregion commonId_Master


        #region CompanyInfo

        /// <summary>
        /// Fills strCompanyInfo1 and strCompanyInfo2 from the stored procedure's two result sets
        /// for CompanyInfo. The column list is used by the tick's SELECT and INSERT, and the SET
        /// clause by its server UPDATE.
        /// </summary>
        private void tmrCompanyInfo_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            String sql = "EXEC Set_XMLdata1_TypeIUD 'CompanyInfo'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = sql;
                            cmd.Connection = con;
                            dsTemp.SelectCommand = cmd;
                            dsTemp.Fill(ds);
                            con.Close();
                            // The check looks only at the table count before it reads both result
                            // sets.
                            if (ds.Tables.Count > 0)
                            {
                                strCompanyInfo1 = ds.Tables[0].Rows[0][0].ToString();
                                strCompanyInfo2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends CompanyInfo rows one at a time with the same cycle, keyed by C_Id and BranchId.
        /// The row is upserted on the upload server through Z_Temp_CompanyInfo, then flagged
        /// locally only when the upsert reported at least one affected row.
        /// </summary>
        private void tmrCompanyInfo_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer stays off for the whole run; lines further down turn it back on on
                // success and on error.
                tmrCompanyInfo.Enabled = false;
                int i = 0;
                string sql = "";
                #region CompanyInfo
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 ordered by C_Id picks the lowest unsent company row for
                                // this branch. Its columns must match Z_Temp_CompanyInfo by
                                // position.
                                sql = "SELECT TOP 1 " + strCompanyInfo1 + " FROM CompanyInfo " +
                                    "WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY C_Id";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = sql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = con;
                                dsTemp.SelectCommand = cmd;
                                dsTemp.Fill(ds);
                                con.Close();
                            
                                // No pending row means no server or flag work on this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdU = new SqlCommand("", conU))
                                        {
                                            try
                                            {
                                                conU.Open();
                                                cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes leftover staging rows for this branch
                                                // before the new row is loaded.
                                                cmdU.CommandText = "DELETE FROM Z_Temp_CompanyInfo WHERE BranchId=@BranchId";
                                                cmdU.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;

                                                        objbulk.DestinationTableName = "Z_Temp_CompanyInfo";
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Logged as stage 1. The upsert then affects 0 rows,
                                                        // so the row is not flagged and is retried.
                                                        cn.write_Log("CompanyInfo", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdU.CommandTimeout = 60;
                                                // Updates the existing server row with the same C_Id
                                                // and BranchId through the SET clause in
                                                // strCompanyInfo2.
                                                sql = "UPDATE d1 SET " + strCompanyInfo2 +
                                                        " FROM CompanyInfo d1 INNER JOIN Z_Temp_CompanyInfo d2 ON d1.C_Id=d2.C_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Inserts the staged row only if no server row has
                                                // its C_Id and BranchId, completing the upsert.
                                                // Example: an edited company row gives 1 updated
                                                // plus 0 inserted, so i is 1.
                                                sql = " INSERT INTO CompanyInfo (" + strCompanyInfo1 + ")";
                                                sql = sql + " SELECT " + strCompanyInfo1;
                                                sql = sql + " FROM Z_Temp_CompanyInfo tb WHERE tb.BranchId=@BranchId AND NOT EXISTS " +
                                                                " (SELECT C_Id,BranchId FROM CompanyInfo tbl WHERE tbl.C_Id=tb.C_Id AND tbl.BranchId=tb.BranchId)";
                                                cmdU.CommandText = sql;
                                                i += cmdU.ExecuteNonQuery();

                                                // Empties the server staging rows for this branch.
                                                sql = " ;DELETE FROM Z_Temp_CompanyInfo WHERE BranchId=@BranchId";
                                                cmdU.CommandText = sql;
                                                cmdU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Logged as stage 2. The partial count in i still
                                                // decides the flag step.
                                                cn.write_Log("CompanyInfo", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conU.Close();
                                            }
                                        }
                                    }

                                    // i must reach the number of rows read, which is 1, before the
                                    // local row is flagged.
                                    if (!(i < ds.Tables[0].Rows.Count))
                                    {
                                        // Stages the row locally so the flag UPDATE can join on
                                        // C_Id and BranchId.
                                        using (SqlConnection conU = new SqlConnection(cn.getConnection()))   //For Server Table Update
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", conU))
                                            {
                                                try
                                                {
                                                    conU.Open();
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_CompanyInfo WHERE BranchId=@BranchId";
                                                    cmdU.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conU))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;

                                                            objbulk.DestinationTableName = "Z_Temp_CompanyInfo";
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Logged as stage 3. The flag UPDATE then matches
                                                            // nothing, and the row is upserted again on a later
                                                            // tick.
                                                            cn.write_Log("CompanyInfo", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdU.CommandTimeout = 60000;
                                                    // Marks the row as sent so the next tick's
                                                    // ServerUpdate1=0 filter skips it.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM CompanyInfo d1 INNER JOIN Z_Temp_CompanyInfo d2 " +
                                                            "ON d1.C_Id=d2.C_Id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_CompanyInfo WHERE BranchId=@BranchId";
                                                    cmdU.CommandText = sql;
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Logged as stage 4. The row stays pending.
                                                    cn.write_Log("CompanyInfo", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conU.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion CompanyInfo
                
                sql = null;
                // Turns the timer back on after both phases.
                tmrCompanyInfo.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 covers the initial read and errors outside the inner handlers, and turns
                // the timer back on so syncing continues.
                cn.write_Log("CompanyInfo", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrCompanyInfo.Enabled = true;
            }
        }

        #endregion CompanyInfo


        #region DeliveryOrderMaster

        /// <summary>
        /// Loads strDeliveryOrderMaster1 and strDeliveryOrderMaster2 from the stored procedure's
        /// first and second result sets for DeliveryOrderMaster. These follow the same pattern as
        /// the other tables' column lists and SET clauses.
        /// </summary>
        private void tmrDeliveryOrderMaster_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter dsTemp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            String sql = "EXEC Set_XMLdata1_TypeIUD 'DeliveryOrderMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = sql;
                            cmd.Connection = con;
                            dsTemp.SelectCommand = cmd;
                            dsTemp.Fill(ds);
                            con.Close();
                            // Only the table count is checked before the first cell of each of the
                            // two result sets is read.
                            if (ds.Tables.Count > 0)
                            {
                                strDeliveryOrderMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strDeliveryOrderMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        #endregion DeliveryOrderMaster

    }
}

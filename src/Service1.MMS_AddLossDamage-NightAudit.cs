/*
 * Copies rows one at a time from the local database to the upload database for four tables
 * (MMS_AddLossDamage, Mobile_MSG, Mobile_MSG_Log, NCDepartmentMaster), and also loads the SQL
 * fragments used for NightAudit. Each Get method runs Set_XMLdata1_TypeIUD on the local connection
 * and stores two text fragments in fields shared with the tick handlers: a column list in the ...1
 * field and an UPDATE SET clause in the ...2 field. Each tick handler picks one row still flagged
 * ServerUpdate1=0 for PageBase.BranchId. It bulk-copies that row into a Z_Temp staging table on
 * the upload server and merges it into the real table with an update followed by an insert. If the
 * server reports enough affected rows, the handler stages the same row locally and sets
 * ServerUpdate1=1 so it is not sent again. The Get method for a table must have filled its fields
 * before that table's tick builds any SQL, because the fragments are concatenated directly into
 * the SELECT, UPDATE and INSERT statements.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data;
using System.Data.SqlClient;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        #region MMS_AddLossDamage
        //****************************************************************** 
        //****************************************************************** 
        //MMS_AddLossDamage
        //****************************************************************** 
        //****************************************************************** 
        private void tmrMMS_AddLossDamage_Tick(object sender, System.EventArgs e)
        {
            // Handles one tick for MMS_AddLossDamage using the two-phase flow in the overview,
            // keyed on ID and BranchId. It uses strMMS_AddLossDamage1 as the column list and
            // strMMS_AddLossDamage2 as the SET clause. Inner try blocks log with codes 1 to 4 and
            // swallow the error, so only failures outside them, mostly in the local select, reach
            // the outer catch and code 5.
            try
            {
                // The timer is switched off for the whole run so that a slow database round trip
                // cannot start a second overlapping tick that picks the same pending row. It is
                // switched back on at the end of the try and again in the outer catch.
                tmrMMS_AddLossDamage.Enabled = false;

                // Holds the sum of rows affected by the server-side UPDATE and INSERT. It starts
                // at 0 on every tick and decides whether the local row may be flagged as uploaded.
                int intstrcount = 0;

                // The same string variable is reused for each statement in turn: the local select,
                // the server update, the server insert, the server cleanup, then the local
                // flag-and-clean batch.
                string sql = "";
                //*******************************************************
                //*******************************************************
                //Select Data
                //*******************************************************
                //*******************************************************
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY ID takes only the lowest pending ID per
                                // tick. With pending IDs 3, 8 and 15, this tick sends 3, and 8 is
                                // sent on a later tick once 3 has been flagged. A backlog of N
                                // rows therefore needs at least N ticks. The column list comes
                                // from strMMS_AddLossDamage1, so the DataTable's columns appear in
                                // that order.
                                sql = "SELECT TOP 1 " + strMMS_AddLossDamage1 + " FROM MMS_AddLossDamage WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                com.CommandText = sql;
                                // BranchId limits the scan to this branch's rows. The same value
                                // later scopes every staging-table delete and the server merge.
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = con;
                                adpt.SelectCommand = com;
                                // Fill opens a DataTable even when nothing matches, so "no work"
                                // shows up as a table with zero rows rather than a missing table.
                                adpt.Fill(ds);
                                con.Close();
                                // With no pending row, both the server and local phases are
                                // skipped and control goes straight to re-enabling the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //*******************************************************
                                    //Delete Temp Table Data
                                    //*******************************************************
                                    //*******************************************************
                                    using (SqlConnection con0 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand com0 = new SqlCommand("", con0))
                                        {
                                            try
                                            {
                                                // This connection uses getConnectionServerUpload, so
                                                // every statement on com0 in this block runs against
                                                // the upload database, not the local one.
                                                con0.Open();
                                                // The parameter is added once to com0 and stays
                                                // attached as CommandText is swapped below. The
                                                // delete, update, insert and final cleanup all bind
                                                // the same @BranchId without re-adding it.
                                                com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears any staging rows this branch left behind on
                                                // the server, for example after a tick that failed
                                                // mid-merge. Without this, old rows would be merged
                                                // again together with the new one. Rows staged by
                                                // other branches are left untouched.
                                                com0.CommandText = "DELETE FROM Z_Temp_MMS_AddLossDamage WHERE BranchId=@BranchId";
                                                com0.ExecuteNonQuery();
                                                // No ColumnMappings are set, so SqlBulkCopy maps
                                                // source columns to Z_Temp_MMS_AddLossDamage by
                                                // ordinal position. The column order produced by
                                                // strMMS_AddLossDamage1 must therefore match the
                                                // staging table's column order.
                                                using (var reader = new SqlBulkCopy(con0))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so this allows up
                                                        // to 60000 seconds for the copy of a single row.
                                                        reader.BulkCopyTimeout = 60000;
                                                        reader.DestinationTableName = "Z_Temp_MMS_AddLossDamage";
                                                        reader.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A bulk-copy failure is logged with code 1 and then
                                                        // swallowed, so execution continues into the UPDATE
                                                        // and INSERT. Because the staging rows for this
                                                        // branch were just deleted, both statements affect 0
                                                        // rows, intstrcount stays 0, and the local phase is
                                                        // skipped. The row is then retried on a later tick.
                                                        cn.write_Log("MMS_AddLossDamage", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reader.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds, giving the
                                                // server-side merge statements 60 seconds each. The
                                                // local batch later uses a far larger value.
                                                com0.CommandTimeout = 60;
                                                // Overwrites existing server rows from the staged
                                                // copy using the SET clause held in
                                                // strMMS_AddLossDamage2. Rows are matched on both ID
                                                // and BranchId, so equal IDs from different branches
                                                // never overwrite each other.
                                                sql = "UPDATE d1 SET " + strMMS_AddLossDamage2 + " FROM MMS_AddLossDamage d1"
                                                    + " INNER JOIN Z_Temp_MMS_AddLossDamage d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                com0.CommandText = sql;
                                                // ExecuteNonQuery returns the number of rows the
                                                // UPDATE changed. That is 1 when the server already
                                                // holds this ID for this branch, and 0 when the
                                                // server has never seen it.
                                                intstrcount += com0.ExecuteNonQuery();
                                                // Because the UPDATE ran first, the NOT EXISTS
                                                // filter lets only rows the server does not yet have
                                                // through. For one staged row, exactly one of the
                                                // two statements touches it. Example: a new ID gives
                                                // update 0 and insert 1; an already-uploaded ID
                                                // gives update 1 and insert 0. Either way
                                                // intstrcount ends at 1.
                                                sql = " INSERT INTO MMS_AddLossDamage (" + strMMS_AddLossDamage1 + ")";
                                                sql += " SELECT " + strMMS_AddLossDamage1;
                                                sql += " FROM Z_Temp_MMS_AddLossDamage tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM MMS_AddLossDamage tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                // Empties this branch's staging rows on the server
                                                // once they are merged, so the next tick starts from
                                                // an empty staging set.
                                                sql = " ;DELETE FROM Z_Temp_MMS_AddLossDamage WHERE BranchId=@BranchId";
                                                com0.CommandText = sql;
                                                com0.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers failures to open the upload
                                                // connection or to run the delete, update, insert or
                                                // cleanup. intstrcount keeps whatever was added
                                                // before the failure. For example, a successful
                                                // update followed by a failing insert still leaves
                                                // 1.
                                                cn.write_Log("MMS_AddLossDamage", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closes the upload connection on every path before
                                                // the decision on local flagging is made.
                                                con0.Close();
                                            }
                                        }
                                    }
                                    #endregion
                                    // This is the gate between server success and local flagging.
                                    // Rows.Count is 1 here because of TOP 1. A total of 1 (update
                                    // or insert) or more (for example 2 when the update matched
                                    // two server rows) passes. A total of 0 leaves the row at
                                    // ServerUpdate1=0, so it is sent again on a later tick.
                                    if (intstrcount >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Local
                                        //*******************************************************
                                        //*******************************************************
                                        //Local
                                        //*******************************************************
                                        //*******************************************************
                                        //*******************************************************
                                        //Delete Temp Table Data
                                        //*******************************************************
                                        //*******************************************************

                                        using (SqlConnection con0 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand com0 = new SqlCommand("", con0))
                                            {
                                                try
                                                {
                                                    // This connection is opened with getConnection, so
                                                    // the staging table and flag update below act on the
                                                    // local database, which holds a staging table of the
                                                    // same name.
                                                    con0.Open();
                                                    com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows from the local staging
                                                    // table so that only the row just uploaded is joined
                                                    // against in the flag update.
                                                    com0.CommandText = "DELETE FROM Z_Temp_MMS_AddLossDamage WHERE BranchId=@BranchId";
                                                    com0.ExecuteNonQuery();
                                                    // The same DataTable that went to the server is
                                                    // copied locally. This gives the flag update a table
                                                    // to join on ID and BranchId, so it marks exactly
                                                    // the row that was uploaded.
                                                    using (var reader = new SqlBulkCopy(con0))
                                                    {
                                                        try
                                                        {
                                                            reader.BulkCopyTimeout = 60000;
                                                            reader.DestinationTableName = "Z_Temp_MMS_AddLossDamage";
                                                            reader.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3 marks a failed local bulk copy. The error
                                                            // is swallowed and the flag update still runs, but
                                                            // it finds nothing to join, so the row stays pending
                                                            // and is uploaded again later. On the server it is
                                                            // then updated rather than inserted twice, because
                                                            // of the NOT EXISTS check.
                                                            cn.write_Log("MMS_AddLossDamage", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reader.Close();
                                                        }
                                                    }
                                                    // 60000 seconds for the local flag-and-clean batch
                                                    // below, compared with 60 for the server merge
                                                    // statements.
                                                    com0.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1 to 1 is what removes the row
                                                    // from the WHERE ServerUpdate1=0 select at the top
                                                    // of the next tick. The flag update and the staging
                                                    // cleanup are sent as one batch in a single
                                                    // ExecuteNonQuery call, and its row count is not
                                                    // used.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM MMS_AddLossDamage d1"
                                                       + " INNER JOIN Z_Temp_MMS_AddLossDamage d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_MMS_AddLossDamage WHERE BranchId=@BranchId";
                                                    com0.CommandText = sql;
                                                    com0.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 covers failures in the local phase. If the
                                                    // flag was not written, the row is selected again
                                                    // next tick and re-sent, and the server merge turns
                                                    // that repeat into an update.
                                                    cn.write_Log("MMS_AddLossDamage", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con0.Close();
                                                }
                                            }
                                        }
                                        //*******************************************************
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
                // Releases the last SQL text before the timer restarts. The variable is reassigned
                // at the start of every tick anyway.
                sql = null;

                // The timer is re-enabled only after both phases have finished, which keeps at
                // most one run of this handler in progress at a time.
                tmrMMS_AddLossDamage.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 is reached mostly by errors in the local select, such as a failed Open or
                // Fill, or a column list the database rejects. The inner blocks catch their own
                // errors.
                cn.write_Log("MMS_AddLossDamage", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Restarting the timer here means a failed tick does not stop synchronisation for
                // this table. The next tick simply tries the same pending row again.
                tmrMMS_AddLossDamage.Enabled = true;
            }
        }
        //****************************************************************** 
        //****************************************************************** 
        #endregion
        #region Mobile_MSG
        //****************************************************************** 
        //****************************************************************** 
        //Mobile_MSG
        //****************************************************************** 
        //****************************************************************** 
        /// <summary>
        /// GetXML_Data_Mobile_MSG
        /// </summary>
        private void tmrMobile_MSG_Get()
        {
            // Runs Set_XMLdata1_TypeIUD for 'Mobile_MSG' on the local database and keeps the first
            // cell of each of the first two result sets. strMobile_MSG1 gets the column list used
            // by the tick's SELECT and INSERT, and strMobile_MSG2 gets the SET clause for its
            // server UPDATE. tmrMobile_MSG_Tick depends on these fields, so this must run first.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is embedded as a quoted literal in the command text
                            // rather than passed as a parameter, and the command is sent as plain
                            // text with no CommandType change.
                            string dtstr = "EXEC Set_XMLdata1_TypeIUD " + "'Mobile_MSG'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            com.CommandText = dtstr;
                            com.Connection = con;
                            adpt.SelectCommand = com;
                            // Fill adds one DataTable per result set the procedure returns, in
                            // order, which is why the two fragments are read by table index.
                            adpt.Fill(ds);
                            con.Close();
                            // The result sets are read by position: Tables[0] feeds the ...1 field
                            // and Tables[1] feeds the ...2 field, each taking only row 0, column 0
                            // as a string.
                            if (ds.Tables.Count > 0)
                            {
                                strMobile_MSG1 = ds.Tables[0].Rows[0][0].ToString();
                                strMobile_MSG2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        private void tmrMobile_MSG_Tick(object sender, System.EventArgs e)
        {
            // Handles one tick for Mobile_MSG, pushing this branch's lowest-Id pending message to
            // the upload database and then flagging it locally. It reads strMobile_MSG1 and
            // strMobile_MSG2 as filled by tmrMobile_MSG_Get. The key for every join and for the
            // existence check is the pair Id plus BranchId.
            try
            {
                // Switching the timer off first means a tick that runs longer than the interval
                // does not fire another handler that would stage the same message twice.
                tmrMobile_MSG.Enabled = false;

                // Reset to 0 on each tick, so counts never carry over from one message to the
                // next.
                int intstrcount = 0;

                string sql = "";
                //*******************************************************
                //*******************************************************
                //Select Data
                //*******************************************************
                //*******************************************************
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Example: with pending Ids 21, 22 and 30 for this branch, this
                                // tick loads only Id 21. Id 22 is considered only after 21 has
                                // been flagged with ServerUpdate1=1.
                                sql = "SELECT TOP 1 " + strMobile_MSG1 + " FROM Mobile_MSG WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = con;
                                adpt.SelectCommand = com;
                                adpt.Fill(ds);
                                con.Close();
                                // A table with zero rows means every Mobile_MSG row for this
                                // branch is already flagged, so nothing is sent this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //*******************************************************
                                    //Delete Temp Table Data
                                    //*******************************************************
                                    //*******************************************************
                                    using (SqlConnection con0 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand com0 = new SqlCommand("", con0))
                                        {
                                            try
                                            {
                                                con0.Open();
                                                // One @BranchId binding serves every statement later
                                                // assigned to com0 on this connection.
                                                com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes any rows this branch left in the server
                                                // staging table from an earlier run, so the merge
                                                // sees only the message loaded this tick.
                                                com0.CommandText = "DELETE FROM Z_Temp_Mobile_MSG WHERE BranchId=@BranchId";
                                                com0.ExecuteNonQuery();
                                                // Columns are matched by position, not name, because
                                                // no mappings are configured. The order of
                                                // strMobile_MSG1 therefore has to follow the staging
                                                // table's layout.
                                                using (var reader = new SqlBulkCopy(con0))
                                                {
                                                    try
                                                    {
                                                        reader.BulkCopyTimeout = 60000;
                                                        reader.DestinationTableName = "Z_Temp_Mobile_MSG";
                                                        reader.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as code 1 and then ignored. The following
                                                        // UPDATE and INSERT find no staged rows for this
                                                        // branch and return 0, so the local flag is not set.
                                                        cn.write_Log("Mobile_MSG", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reader.Close();
                                                    }
                                                }
                                                com0.CommandTimeout = 60;
                                                // Brings an already-uploaded message up to date from
                                                // the staged copy using strMobile_MSG2. For Id 21
                                                // already on the server this returns 1; for a
                                                // message never uploaded it returns 0.
                                                sql = "UPDATE d1 SET " + strMobile_MSG2 + " FROM Mobile_MSG d1"
                                                    + " INNER JOIN Z_Temp_Mobile_MSG d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                sql = " INSERT INTO Mobile_MSG (" + strMobile_MSG1 + ")";
                                                sql += " SELECT " + strMobile_MSG1;
                                                // Adds the message only when no server row has the
                                                // same Id and BranchId. After the update above, Id
                                                // 21 returns 0 here if it existed and 1 if it did
                                                // not, so the total for one message is normally 1.
                                                sql += " FROM Z_Temp_Mobile_MSG tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM Mobile_MSG tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                // The server staging rows for this branch are
                                                // cleared after merging. The statement's leading
                                                // semicolon just starts an empty batch segment.
                                                sql = " ;DELETE FROM Z_Temp_Mobile_MSG WHERE BranchId=@BranchId";
                                                com0.CommandText = sql;
                                                com0.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 records failures in the server connection
                                                // or any of the delete, update, insert or cleanup
                                                // statements. The total reached before the failure
                                                // is what the gate below compares.
                                                cn.write_Log("Mobile_MSG", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con0.Close();
                                            }
                                        }
                                    }
                                    #endregion
                                    // Trace: update 0 plus insert 1 gives 1, which is at least the
                                    // 1 row selected, so the message is flagged locally. If the
                                    // connection failed before either statement ran, the total is
                                    // 0, flagging is skipped, and Id 21 is offered again next
                                    // tick.
                                    if (intstrcount >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Local
                                        //*******************************************************
                                        //*******************************************************
                                        //Local
                                        //*******************************************************
                                        //*******************************************************
                                        //*******************************************************
                                        //Delete Temp Table Data
                                        //*******************************************************
                                        //*******************************************************

                                        using (SqlConnection con0 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand com0 = new SqlCommand("", con0))
                                            {
                                                try
                                                {
                                                    con0.Open();
                                                    // A separate command on the local connection, so
                                                    // @BranchId is added again here.
                                                    com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    com0.CommandText = "DELETE FROM Z_Temp_Mobile_MSG WHERE BranchId=@BranchId";
                                                    com0.ExecuteNonQuery();
                                                    // Stages the same single-row table locally so that
                                                    // the flag update can find the uploaded message by
                                                    // joining on Id and BranchId.
                                                    using (var reader = new SqlBulkCopy(con0))
                                                    {
                                                        try
                                                        {
                                                            reader.BulkCopyTimeout = 60000;
                                                            reader.DestinationTableName = "Z_Temp_Mobile_MSG";
                                                            reader.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3: without the local staged copy the flag
                                                            // update matches nothing, and the message is re-sent
                                                            // later as an update on the server.
                                                            cn.write_Log("Mobile_MSG", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reader.Close();
                                                        }
                                                    }
                                                    com0.CommandTimeout = 60000;
                                                    // Marks the uploaded message as done on the local
                                                    // side. The update and the staging cleanup are sent
                                                    // together as one batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Mobile_MSG d1"
                                                       + " INNER JOIN Z_Temp_Mobile_MSG d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Mobile_MSG WHERE BranchId=@BranchId";
                                                    com0.CommandText = sql;
                                                    com0.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 errors leave the message unflagged, so the
                                                    // whole upload is repeated on a later tick.
                                                    cn.write_Log("Mobile_MSG", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con0.Close();
                                                }
                                            }
                                        }
                                        //*******************************************************
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;

                // Back on after a complete pass, so the next interval can handle the next pending
                // Id.
                tmrMobile_MSG.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches what the inner handlers do not, chiefly the local select and its
                // connection.
                cn.write_Log("Mobile_MSG", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // The timer is restarted even after an error, so a transient failure only delays
                // the queue instead of stopping it.
                tmrMobile_MSG.Enabled = true;
            }
        }
        //****************************************************************** 
        //****************************************************************** 
        #endregion
        #region Mobile_MSG_Log
        //****************************************************************** 
        //****************************************************************** 
        //Mobile_MSG_Log
        //****************************************************************** 
        //****************************************************************** 
        /// <summary>
        /// GetXML_Data_Mobile_MSG_Log
        /// </summary>
        private void tmrMobile_MSG_Log_Get()
        {
            // Runs Set_XMLdata1_TypeIUD for 'Mobile_MSG_Log' and stores the first cell of result
            // set 0 as strMobile_MSG_Log1 (column list) and of result set 1 as strMobile_MSG_Log2
            // (SET clause). tmrMobile_MSG_Log_Tick concatenates both into its SQL, so this call
            // has to come first.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Only the literal table name differs between the Get methods; all of
                            // them call the same procedure.
                            string dtstr = "EXEC Set_XMLdata1_TypeIUD " + "'Mobile_MSG_Log'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            com.CommandText = dtstr;
                            com.Connection = con;
                            adpt.SelectCommand = com;
                            // Each result set becomes its own DataTable, read below by index 0 and
                            // 1.
                            adpt.Fill(ds);
                            con.Close();
                            if (ds.Tables.Count > 0)
                            {
                                strMobile_MSG_Log1 = ds.Tables[0].Rows[0][0].ToString();
                                strMobile_MSG_Log2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        private void tmrMobile_MSG_Log_Tick(object sender, System.EventArgs e)
        {
            // Handles one tick for Mobile_MSG_Log, sending one pending log row per tick, keyed on
            // Id and BranchId. Stage error codes are the same as in the other handlers: 1 server
            // bulk copy, 2 server merge, 3 local bulk copy, 4 local flag, 5 anything else.
            try
            {
                // Prevents re-entry while the two database round trips are in progress.
                tmrMobile_MSG_Log.Enabled = false;

                // Will hold update count plus insert count from the upload server only. Local
                // statements never add to it.
                int intstrcount = 0;

                string sql = "";
                //*******************************************************
                //*******************************************************
                //Select Data
                //*******************************************************
                //*******************************************************
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest pending log Id for this branch is chosen so that log
                                // rows arrive on the server in Id order, one per tick.
                                sql = "SELECT TOP 1 " + strMobile_MSG_Log1 + " FROM Mobile_MSG_Log WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = con;
                                adpt.SelectCommand = com;
                                adpt.Fill(ds);
                                con.Close();
                                // Both phases depend on having a row to send. Without one, the
                                // handler only re-enables its timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //*******************************************************
                                    //Delete Temp Table Data
                                    //*******************************************************
                                    //*******************************************************
                                    using (SqlConnection con0 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand com0 = new SqlCommand("", con0))
                                        {
                                            try
                                            {
                                                // Opens the upload-server connection. Everything up
                                                // to the local gate runs on it.
                                                con0.Open();
                                                com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Pre-clears server staging for this branch before
                                                // new data is copied in, so stale rows from an
                                                // interrupted tick are not merged.
                                                com0.CommandText = "DELETE FROM Z_Temp_Mobile_MSG_Log WHERE BranchId=@BranchId";
                                                com0.ExecuteNonQuery();
                                                using (var reader = new SqlBulkCopy(con0))
                                                {
                                                    try
                                                    {
                                                        // Up to 60000 seconds for the bulk copy, far above
                                                        // the 60-second limit set later for the merge
                                                        // statements.
                                                        reader.BulkCopyTimeout = 60000;
                                                        reader.DestinationTableName = "Z_Temp_Mobile_MSG_Log";
                                                        reader.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // The copy failure is recorded but not rethrown. The
                                                        // update and insert that follow then see an empty
                                                        // staging set for this branch and contribute 0.
                                                        cn.write_Log("Mobile_MSG_Log", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reader.Close();
                                                    }
                                                }
                                                // Gives each of the following server statements at
                                                // most 60 seconds.
                                                com0.CommandTimeout = 60;
                                                // Existing server log rows with the same Id and
                                                // BranchId are overwritten using the SET clause from
                                                // strMobile_MSG_Log2.
                                                sql = "UPDATE d1 SET " + strMobile_MSG_Log2 + " FROM Mobile_MSG_Log d1"
                                                    + " INNER JOIN Z_Temp_Mobile_MSG_Log d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                // The insert reuses strMobile_MSG_Log1 for both the
                                                // target and source column lists, so the staging and
                                                // real tables are addressed with identical column
                                                // names.
                                                sql = " INSERT INTO Mobile_MSG_Log (" + strMobile_MSG_Log1 + ")";
                                                sql += " SELECT " + strMobile_MSG_Log1;
                                                // NOT EXISTS skips rows the update has already
                                                // handled, so a log row is never inserted a second
                                                // time on the server.
                                                sql += " FROM Z_Temp_Mobile_MSG_Log tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM Mobile_MSG_Log tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                // Leaves no staged rows for this branch on the
                                                // server after a successful merge.
                                                sql = " ;DELETE FROM Z_Temp_Mobile_MSG_Log WHERE BranchId=@BranchId";
                                                com0.CommandText = sql;
                                                com0.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any server-side error lands here as code 2. The
                                                // log row keeps ServerUpdate1=0 unless some count
                                                // was already added.
                                                cn.write_Log("Mobile_MSG_Log", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con0.Close();
                                            }
                                        }
                                    }
                                    #endregion
                                    // Requires the server count to reach the number of rows sent,
                                    // which is 1. Example: update 1 and insert 0 passes; 0 and 0
                                    // fails and the log row waits for the next tick.
                                    if (intstrcount >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Local
                                        //*******************************************************
                                        //*******************************************************
                                        //Local
                                        //*******************************************************
                                        //*******************************************************
                                        //*******************************************************
                                        //Delete Temp Table Data
                                        //*******************************************************
                                        //*******************************************************

                                        using (SqlConnection con0 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand com0 = new SqlCommand("", con0))
                                            {
                                                try
                                                {
                                                    // Local database connection for the flagging step.
                                                    con0.Open();
                                                    com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows in the local staging
                                                    // table before restaging, so the join below sees
                                                    // only the row just uploaded.
                                                    com0.CommandText = "DELETE FROM Z_Temp_Mobile_MSG_Log WHERE BranchId=@BranchId";
                                                    com0.ExecuteNonQuery();
                                                    using (var reader = new SqlBulkCopy(con0))
                                                    {
                                                        try
                                                        {
                                                            reader.BulkCopyTimeout = 60000;
                                                            reader.DestinationTableName = "Z_Temp_Mobile_MSG_Log";
                                                            // The single uploaded row is written into the local
                                                            // staging table as the join source for the flag
                                                            // update.
                                                            reader.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged as code 3. The flag update then matches
                                                            // nothing and the row is sent again later.
                                                            cn.write_Log("Mobile_MSG_Log", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reader.Close();
                                                        }
                                                    }
                                                    // Local batch timeout of 60000 seconds.
                                                    com0.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 on the joined row is what
                                                    // stops it from being selected again. The cleanup
                                                    // runs in the same batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Mobile_MSG_Log d1"
                                                       + " INNER JOIN Z_Temp_Mobile_MSG_Log d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Mobile_MSG_Log WHERE BranchId=@BranchId";
                                                    com0.CommandText = sql;
                                                    com0.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4: the server already has the row but the
                                                    // local flag failed. A later re-send turns into a
                                                    // server-side update because the row now exists
                                                    // there.
                                                    cn.write_Log("Mobile_MSG_Log", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con0.Close();
                                                }
                                            }
                                        }
                                        //*******************************************************
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;

                // Re-enabled only after the pass completes.
                tmrMobile_MSG_Log.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 mostly covers failures in the local select of the pending log row.
                cn.write_Log("Mobile_MSG_Log", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Keeps the timer running after an error so the same row is retried.
                tmrMobile_MSG_Log.Enabled = true;
            }
        }
        //****************************************************************** 
        //****************************************************************** 
        #endregion
        #region NCDepartmentMaster
        //****************************************************************** 
        //****************************************************************** 
        //NCDepartmentMaster
        //****************************************************************** 
        //****************************************************************** 
        /// <summary>
        /// GetXML_Data_NCDepartmentMaster
        /// </summary>
        private void tmrNCDepartmentMaster_Get()
        {
            // Runs Set_XMLdata1_TypeIUD for 'NCDepartmentMaster'. The first cell of result set 0
            // goes to strNCDepartmentMaster1 (column list) and of result set 1 to
            // strNCDepartmentMaster2 (SET clause), both consumed by tmrNCDepartmentMaster_Tick.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure name and the quoted table name form the whole command
                            // text.
                            string dtstr = "EXEC Set_XMLdata1_TypeIUD " + "'NCDepartmentMaster'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            com.CommandText = dtstr;
                            com.Connection = con;
                            adpt.SelectCommand = com;
                            // Produces one DataTable for each result set returned by the
                            // procedure.
                            adpt.Fill(ds);
                            con.Close();
                            if (ds.Tables.Count > 0)
                            {
                                strNCDepartmentMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strNCDepartmentMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends one pending NCDepartmentMaster row per tick to the upload server and then flags it
        /// locally. Unlike the message tables, rows here are identified by DepartmentID together
        /// with BranchId in the ordering, the joins and the existence check.
        /// </summary>
        private void tmrNCDepartmentMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // No second tick can start while this one is still merging a department row.
                tmrNCDepartmentMaster.Enabled = false;

                // Per-tick total of server rows updated or inserted for the department row.
                int intstrcount = 0;

                string sql = "";
                //*******************************************************
                //*******************************************************
                //Select Data
                //*******************************************************
                //*******************************************************
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the pending department with the lowest DepartmentID.
                                // Example: pending 4 and 11 means 4 is sent now and 11 on a later
                                // tick.
                                sql = "SELECT TOP 1 " + strNCDepartmentMaster1 + " FROM NCDepartmentMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY DepartmentID";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = con;
                                adpt.SelectCommand = com;
                                adpt.Fill(ds);
                                con.Close();
                                // An empty result skips straight to re-enabling the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //ServerUpload
                                    //*******************************************************
                                    //*******************************************************
                                    //*******************************************************
                                    //Delete Temp Table Data
                                    //*******************************************************
                                    //*******************************************************
                                    using (SqlConnection con0 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand com0 = new SqlCommand("", con0))
                                        {
                                            try
                                            {
                                                // Connects to the upload server. The staging delete,
                                                // copy and merge all run here.
                                                con0.Open();
                                                com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Stale server staging rows for this branch are
                                                // deleted first, so only this tick's department is
                                                // merged.
                                                com0.CommandText = "DELETE FROM Z_Temp_NCDepartmentMaster WHERE BranchId=@BranchId";
                                                com0.ExecuteNonQuery();
                                                using (var reader = new SqlBulkCopy(con0))
                                                {
                                                    try
                                                    {
                                                        reader.BulkCopyTimeout = 60000;
                                                        reader.DestinationTableName = "Z_Temp_NCDepartmentMaster";
                                                        // Copies the single department row by column
                                                        // position into the server staging table.
                                                        reader.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 1. The merge that follows sees no staged rows
                                                        // and returns 0, so DepartmentID 4 stays pending.
                                                        cn.write_Log("NCDepartmentMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reader.Close();
                                                    }
                                                }
                                                // Each server merge statement gets at most 60
                                                // seconds.
                                                com0.CommandTimeout = 60;
                                                // Refreshes an existing server department using
                                                // strNCDepartmentMaster2, matched on DepartmentID
                                                // and BranchId. It returns 1 when DepartmentID 4 is
                                                // already on the server.
                                                sql = "UPDATE d1 SET " + strNCDepartmentMaster2 + " FROM NCDepartmentMaster d1"
                                                    + " INNER JOIN Z_Temp_NCDepartmentMaster d2 ON d1.DepartmentID=d2.DepartmentID AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                sql = " INSERT INTO NCDepartmentMaster (" + strNCDepartmentMaster1 + ")";
                                                sql += " SELECT " + strNCDepartmentMaster1;
                                                // Inserts the department only if no server row has
                                                // that DepartmentID for this branch. After the
                                                // update, the sum for one staged row is 1 whether
                                                // the row was new or existing.
                                                sql += " FROM Z_Temp_NCDepartmentMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT DepartmentID,BranchId FROM NCDepartmentMaster tbl WHERE tbl.DepartmentID=tb.DepartmentID AND tbl.BranchId=tb.BranchId)";
                                                com0.CommandText = sql;
                                                intstrcount += com0.ExecuteNonQuery();
                                                // Removes the branch's staged department from the
                                                // server once merged.
                                                sql = " ;DELETE FROM Z_Temp_NCDepartmentMaster WHERE BranchId=@BranchId";
                                                com0.CommandText = sql;
                                                com0.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2: a server-side failure. The count gathered
                                                // so far decides whether the local flag is set.
                                                cn.write_Log("NCDepartmentMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con0.Close();
                                            }
                                        }
                                    }
                                    #endregion
                                    // A department is flagged locally only when the server
                                    // reported at least as many affected rows as were sent, that
                                    // is, at least 1.
                                    if (intstrcount >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Local
                                        //*******************************************************
                                        //*******************************************************
                                        //Local
                                        //*******************************************************
                                        //*******************************************************
                                        //*******************************************************
                                        //Delete Temp Table Data
                                        //*******************************************************
                                        //*******************************************************

                                        using (SqlConnection con0 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand com0 = new SqlCommand("", con0))
                                            {
                                                try
                                                {
                                                    con0.Open();
                                                    com0.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties the local staging rows for this branch
                                                    // before restaging the uploaded department.
                                                    com0.CommandText = "DELETE FROM Z_Temp_NCDepartmentMaster WHERE BranchId=@BranchId";
                                                    com0.ExecuteNonQuery();
                                                    using (var reader = new SqlBulkCopy(con0))
                                                    {
                                                        try
                                                        {
                                                            reader.BulkCopyTimeout = 60000;
                                                            reader.DestinationTableName = "Z_Temp_NCDepartmentMaster";
                                                            // Places the department row in local staging so the
                                                            // flag update can join on DepartmentID and BranchId.
                                                            reader.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3. Nothing is staged locally, so the
                                                            // department stays pending and is merged again
                                                            // later.
                                                            cn.write_Log("NCDepartmentMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reader.Close();
                                                        }
                                                    }
                                                    com0.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local
                                                    // department, so it no longer qualifies for the
                                                    // select at the top of the handler. The cleanup is
                                                    // part of the same batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM NCDepartmentMaster d1"
                                                       + " INNER JOIN Z_Temp_NCDepartmentMaster d2 ON d1.DepartmentID=d2.DepartmentID AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_NCDepartmentMaster WHERE BranchId=@BranchId";
                                                    com0.CommandText = sql;
                                                    com0.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4. The department remains pending and the
                                                    // server receives it again as an update on a later
                                                    // tick.
                                                    cn.write_Log("NCDepartmentMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con0.Close();
                                                }
                                            }
                                        }
                                        //*******************************************************
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;

                // The timer resumes after the department has been handled.
                tmrNCDepartmentMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 mostly covers failures in the local select for NCDepartmentMaster.
                cn.write_Log("NCDepartmentMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Re-enabling after an error lets the pending department be retried on the next
                // interval.
                tmrNCDepartmentMaster.Enabled = true;
            }
        }
        //****************************************************************** 
        //****************************************************************** 
        #endregion
        //****************************************************************** 
        //****************************************************************** 
        #region NightAudit
        //****************************************************************** 
        //****************************************************************** 
        //NightAudit
        //****************************************************************** 
        //****************************************************************** 
        /// <summary>
        /// GetXML_Data_NightAudit
        /// </summary>
        private void tmrNightAudit_Get()
        {
            // Runs Set_XMLdata1_TypeIUD for 'NightAudit' on the local database. It stores the
            // first cell of result set 0 in strNightAudit1 and the first cell of result set 1 in
            // strNightAudit2, in the same column-list and SET-clause roles as the other Get
            // methods.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The only table-specific part of the command is the quoted
                            // 'NightAudit' literal.
                            string dtstr = "EXEC Set_XMLdata1_TypeIUD " + "'NightAudit'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            com.CommandText = dtstr;
                            com.Connection = con;
                            adpt.SelectCommand = com;
                            // The two result sets become Tables[0] and Tables[1] of the DataSet.
                            adpt.Fill(ds);
                            con.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Keeps the first result set's single value as text. The same
                                // pattern gives the other tables their SELECT and INSERT column
                                // lists.
                                strNightAudit1 = ds.Tables[0].Rows[0][0].ToString();
                                // The second result set supplies the value kept in strNightAudit2,
                                // which in the other tables is the SET clause of the server
                                // UPDATE.
                                strNightAudit2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        //****************************************************************** 
        //****************************************************************** 
    }
}

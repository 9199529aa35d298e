/*
 * Copies unsent rows of TelephoneDirectory, TypeNames, TypeNames1 and Unit_Master from the local
 * database to an upload server, one row per timer tick for each table, and then marks the copied
 * row as sent locally. Each _Get method runs the stored procedure Set_XMLdata1_TypeIUD with a
 * table name and keeps two strings in fields: a column list used in SELECT and INSERT, and a SET
 * assignment list used in UPDATE. A tick handler builds its SQL from its table's pair of fields,
 * so those fields have to be filled before the timer fires. A tick stages the row in a Z_Temp_
 * table on the server, updates or inserts it there, and sets ServerUpdate1=1 locally only when the
 * server statements affected at least as many rows as were read.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Timers;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Net.Mail;
using System.Web;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region For TelephoneDetails Updation
        // ================= For TelephoneDirectoryIUD ===================================================================================================
        private void tmrTelephoneDirectory_Tick(object sender, System.EventArgs e)
        {
            // Handler for tmrTelephoneDirectory. Everything runs inside one try block. Any failure
            // the inner blocks do not catch is logged with stage "5" under "TelephoneDirectory",
            // and the timer is switched back on, so one bad tick does not stop the sync loop.
            try
            {
                // The timer is switched off so that no further tick starts while this one is still
                // working against two databases. It is switched back on at both exits of the
                // method: at the end of the try block and in the catch block.
                tmrTelephoneDirectory.Enabled = false;
                // ctExcecute adds up the rows affected on the server by the UPDATE and the INSERT.
                // It starts at 0, so if the server work fails before either statement runs, the
                // count stays below the number of rows read and the local row is not marked.
                int ctExcecute = 0; String strSQL = "";
                // cn.getConnection() is the local database. That connection string is used again
                // further down, on its own connection, to mark the row as sent.
                using (SqlConnection cn_Local = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd_Serv = new SqlCommand())
                    {
                        using (SqlDataAdapter da_Serv = new SqlDataAdapter())
                        {
                            using (DataSet ds_Serv = new DataSet())
                            {
                                // TOP 1 with ORDER BY TDId means each tick moves at most one
                                // unsent row for this branch, the one with the lowest TDId. For
                                // example, with TDId 7 and 9 unsent, this tick takes 7, and the
                                // next tick takes 9 only after 7 has been marked.
                                // strTelephoneDirectory1 supplies the column list.
                                strSQL = "SELECT TOP 1 " + strTelephoneDirectory1 + " FROM TelephoneDirectory WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TDId";
                                if (cn_Local.State == ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();

                                cmd_Serv.CommandText = strSQL;
                                // The branch is passed as a parameter, while the column list is
                                // joined into the SQL text.
                                cmd_Serv.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd_Serv.Connection = cn_Local;
                                da_Serv.SelectCommand = cmd_Serv;
                                da_Serv.Fill(ds_Serv);
                                // The local connection is closed as soon as the row has been read,
                                // so it is not held open during the slower upload to the server.
                                cn_Local.Close();

                                // If no unsent row exists, the tick does no server work and only
                                // turns the timer back on.
                                if (ds_Serv.Tables.Count > 0 && ds_Serv.Tables[0].Rows.Count > 0)
                                {
                                    // cn.getConnectionServerUpload() points at the destination
                                    // server. All statements in this block run through the single
                                    // cmd_SU command.
                                    using (SqlConnection cn_SU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd_SU = new SqlCommand("", cn_SU))
                                        {
                                            try
                                            {
                                                cn_SU.Open();
                                                // The @BranchId parameter is added once. It stays
                                                // attached to cmd_SU while CommandText is replaced
                                                // by each of the DELETE, UPDATE, INSERT and final
                                                // DELETE statements, and every one of them refers to
                                                // it.
                                                cmd_SU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // This branch's staging rows are cleared first.
                                                // Without this, the UPDATE and INSERT below could
                                                // pick up rows left behind by an earlier tick that
                                                // failed partway through.
                                                cmd_SU.CommandText = "DELETE FROM Z_Temp_TelephoneDirectory WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                cmd_SU.ExecuteNonQuery();

                                                // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TelephoneDirectory'
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(cn_SU))
                                                {
                                                    try
                                                    {
                                                        // SqlBulkCopy.BulkCopyTimeout is measured in
                                                        // seconds.
                                                        sbc.BulkCopyTimeout = 60000;
                                                        sbc.DestinationTableName = "Z_Temp_TelephoneDirectory";
                                                        // No column mappings are set, so SqlBulkCopy matches
                                                        // the DataTable's columns to
                                                        // Z_Temp_TelephoneDirectory by position. The column
                                                        // order of the SELECT above must therefore match the
                                                        // staging table.
                                                        sbc.WriteToServer(ds_Serv.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is logged as stage "1" and
                                                        // processing goes on. The staging table was just
                                                        // emptied for this branch, so the UPDATE and INSERT
                                                        // then affect 0 rows, ctExcecute stays 0, and the
                                                        // row is left unsent for a later tick.
                                                        cn.write_Log("TelephoneDirectory", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }

                                                // UPDATE EXIST DATA
                                                cmd_SU.CommandTimeout = 60;
                                                // strTelephoneDirectory2 provides the SET
                                                // assignments. Rows are matched on TDId and
                                                // BranchId, so a row that already exists on the
                                                // server is overwritten with the staged values.
                                                // Example: if TDId 7 of this branch is already on
                                                // the server, this statement affects 1 row.
                                                strSQL = "UPDATE d1 SET " + strTelephoneDirectory2 + " FROM TelephoneDirectory d1 INNER JOIN Z_Temp_TelephoneDirectory d2 ON d1.TDId=d2.TDId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd_SU.CommandText = strSQL;
                                                // ExecuteNonQuery returns the number of rows
                                                // affected, and that number is added to ctExcecute.
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // INSERT NOT EXIST DATA
                                                strSQL = " INSERT INTO TelephoneDirectory (" + strTelephoneDirectory1 + ")";
                                                // The staged row is inserted only when no server row
                                                // has the same TDId and BranchId. With a single
                                                // staged row, one of the two statements picks it up:
                                                // an existing row gives UPDATE 1 plus INSERT 0, and
                                                // a new row gives UPDATE 0 plus INSERT 1. Either way
                                                // ctExcecute ends at 1.
                                                strSQL = strSQL + " SELECT " + strTelephoneDirectory1;
                                                strSQL = strSQL + " FROM Z_Temp_TelephoneDirectory tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TDId,BranchId FROM TelephoneDirectory tbl WHERE tbl.TDId=tb.TDId AND tbl.BranchId=tb.BranchId)";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the server
                                                // now that the real table holds the data. The
                                                // leading semicolon only separates statements.
                                                strSQL = " ;DELETE FROM Z_Temp_TelephoneDirectory WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                cmd_SU.CommandText = strSQL;
                                                cmd_SU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure anywhere in the server block (opening
                                                // the connection, either DELETE, the UPDATE or the
                                                // INSERT) is logged as stage "2" and not rethrown.
                                                // ctExcecute keeps whatever had been counted before
                                                // the failure.
                                                cn.write_Log("TelephoneDirectory", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_SU.Close();
                                            }
                                        }
                                    }

                                    // This check decides whether the local row gets marked. With
                                    // one row read, the server statements must have affected at
                                    // least 1 row. Example: UPDATE 0 plus INSERT 1 gives 1 >= 1,
                                    // so the row is marked. A failed server connection gives 0 >=
                                    // 1, which is false, so ServerUpdate1 stays 0 and the same row
                                    // is read again on the next tick.
                                    if (ctExcecute >= ds_Serv.Tables[0].Rows.Count)
                                    {
                                        // Back on the local database. The row just sent is staged
                                        // in the local Z_Temp_TelephoneDirectory so that the
                                        // marking UPDATE can find it through a join.
                                        using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd_MD = new SqlCommand("", cn_MD))
                                            {
                                                try
                                                {
                                                    cn_MD.Open();
                                                    // The parameter is reused across statements in the
                                                    // same way as on the server command.
                                                    cmd_MD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Emptying this branch's local staging rows first
                                                    // means the join below sees only the row sent in
                                                    // this tick, plus any rows other branches may hold.
                                                    cmd_MD.CommandText = "DELETE FROM Z_Temp_TelephoneDirectory WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                    cmd_MD.ExecuteNonQuery();

                                                    // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TelephoneDirectory'
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn_MD))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_TelephoneDirectory";
                                                            // Copies the same DataTable that was sent to the
                                                            // server, so the local staging table holds exactly
                                                            // the keys that were uploaded.
                                                            sbc.WriteToServer(ds_Serv.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // A failed local bulk copy is logged as stage "3".
                                                            // The marking UPDATE still runs afterwards, joining
                                                            // against whatever the local staging table then
                                                            // holds.
                                                            cn.write_Log("TelephoneDirectory", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }

                                                    // UPDATE Server TO 1
                                                    cmd_MD.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows whose TDId and
                                                    // BranchId match a staged row, which takes the row
                                                    // out of the unsent SELECT for later ticks. The
                                                    // appended DELETE clears the staging rows in the
                                                    // same round trip. This command's timeout was set to
                                                    // 60000 seconds, while the server command uses 60.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TelephoneDirectory d1 INNER JOIN Z_Temp_TelephoneDirectory d2 ON d1.TDId=d2.TDId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_TelephoneDirectory WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                    cmd_MD.CommandText = strSQL;
                                                    cmd_MD.ExecuteNonQuery();
                                                }
                                                catch (Exception ex1)
                                                {
                                                    // A failure here is logged as stage "4" and leaves
                                                    // the row unsent even though the server already has
                                                    // it. The next tick sends it again, and the server
                                                    // UPDATE takes the repeat because the row now
                                                    // matches on TDId and BranchId, so no duplicate is
                                                    // inserted.
                                                    cn.write_Log("TelephoneDirectory", "4", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_MD.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;
                // Switches the timer back on after a normal run. The catch block below does the
                // same after a failure.
                tmrTelephoneDirectory.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5" covers failures the inner blocks did not catch, such as opening the
                // local connection or running the SELECT for the unsent row.
                cn.write_Log("TelephoneDirectory", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTelephoneDirectory.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'TypeNames'. The first cell of the first result set goes
        /// into strTypeNames1, the column list tmrTypeNames_Tick uses in its SELECT and INSERT. The
        /// first cell of the second result set goes into strTypeNames2, the SET list for its
        /// UPDATE. The fields are assigned only when the procedure returns at least one table;
        /// otherwise they keep their earlier values.
        /// </summary>
        private void tmrTypeNames_Get()
        {
            using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd_MD = new SqlCommand())
                {
                    using (SqlDataAdapter da_MD = new SqlDataAdapter())
                    {
                        using (DataSet ds_MD = new DataSet())
                        {
                            // The table name is passed to the procedure as a string literal inside
                            // the EXEC text.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'TypeNames'";
                            if (cn_MD.State == ConnectionState.Open) cn_MD.Close();
                            cn_MD.Open();
                            cmd_MD.CommandText = strSQL;
                            cmd_MD.Connection = cn_MD;
                            da_MD.SelectCommand = cmd_MD;
                            // Fill loads each result set the procedure returns into its own
                            // DataTable, in order. That is why Tables[0] and Tables[1] hold the
                            // two strings.
                            da_MD.Fill(ds_MD);
                            // The connection is closed once the result sets are loaded; the
                            // strings are read from the in-memory DataSet.
                            cn_MD.Close();
                            if (ds_MD.Tables.Count > 0)
                            {
                                // Takes row 0, column 0 of the first table, which is the column
                                // list used for SELECT and INSERT.
                                strTypeNames1 = ds_MD.Tables[0].Rows[0][0].ToString();
                                // Takes row 0, column 0 of the second table, which is the SET list
                                // used for UPDATE.
                                strTypeNames2 = ds_MD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        // ================= For TypeNamesIUD ==============================================================================================================
        private void tmrTypeNames_Tick(object sender, System.EventArgs e)
        {
            // Handler for tmrTypeNames. It follows the same read, upload and mark sequence as the
            // TelephoneDirectory tick, but works on TypeNames and Z_Temp_TypeNames, keys rows on
            // TNId with BranchId, and logs under "TypeNames" with the same stage codes 1 to 5.
            try
            {
                // Turning the timer off prevents overlapping ticks on this table until the run
                // finishes.
                tmrTypeNames.Enabled = false;
                int ctExcecute = 0; String strSQL = "";
                using (SqlConnection cn_Local = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd_Serv = new SqlCommand())
                    {
                        using (SqlDataAdapter da_Serv = new SqlDataAdapter())
                        {
                            using (DataSet ds_Serv = new DataSet())
                            {
                                // Takes the unsent TypeNames row with the lowest TNId for this
                                // branch. For example, with TNId 3 and 4 unsent, 3 is sent first.
                                // strTypeNames1 has to be loaded by tmrTypeNames_Get before this
                                // text is valid SQL.
                                strSQL = "SELECT TOP 1 " + strTypeNames1 + " FROM TypeNames WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TNId";
                                if (cn_Local.State == ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();

                                cmd_Serv.CommandText = strSQL;
                                cmd_Serv.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd_Serv.Connection = cn_Local;
                                da_Serv.SelectCommand = cmd_Serv;
                                da_Serv.Fill(ds_Serv);
                                // The local connection is released before the server connection is
                                // opened.
                                cn_Local.Close();

                                // With no unsent TypeNames row for the branch, the tick does
                                // nothing except turn the timer back on.
                                if (ds_Serv.Tables.Count > 0 && ds_Serv.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn_SU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd_SU = new SqlCommand("", cn_SU))
                                        {
                                            try
                                            {
                                                cn_SU.Open();
                                                // The single @BranchId parameter serves every
                                                // statement that cmd_SU runs in this block.
                                                cmd_SU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows left
                                                // behind by any earlier interrupted tick.
                                                cmd_SU.CommandText = "DELETE FROM Z_Temp_TypeNames WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                cmd_SU.ExecuteNonQuery();

                                                // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TypeNames'
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(cn_SU))
                                                {
                                                    try
                                                    {
                                                        sbc.BulkCopyTimeout = 60000;
                                                        sbc.DestinationTableName = "Z_Temp_TypeNames";
                                                        // Columns are matched by position, so strTypeNames1
                                                        // and Z_Temp_TypeNames must have the same column
                                                        // order.
                                                        sbc.WriteToServer(ds_Serv.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // After a logged bulk copy failure, the UPDATE and
                                                        // INSERT find no staged rows for this branch, so
                                                        // ctExcecute stays 0 and the row waits for a later
                                                        // tick.
                                                        cn.write_Log("TypeNames", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }

                                                // UPDATE EXIST DATA
                                                cmd_SU.CommandTimeout = 60;
                                                // Overwrites an existing server row with the same
                                                // TNId and BranchId using the assignments in
                                                // strTypeNames2. The number of rows affected goes
                                                // into the count below.
                                                strSQL = "UPDATE d1 SET " + strTypeNames2 + " FROM TypeNames d1 INNER JOIN Z_Temp_TypeNames d2 ON d1.TNId=d2.TNId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // INSERT NOT EXIST DATA
                                                strSQL = " INSERT INTO TypeNames (" + strTypeNames1 + ")";
                                                // Adds the staged row only if the server has no row
                                                // with that TNId and BranchId. For one staged row,
                                                // the UPDATE and the INSERT between them normally
                                                // bring ctExcecute to 1.
                                                strSQL = strSQL + " SELECT " + strTypeNames1;
                                                strSQL = strSQL + " FROM Z_Temp_TypeNames tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TNId,BranchId FROM TypeNames tbl WHERE tbl.TNId=tb.TNId AND tbl.BranchId=tb.BranchId)";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // Removes the staged rows from the server once they
                                                // have been applied.
                                                strSQL = " ;DELETE FROM Z_Temp_TypeNames WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                cmd_SU.CommandText = strSQL;
                                                cmd_SU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Server-side failures are logged as stage "2" and
                                                // not rethrown; the count check below then decides
                                                // whether to mark the row.
                                                cn.write_Log("TypeNames", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_SU.Close();
                                            }
                                        }
                                    }

                                    // Marks the row locally only if the server work affected at
                                    // least as many rows as were read. With one row, 1 >= 1 marks
                                    // it and 0 >= 1 leaves it unsent for a retry.
                                    if (ctExcecute >= ds_Serv.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd_MD = new SqlCommand("", cn_MD))
                                            {
                                                try
                                                {
                                                    // Opens the local database again, separately from
                                                    // the connection used to read the row.
                                                    cn_MD.Open();
                                                    cmd_MD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties this branch's local staging rows so the
                                                    // marking join only picks up this tick's row and not
                                                    // leftovers.
                                                    cmd_MD.CommandText = "DELETE FROM Z_Temp_TypeNames WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                    cmd_MD.ExecuteNonQuery();

                                                    // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TypeNames'
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn_MD))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_TypeNames";
                                                            // Stages the same single TypeNames row locally so
                                                            // the UPDATE below can find it by TNId and BranchId.
                                                            sbc.WriteToServer(ds_Serv.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            cn.write_Log("TypeNames", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }

                                                    // UPDATE Server TO 1
                                                    cmd_MD.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 through a join on TNId and
                                                    // BranchId, then clears the local staging rows in
                                                    // the same batch. Once marked, the row is no longer
                                                    // returned by the SELECT at the top of the tick.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TypeNames d1 INNER JOIN Z_Temp_TypeNames d2 ON d1.TNId=d2.TNId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_TypeNames WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                    cmd_MD.CommandText = strSQL;
                                                    cmd_MD.ExecuteNonQuery();
                                                }
                                                catch (Exception ex1)
                                                {
                                                    // If marking fails, the row is sent again on a later
                                                    // tick, and the server UPDATE path absorbs the
                                                    // repeat.
                                                    cn.write_Log("TypeNames", "4", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_MD.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;
                // Turns the timer back on after a normal run.
                tmrTypeNames.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches errors from the local read, including the case where the column list has
                // not yet been loaded into strTypeNames1, and still turns the timer back on.
                cn.write_Log("TypeNames", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTypeNames.Enabled = true;
            }
        }
        /// <summary>
        /// Same procedure call as tmrTypeNames_Get, but with 'TypeNames1'. It fills strTypeNames11
        /// with the column list and strTypeNames12 with the SET list that tmrTypeNames1_Tick uses.
        /// </summary>
        private void tmrTypeNames1_Get()
        {
            using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd_MD = new SqlCommand())
                {
                    using (SqlDataAdapter da_MD = new SqlDataAdapter())
                    {
                        using (DataSet ds_MD = new DataSet())
                        {
                            // Only the literal table name passed to Set_XMLdata1_TypeIUD differs
                            // from the other _Get methods.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'TypeNames1'";
                            if (cn_MD.State == ConnectionState.Open) cn_MD.Close();
                            cn_MD.Open();
                            cmd_MD.CommandText = strSQL;
                            cmd_MD.Connection = cn_MD;
                            da_MD.SelectCommand = cmd_MD;
                            // Each result set becomes one DataTable in ds_MD, in the order the
                            // procedure returns them.
                            da_MD.Fill(ds_MD);
                            cn_MD.Close();
                            if (ds_MD.Tables.Count > 0)
                            {
                                // Row 0, column 0 of the first result set becomes the column list
                                // for SELECT and INSERT on TypeNames1.
                                strTypeNames11 = ds_MD.Tables[0].Rows[0][0].ToString();
                                // Row 0, column 0 of the second result set becomes the SET list
                                // for the TypeNames1 UPDATE.
                                strTypeNames12 = ds_MD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        // ================= For TypeNames1IUD ==============================================================================================================
        private void tmrTypeNames1_Tick(object sender, System.EventArgs e)
        {
            // Handler for tmrTypeNames1. It runs the same one-row sync for TypeNames1 through
            // Z_Temp_TypeNames1, keys rows on TNId with BranchId, and logs under "TypeNames1".
            try
            {
                // The timer stays off until this tick has finished both the server work and the
                // local marking.
                tmrTypeNames1.Enabled = false;
                int ctExcecute = 0; String strSQL = "";
                using (SqlConnection cn_Local = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd_Serv = new SqlCommand())
                    {
                        using (SqlDataAdapter da_Serv = new SqlDataAdapter())
                        {
                            using (DataSet ds_Serv = new DataSet())
                            {
                                // Reads the unsent TypeNames1 row with the lowest TNId for this
                                // branch, using the column list in strTypeNames11.
                                strSQL = "SELECT TOP 1 " + strTypeNames11 + " FROM TypeNames1 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TNId";
                                if (cn_Local.State == ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();

                                cmd_Serv.CommandText = strSQL;
                                cmd_Serv.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd_Serv.Connection = cn_Local;
                                da_Serv.SelectCommand = cmd_Serv;
                                da_Serv.Fill(ds_Serv);
                                // The local connection is closed before any server work starts.
                                cn_Local.Close();

                                // Server work happens only when an unsent row was found.
                                if (ds_Serv.Tables.Count > 0 && ds_Serv.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn_SU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd_SU = new SqlCommand("", cn_SU))
                                        {
                                            try
                                            {
                                                cn_SU.Open();
                                                // The parameter is added once and reused by each
                                                // CommandText placed on cmd_SU below.
                                                cmd_SU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's leftover staging rows on the
                                                // server so that only the current row gets applied.
                                                cmd_SU.CommandText = "DELETE FROM Z_Temp_TypeNames1 WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                cmd_SU.ExecuteNonQuery();

                                                // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TypeNames1'
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(cn_SU))
                                                {
                                                    try
                                                    {
                                                        sbc.BulkCopyTimeout = 60000;
                                                        sbc.DestinationTableName = "Z_Temp_TypeNames1";
                                                        // The bulk copy maps by column position into
                                                        // Z_Temp_TypeNames1.
                                                        sbc.WriteToServer(ds_Serv.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as stage "1". The following statements then
                                                        // find nothing staged for this branch and leave
                                                        // ctExcecute at 0.
                                                        cn.write_Log("TypeNames1", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }

                                                // UPDATE EXIST DATA
                                                cmd_SU.CommandTimeout = 60;
                                                // Updates an existing server row that matches on
                                                // TNId and BranchId, using the assignments in
                                                // strTypeNames12.
                                                strSQL = "UPDATE d1 SET " + strTypeNames12 + " FROM TypeNames1 d1 INNER JOIN Z_Temp_TypeNames1 d2 ON d1.TNId=d2.TNId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // INSERT NOT EXIST DATA
                                                strSQL = " INSERT INTO TypeNames1 (" + strTypeNames11 + ")";
                                                // Inserts the staged row when no server row has its
                                                // TNId and BranchId, so a row not seen before adds 1
                                                // to ctExcecute here instead of in the UPDATE.
                                                strSQL = strSQL + " SELECT " + strTypeNames11;
                                                strSQL = strSQL + " FROM Z_Temp_TypeNames1 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TNId,BranchId FROM TypeNames1 tbl WHERE tbl.TNId=tb.TNId AND tbl.BranchId=tb.BranchId)";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the server
                                                // after they have been applied.
                                                strSQL = " ;DELETE FROM Z_Temp_TypeNames1 WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                cmd_SU.CommandText = strSQL;
                                                cmd_SU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as stage "2". Whatever was counted before
                                                // the failure decides the marking step below.
                                                cn.write_Log("TypeNames1", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_SU.Close();
                                            }
                                        }
                                    }

                                    // Example: if the UPDATE affected 1 row before a later
                                    // failure, ctExcecute is 1 and the row is still marked,
                                    // because the server already holds its data.
                                    if (ctExcecute >= ds_Serv.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd_MD = new SqlCommand("", cn_MD))
                                            {
                                                try
                                                {
                                                    // Opens a fresh local connection for the marking
                                                    // step.
                                                    cn_MD.Open();
                                                    cmd_MD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows before the
                                                    // row is copied in again.
                                                    cmd_MD.CommandText = "DELETE FROM Z_Temp_TypeNames1 WHERE BranchId=@BranchId";  // DELETE A TEMP TABLE
                                                    cmd_MD.ExecuteNonQuery();

                                                    // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_TypeNames1'
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn_MD))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_TypeNames1";
                                                            // Puts the uploaded row's keys into the local
                                                            // staging table for the join.
                                                            sbc.WriteToServer(ds_Serv.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            cn.write_Log("TypeNames1", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }

                                                    // UPDATE Server TO 1
                                                    cmd_MD.CommandTimeout = 60000;
                                                    // Flags matching local TypeNames1 rows as sent and
                                                    // clears the staging rows in one batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TypeNames1 d1 INNER JOIN Z_Temp_TypeNames1 d2 ON d1.TNId=d2.TNId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_TypeNames1 WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                    cmd_MD.CommandText = strSQL;
                                                    cmd_MD.ExecuteNonQuery();
                                                }
                                                catch (Exception ex1)
                                                {
                                                    // Logged as stage "4". The row stays unsent and is
                                                    // uploaded again on a later tick.
                                                    cn.write_Log("TypeNames1", "4", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_MD.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;
                // Turns the timer back on after a normal run.
                tmrTypeNames1.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logged as stage "5", and the timer is turned back on so the loop keeps running.
                cn.write_Log("TypeNames1", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTypeNames1.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Unit_Master'. It fills strUnit_Master1 with the column
        /// list and strUnit_Master2 with the SET list, both read by tmrUnit_Master_Tick.
        /// </summary>
        private void tmrUnit_Master_Get()
        {
            using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd_MD = new SqlCommand())
                {
                    using (SqlDataAdapter da_MD = new SqlDataAdapter())
                    {
                        using (DataSet ds_MD = new DataSet())
                        {
                            // Asks the procedure for the Unit_Master pair of strings.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Unit_Master'";
                            if (cn_MD.State == ConnectionState.Open) cn_MD.Close();
                            cn_MD.Open();
                            cmd_MD.CommandText = strSQL;
                            cmd_MD.Connection = cn_MD;
                            da_MD.SelectCommand = cmd_MD;
                            // The procedure's two result sets arrive as Tables[0] and Tables[1].
                            da_MD.Fill(ds_MD);
                            cn_MD.Close();
                            if (ds_MD.Tables.Count > 0)
                            {
                                // The first cell of the first result set is the column list.
                                strUnit_Master1 = ds_MD.Tables[0].Rows[0][0].ToString();
                                // The first cell of the second result set is the UPDATE assignment
                                // list.
                                strUnit_Master2 = ds_MD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        // ================= For Unit_MasterIUD ===================================================================================================
        private void tmrUnit_Master_Tick(object sender, System.EventArgs e)
        {
            // Handler for tmrUnit_Master. It runs the same one-row sync for Unit_Master through
            // Z_Temp_Unit_Master, keys rows on UnitId with BranchId, and logs under "Unit_Master"
            // with stages 1 to 5.
            try
            {
                // Prevents a second Unit_Master tick from starting while this one is still
                // running.
                tmrUnit_Master.Enabled = false;
                int ctExcecute = 0; String strSQL = "";
                using (SqlConnection cn_Local = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd_Serv = new SqlCommand())
                    {
                        using (SqlDataAdapter da_Serv = new SqlDataAdapter())
                        {
                            using (DataSet ds_Serv = new DataSet())
                            {
                                // Takes the unsent Unit_Master row with the lowest UnitId for this
                                // branch. For example, with UnitId 12 and 15 unsent, 12 goes first
                                // and 15 waits until 12 has been marked.
                                strSQL = "SELECT TOP 1 " + strUnit_Master1 + " FROM Unit_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY UnitId";
                                if (cn_Local.State == ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();

                                cmd_Serv.CommandText = strSQL;
                                cmd_Serv.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd_Serv.Connection = cn_Local;
                                da_Serv.SelectCommand = cmd_Serv;
                                da_Serv.Fill(ds_Serv);
                                // The local read is complete, so the connection is released.
                                cn_Local.Close();

                                // Nothing to send when the SELECT returned no row.
                                if (ds_Serv.Tables.Count > 0 && ds_Serv.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn_SU = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd_SU = new SqlCommand("", cn_SU))
                                        {
                                            try
                                            {
                                                cn_SU.Open();
                                                // One parameter serves all the server statements in
                                                // this block.
                                                cmd_SU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Ensures the staging table holds no stale rows for
                                                // this branch before the copy.
                                                cmd_SU.CommandText = "DELETE FROM Z_Temp_Unit_Master WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                cmd_SU.ExecuteNonQuery();

                                                // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_Unit_Master'
                                                using (SqlBulkCopy sbc = new SqlBulkCopy(cn_SU))
                                                {
                                                    try
                                                    {
                                                        sbc.BulkCopyTimeout = 60000;
                                                        sbc.DestinationTableName = "Z_Temp_Unit_Master";
                                                        // The single row is written to Z_Temp_Unit_Master,
                                                        // with columns matched by position.
                                                        sbc.WriteToServer(ds_Serv.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as stage "1". With nothing staged, the
                                                        // statements that follow affect 0 rows and the row
                                                        // is retried later.
                                                        cn.write_Log("Unit_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sbc.Close();
                                                    }
                                                }

                                                // UPDATE EXIST DATA
                                                cmd_SU.CommandTimeout = 60;
                                                // Applies the staged values to an existing server
                                                // Unit_Master row that matches on UnitId and
                                                // BranchId.
                                                strSQL = "UPDATE d1 SET " + strUnit_Master2 + " FROM Unit_Master d1 INNER JOIN Z_Temp_Unit_Master d2 ON d1.UnitId=d2.UnitId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // INSERT NOT EXIST DATA
                                                strSQL = " INSERT INTO Unit_Master (" + strUnit_Master1 + ")";
                                                // Inserts the row only if it is absent on the
                                                // server. Example: a new UnitId 12 gives UPDATE 0
                                                // plus INSERT 1, so ctExcecute is 1.
                                                strSQL = strSQL + " SELECT " + strUnit_Master1;
                                                strSQL = strSQL + " FROM Z_Temp_Unit_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UnitId,BranchId FROM Unit_Master tbl WHERE tbl.UnitId=tb.UnitId AND tbl.BranchId=tb.BranchId)";
                                                cmd_SU.CommandText = strSQL;
                                                ctExcecute += cmd_SU.ExecuteNonQuery();

                                                // Clears the server staging rows for this branch.
                                                strSQL = " ;DELETE FROM Z_Temp_Unit_Master WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                cmd_SU.CommandText = strSQL;
                                                cmd_SU.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Server failures are logged as stage "2" without
                                                // stopping the tick.
                                                cn.write_Log("Unit_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_SU.Close();
                                            }
                                        }
                                    }

                                    // The row is marked locally only if the server statements
                                    // affected at least one row per row read.
                                    if (ctExcecute >= ds_Serv.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd_MD = new SqlCommand("", cn_MD))
                                            {
                                                try
                                                {
                                                    // Local connection used for the marking step.
                                                    cn_MD.Open();
                                                    cmd_MD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows before the
                                                    // sent row is staged again.
                                                    cmd_MD.CommandText = "DELETE FROM Z_Temp_Unit_Master WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                    cmd_MD.ExecuteNonQuery();

                                                    // COPY DATASET TABLE TO TEMP TABLE 'Z_Temp_Unit_Master'
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn_MD))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_Unit_Master";
                                                            // Stages the sent row locally so the UPDATE can join
                                                            // to it on UnitId and BranchId.
                                                            sbc.WriteToServer(ds_Serv.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            cn.write_Log("Unit_Master", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }

                                                    // UPDATE Server TO 1
                                                    cmd_MD.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local
                                                    // Unit_Master row and clears the staging rows in the
                                                    // same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM Unit_Master d1 INNER JOIN Z_Temp_Unit_Master d2 ON d1.UnitId=d2.UnitId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_Unit_Master WHERE BranchId=@BranchId";   // DELETE A TEMP TABLE
                                                    cmd_MD.CommandText = strSQL;
                                                    cmd_MD.ExecuteNonQuery();
                                                }
                                                catch (Exception ex1)
                                                {
                                                    // If marking fails, the row is sent again on a later
                                                    // tick, and the server UPDATE path takes the repeat.
                                                    cn.write_Log("Unit_Master", "4", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_MD.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;
                // Turns the timer back on after a normal run.
                tmrUnit_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5" failures also turn the timer back on, so Unit_Master sync resumes on
                // the next interval.
                cn.write_Log("Unit_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrUnit_Master.Enabled = true;
            }
        }
        #endregion

        #region For UpdateLogMaster Updation
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UpdateLogMaster' and stores the first cells of its two
        /// result sets in strUpdateLogMaster1 and strUpdateLogMaster2. The fields are assigned only
        /// when at least one table comes back.
        /// </summary>
        private void tmrUpdateLogMaster_Get()
        {
            using (SqlConnection cn_MD = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd_MD = new SqlCommand())
                {
                    using (SqlDataAdapter da_MD = new SqlDataAdapter())
                    {
                        using (DataSet ds_MD = new DataSet())
                        {
                            // Requests the UpdateLogMaster strings from the procedure.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'UpdateLogMaster'";
                            if (cn_MD.State == ConnectionState.Open) cn_MD.Close();
                            cn_MD.Open();
                            cmd_MD.CommandText = strSQL;
                            cmd_MD.Connection = cn_MD;
                            da_MD.SelectCommand = cmd_MD;
                            // Fill places the procedure's result sets into ds_MD as separate
                            // tables, in order.
                            da_MD.Fill(ds_MD);
                            cn_MD.Close();
                            if (ds_MD.Tables.Count > 0)
                            {
                                // Row 0, column 0 of the first result set.
                                strUpdateLogMaster1 = ds_MD.Tables[0].Rows[0][0].ToString();
                                // Row 0, column 0 of the second result set.
                                strUpdateLogMaster2 = ds_MD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}

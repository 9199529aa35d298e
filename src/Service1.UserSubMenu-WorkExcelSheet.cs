/*
 * Pushes locally changed rows of several branch tables up to an upload server, one row per timer
 * tick, and then flags each sent row as synced in the local database. Each Tick handler stops its
 * own timer and reads the lowest-id row of its table that has ServerUpdate1=0 for
 * PageBase.BranchId. It bulk-copies that row into a Z_Temp_ staging table on the server, then
 * merges it into the real table with an UPDATE followed by an insert-if-absent. If the merge
 * reports at least as many affected rows as were read, the same row goes through the local staging
 * table to set ServerUpdate1=1, so later ticks skip it. Paired string fields per table hold the
 * column list and the SET clause spliced into these statements, and the _Get methods fill them
 * from Set_XMLdata1_TypeIUD. Errors go to cn.write_Log with the table name and a step code from 1
 * to 5, and the timer is switched back on in both the normal and the failing path.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.NetworkInformation;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region UserSubMenu
        // UserSubMenu
        private void tmrUserSubMenu_Tick(Object sender, EventArgs e)
        {
            // The outer catch logs step 5 and re-enables the timer. A failure outside the inner
            // try blocks, such as reading the local row, ends this tick and leaves the row
            // unflagged for a later tick.
            try
            {
                // Turning the timer off first keeps another Tick from starting while this one is
                // still working over the network. Both the end of the try and the outer catch turn
                // it back on.
                tmrUserSubMenu.Enabled = false;

                // intRows adds up the rows touched by the server UPDATE and INSERT. It is the only
                // value used to decide whether the local row may be flagged as synced.
                int intRows = 0;
                string strSql = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objSda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // strUserSubMenu1 is spliced in as text and is also the INSERT
                                // column list below, so it must hold this table's column names
                                // before the first tick. TOP 1 with ORDER BY SubMenuId moves only
                                // the lowest-id unsynced row per tick: with unsynced ids 7 and 12,
                                // this tick sends 7 and 12 waits.
                                strSql = "SELECT TOP 1 " + this.strUserSubMenu1 + " FROM UserSubMenu WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SubMenuId";

                                if (objConn.State == ConnectionState.Open) objConn.Close();
                                objConn.Open();
                                objCmd.CommandText = strSql;
                                objCmd.Connection = objConn;
                                // Only BranchId is a parameter; the column list is part of the
                                // command text itself.
                                objCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                objSda.SelectCommand = objCmd;
                                objSda.Fill(ds);

                                objConn.Close();

                                // No row means nothing is pending for this branch, and the tick
                                // does no server work.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // This connection goes to the upload server through
                                    // getConnectionServerUpload. Reading and flagging the row both
                                    // use the local cn.getConnection instead.
                                    using (SqlConnection cnServ = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmServ = new SqlCommand("", cnServ))
                                        {
                                            try
                                            {
                                                cnServ.Open();

                                                // The parameter is added once, before the first
                                                // CommandText. SqlCommand keeps its Parameters
                                                // collection when CommandText is replaced, so every
                                                // later statement on cmServ can refer to @BranchId.
                                                cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first keeps
                                                // leftovers from an earlier interrupted tick out of
                                                // the merge below.
                                                cmServ.CommandText = "DELETE FROM Z_Temp_UserSubMenu WHERE BranchId=@BranchId";
                                                cmServ.ExecuteNonQuery();

                                                using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
                                                {
                                                    // A bulk-copy failure is logged as step 1 and not
                                                    // rethrown. The staging table then has no row, so
                                                    // the UPDATE and INSERT affect nothing, intRows
                                                    // stays 0, and the local row is not flagged.
                                                    try
                                                    {
                                                        sqlBC.BulkCopyTimeout = 60000;
                                                        sqlBC.DestinationTableName = "Z_Temp_UserSubMenu";
                                                        // With no ColumnMappings set, SqlBulkCopy matches
                                                        // columns by ordinal position, so the column order
                                                        // from strUserSubMenu1 has to line up with
                                                        // Z_Temp_UserSubMenu.
                                                        sqlBC.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (System.Exception exp)
                                                    {
                                                        cn.write_Log("UserSubMenu", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sqlBC.Close();
                                                    }
                                                }

                                                cmServ.CommandTimeout = 60;

                                                // Update existing records
                                                strSql = "UPDATE d1 SET " + this.strUserSubMenu2 + " FROM UserSubMenu d1 INNER JOIN Z_Temp_UserSubMenu d2 ON d1.SubMenuId=d2.SubMenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                // strUserSubMenu2 is spliced in right after SET,
                                                // with d1 as the real table and d2 as the staging
                                                // table. The join on SubMenuId and BranchId limits
                                                // the update to keys the server already has.
                                                cmServ.CommandText = strSql;
                                                // ExecuteNonQuery returns the number of affected
                                                // rows, and that count is added to intRows.
                                                intRows += cmServ.ExecuteNonQuery();

                                                // Insert new records
                                                strSql = " INSERT INTO UserSubMenu (" + this.strUserSubMenu1 + ")";
                                                strSql += " SELECT " + this.strUserSubMenu1;
                                                strSql += " FROM Z_Temp_UserSubMenu tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SubMenuId,BranchId FROM UserSubMenu tbl WHERE tbl.SubMenuId=tb.SubMenuId AND tbl.BranchId=tb.BranchId)";
                                                cmServ.CommandText = strSql;
                                                // NOT EXISTS on SubMenuId and BranchId inserts the
                                                // staged row only when the server lacks that key, so
                                                // one row is never both updated and inserted. For a
                                                // new key the UPDATE adds 0 and the INSERT adds 1;
                                                // for an existing key it is 1 and 0; either way
                                                // intRows ends at 1.
                                                intRows += cmServ.ExecuteNonQuery();

                                                // Delete records into temporary
                                                strSql = " ;DELETE FROM Z_Temp_UserSubMenu WHERE BranchId=@BranchId";
                                                cmServ.CommandText = strSql;
                                                // Removes this branch's staged row from the server
                                                // once the merge has run. If this step throws, the
                                                // error is logged as step 2, but intRows already
                                                // holds the merge counts.
                                                cmServ.ExecuteNonQuery();
                                            }
                                            catch (System.Exception exp)
                                            {
                                                // Step 2 covers a failed open or any merge
                                                // statement. Whatever intRows reached before the
                                                // error still decides the flagging below.
                                                cn.write_Log("UserSubMenu", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnServ.Close();
                                            }
                                        }
                                    }

                                    // Flags the row only when the server's affected count is at
                                    // least the number of rows read. With TOP 1, Rows.Count is 1,
                                    // so intRows of 1 passes, while 0 keeps ServerUpdate1=0 and
                                    // the row is sent again next tick.
                                    if (intRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // This block runs against the local database and uses its
                                        // own Z_Temp_UserSubMenu as the list of keys to flag.
                                        using (SqlConnection cnServ = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmServ = new SqlCommand("", cnServ))
                                            {
                                                try
                                                {
                                                    cnServ.Open();

                                                    cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The same per-branch clearing as on the server, so
                                                    // the flag join sees only the row sent in this tick.
                                                    cmServ.CommandText = "DELETE FROM Z_Temp_UserSubMenu WHERE BranchId=@BranchId";
                                                    cmServ.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
                                                    {
                                                        try
                                                        {
                                                            sqlBC.BulkCopyTimeout = 60000;
                                                            sqlBC.DestinationTableName = "Z_Temp_UserSubMenu";
                                                            // The rows copied are the DataTable read at the
                                                            // start of the tick, not a fresh read, so the flag
                                                            // lands on exactly the keys that were sent.
                                                            sqlBC.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (System.Exception exp)
                                                        {
                                                            // If this copy fails (step 3), the local staging
                                                            // table stays empty, the flag update matches
                                                            // nothing, and the row is resent on a later tick.
                                                            cn.write_Log("UserSubMenu", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBC.Close();
                                                        }
                                                    }

                                                    cmServ.CommandTimeout = 60000;
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM UserSubMenu d1 INNER JOIN Z_Temp_UserSubMenu d2 ON d1.SubMenuId=d2.SubMenuId AND d1.BranchId=d2.BranchId;";
                                                    strSql += " ;DELETE FROM Z_Temp_UserSubMenu WHERE BranchId=@BranchId";
                                                    // The flag UPDATE and the staging cleanup go out as
                                                    // one batch in a single ExecuteNonQuery. Any local
                                                    // row whose SubMenuId and BranchId match the staged
                                                    // key gets ServerUpdate1=1 and drops out of the next
                                                    // SELECT.
                                                    cmServ.CommandText = strSql;
                                                    cmServ.ExecuteNonQuery();
                                                }
                                                catch (System.Exception exp)
                                                {
                                                    // If flagging fails (step 4), the server already has
                                                    // the row. The next tick sends it again, and the
                                                    // UPDATE path applies it instead of inserting a
                                                    // second copy.
                                                    cn.write_Log("UserSubMenu", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnServ.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSql = null;
                // Re-enabling only after all the work is done means the next interval starts from
                // the end of this tick.
                tmrUserSubMenu.Enabled = true;
            }
            catch (System.Exception exp)
            {
                cn.write_Log("UserSubMenu", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrUserSubMenu.Enabled = true;
            }
        }
        #endregion

        #region UserSubSubMenu

        /// <summary>
        /// Fills strUserSubSubMenu1 from the first cell of the procedure's first result set and
        /// strUserSubSubMenu2 from the first cell of its second. The tick uses them as the column
        /// list and the SET clause. There is no catch here, so a failed open or query propagates to
        /// the caller. Only Tables.Count is checked, so the procedure has to return two tables with
        /// at least one row each.
        /// </summary>
        private void tmrUserSubSubMenu_Get()
        {
            using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a literal inside the EXEC text, which picks the
                            // fragments the procedure returns.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'UserSubSubMenu'";

                            if (objConn.State == ConnectionState.Open) objConn.Close();
                            objConn.Open();
                            objCmd.CommandText = strSql;
                            objCmd.Connection = objConn;

                            objSda.SelectCommand = objCmd;
                            objSda.Fill(ds);

                            objConn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // ToString on the first cell stores the fragment as plain text,
                                // and the tick splices it into SQL without further checks.
                                strUserSubSubMenu1 = ds.Tables[0].Rows[0][0].ToString();
                                strUserSubSubMenu2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        // UserSubSubMenu
        private void tmrUserSubSubMenu_Tick(Object sender, EventArgs e)
        {
            // Step 5 is logged for anything the inner try blocks do not catch, and the timer is
            // re-enabled in that path too.
            try
            {
                // Stops re-entry while this tick runs; both exits of the try turn the timer back
                // on.
                tmrUserSubSubMenu.Enabled = false;

                int intRows = 0;
                string strSql = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objSda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest unsynced SubSubMenuId for this branch; only
                                // that one row moves in this tick.
                                strSql = "SELECT TOP 1 " + this.strUserSubSubMenu1 + " FROM UserSubSubMenu WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SubSubMenuId";

                                if (objConn.State == ConnectionState.Open) objConn.Close();
                                objConn.Open();
                                objCmd.CommandText = strSql;
                                objCmd.Connection = objConn;
                                objCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                objSda.SelectCommand = objCmd;
                                objSda.Fill(ds);

                                objConn.Close();

								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									using (SqlConnection cnServ = new SqlConnection(cn.getConnectionServerUpload()))
									{
										using (SqlCommand cmServ = new SqlCommand("", cnServ))
										{
											try
											{
												cnServ.Open();

												// Added once before any CommandText, and every later
												// statement on cmServ reuses it.
												cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmServ.CommandText = "DELETE FROM Z_Temp_UserSubSubMenu WHERE BranchId=@BranchId";
												// Clears this branch's staged rows so only the row
												// read now takes part in the merge.
												cmServ.ExecuteNonQuery();

												using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
												{
													try
													{
														sqlBC.BulkCopyTimeout = 60000;
														sqlBC.DestinationTableName = "Z_Temp_UserSubSubMenu";
														sqlBC.WriteToServer(ds.Tables[0]);
													}
													catch (System.Exception exp)
													{
														// After a logged step-1 failure the staging table is
														// empty, so both merge counts are 0 and the row
														// stays unflagged.
														cn.write_Log("UserSubSubMenu", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
													}
													finally
													{
														sqlBC.Close();
													}
												}

												cmServ.CommandTimeout = 60;

												// Update existing records
												strSql = "UPDATE d1 SET " + this.strUserSubSubMenu2 + " FROM UserSubSubMenu d1 INNER JOIN Z_Temp_UserSubSubMenu d2 ON d1.SubSubMenuId=d2.SubSubMenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
												cmServ.CommandText = strSql;
												intRows += cmServ.ExecuteNonQuery();

												// Insert new records
												strSql = " INSERT INTO UserSubSubMenu (" + this.strUserSubSubMenu1 + ")";
												strSql += " SELECT " + this.strUserSubSubMenu1;
												strSql += " FROM Z_Temp_UserSubSubMenu tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SubSubMenuId,BranchId FROM UserSubSubMenu tbl WHERE tbl.SubSubMenuId=tb.SubSubMenuId AND tbl.BranchId=tb.BranchId)";
												cmServ.CommandText = strSql;
												// The insert-if-absent on SubSubMenuId and BranchId
												// means one sent row adds exactly 1 to intRows,
												// whether it was updated or inserted.
												intRows += cmServ.ExecuteNonQuery();

												// Delete records into temporary
												strSql = " ;DELETE FROM Z_Temp_UserSubSubMenu WHERE BranchId=@BranchId";
												cmServ.CommandText = strSql;
												// Removes the staged row from the server; a failure
												// here is logged as step 2 after the counts are
												// already taken.
												cmServ.ExecuteNonQuery();
											}
											catch (System.Exception exp)
											{
												cn.write_Log("UserSubSubMenu", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
											}
											finally
											{
												cnServ.Close();
											}
										}
									}

									// With one row read, the local flag is set only if the server
									// counted at least one affected row.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										// Switches to the local database to flag the row that was
										// sent.
										using (SqlConnection cnServ = new SqlConnection(cn.getConnection()))
										{
											using (SqlCommand cmServ = new SqlCommand("", cnServ))
											{
												try
												{
													cnServ.Open();

													cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
													cmServ.CommandText = "DELETE FROM Z_Temp_UserSubSubMenu WHERE BranchId=@BranchId";
													cmServ.ExecuteNonQuery();

													using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
													{
														try
														{
															sqlBC.BulkCopyTimeout = 60000;
															sqlBC.DestinationTableName = "Z_Temp_UserSubSubMenu";
															// Copies the same DataTable that went to the server,
															// so the flag targets the sent key.
															sqlBC.WriteToServer(ds.Tables[0]);
														}
														catch (System.Exception exp)
														{
															cn.write_Log("UserSubSubMenu", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
														}
														finally
														{
															sqlBC.Close();
														}
													}

													cmServ.CommandTimeout = 60000;
													strSql = "UPDATE d1 SET ServerUpdate1=1 FROM UserSubSubMenu d1 INNER JOIN Z_Temp_UserSubSubMenu d2 ON d1.SubSubMenuId=d2.SubSubMenuId AND d1.BranchId=d2.BranchId;";
													strSql += " ;DELETE FROM Z_Temp_UserSubSubMenu WHERE BranchId=@BranchId";
													cmServ.CommandText = strSql;
													// The flag update and the local staging cleanup run
													// as one batch.
													cmServ.ExecuteNonQuery();
												}
												catch (System.Exception exp)
												{
													// If flagging fails, the row is sent again and goes
													// through the server UPDATE path.
													cn.write_Log("UserSubSubMenu", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
												}
												finally
												{
													cnServ.Close();
												}
											}
										}
									}
								}
							}
						}
					}
				}
				strSql = null;
                // The next interval starts only after the tick has finished.
                tmrUserSubSubMenu.Enabled = true;
            }
            catch (System.Exception exp)
            {
                cn.write_Log("UserSubSubMenu", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrUserSubSubMenu.Enabled = true;
            }
        }
        #endregion

        #region UserTypeNames

        /// <summary>
        /// Loads the UserTypeNames column list into strUserTypeNames1 and its SET clause into
        /// strUserTypeNames2 from the procedure's first two result sets. It has no catch of its
        /// own, so errors reach the caller.
        /// </summary>
        private void tmrUserTypeNames_Get()
        {
            using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'UserTypeNames'";

                            if (objConn.State == ConnectionState.Open) objConn.Close();
                            objConn.Open();
                            objCmd.CommandText = strSql;
                            objCmd.Connection = objConn;

                            objSda.SelectCommand = objCmd;
                            objSda.Fill(ds);

                            objConn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Each fragment is the first cell of its result set, stored as
                                // text for splicing into the tick's SQL.
                                strUserTypeNames1 = ds.Tables[0].Rows[0][0].ToString();
                                strUserTypeNames2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        // UserTypeNames
        private void tmrUserTypeNames_Tick(Object sender, EventArgs e)
        {
            // The outer catch logs step 5 and re-enables the timer.
            try
            {
                // Holds off further ticks until this one finishes.
                tmrUserTypeNames.Enabled = false;

                int intRows = 0;
                string strSql = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objSda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Keyed by UtnId: each tick sends one unsynced row of this branch,
                                // the lowest id first.
                                strSql = "SELECT TOP 1 " + this.strUserTypeNames1 + " FROM UserTypeNames WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY UtnId";

                                if (objConn.State == ConnectionState.Open) objConn.Close();
                                objConn.Open();
                                objCmd.CommandText = strSql;
                                objCmd.Connection = objConn;
                                objCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                objSda.SelectCommand = objCmd;
                                objSda.Fill(ds);

                                objConn.Close();

								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									using (SqlConnection cnServ = new SqlConnection(cn.getConnectionServerUpload()))
									{
										using (SqlCommand cmServ = new SqlCommand("", cnServ))
										{
											try
											{
												cnServ.Open();

												// Shared by the delete, merge and cleanup statements
												// that follow on cmServ.
												cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmServ.CommandText = "DELETE FROM Z_Temp_UserTypeNames WHERE BranchId=@BranchId";
												cmServ.ExecuteNonQuery();

												using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
												{
													try
													{
														sqlBC.BulkCopyTimeout = 60000;
														sqlBC.DestinationTableName = "Z_Temp_UserTypeNames";
														// Column order must match Z_Temp_UserTypeNames,
														// since no column mappings are set.
														sqlBC.WriteToServer(ds.Tables[0]);
													}
													catch (System.Exception exp)
													{
														// A logged bulk-copy failure leaves nothing staged,
														// so intRows stays 0.
														cn.write_Log("UserTypeNames", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
													}
													finally
													{
														sqlBC.Close();
													}
												}

												cmServ.CommandTimeout = 60;

												// Update existing records
												strSql = "UPDATE d1 SET " + this.strUserTypeNames2 + " FROM UserTypeNames d1 INNER JOIN Z_Temp_UserTypeNames d2 ON d1.UtnId=d2.UtnId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
												cmServ.CommandText = strSql;
												// The affected count of the update on existing UtnId
												// keys is added to intRows.
												intRows += cmServ.ExecuteNonQuery();

												// Insert new records
												strSql = " INSERT INTO UserTypeNames (" + this.strUserTypeNames1 + ")";
												strSql += " SELECT " + this.strUserTypeNames1;
												strSql += " FROM Z_Temp_UserTypeNames tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UtnId,BranchId FROM UserTypeNames tbl WHERE tbl.UtnId=tb.UtnId AND tbl.BranchId=tb.BranchId)";
												cmServ.CommandText = strSql;
												// Inserts only keys absent on the server, so one row
												// adds 1 to intRows in either case.
												intRows += cmServ.ExecuteNonQuery();

												// Delete records into temporary
												strSql = " ;DELETE FROM Z_Temp_UserTypeNames WHERE BranchId=@BranchId";
												cmServ.CommandText = strSql;
												cmServ.ExecuteNonQuery();
											}
											catch (System.Exception exp)
											{
												cn.write_Log("UserTypeNames", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
											}
											finally
											{
												cnServ.Close();
											}
										}
									}

									// For a single row read, the row is flagged only if intRows is
									// at least 1.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										// The local flagging pass for the UtnId that was sent.
										using (SqlConnection cnServ = new SqlConnection(cn.getConnection()))
										{
											using (SqlCommand cmServ = new SqlCommand("", cnServ))
											{
												try
												{
													cnServ.Open();

													cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
													cmServ.CommandText = "DELETE FROM Z_Temp_UserTypeNames WHERE BranchId=@BranchId";
													cmServ.ExecuteNonQuery();

													using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
													{
														try
														{
															sqlBC.BulkCopyTimeout = 60000;
															sqlBC.DestinationTableName = "Z_Temp_UserTypeNames";
															// Stages the same DataTable that was sent to the
															// server.
															sqlBC.WriteToServer(ds.Tables[0]);
														}
														catch (System.Exception exp)
														{
															cn.write_Log("UserTypeNames", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
														}
														finally
														{
															sqlBC.Close();
														}
													}

													cmServ.CommandTimeout = 60000;
													strSql = "UPDATE d1 SET ServerUpdate1=1 FROM UserTypeNames d1 INNER JOIN Z_Temp_UserTypeNames d2 ON d1.UtnId=d2.UtnId AND d1.BranchId=d2.BranchId;";
													strSql += " ;DELETE FROM Z_Temp_UserTypeNames WHERE BranchId=@BranchId";
													cmServ.CommandText = strSql;
													// Sets ServerUpdate1=1 on the matching local row and
													// clears local staging in one batch.
													cmServ.ExecuteNonQuery();
												}
												catch (System.Exception exp)
												{
													cn.write_Log("UserTypeNames", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
												}
												finally
												{
													cnServ.Close();
												}
											}
										}
									}
								}
							}
						}
					}
				}
				strSql = null;
                // Restarts the timer only after the sync work is done.
                tmrUserTypeNames.Enabled = true;
            }
            catch (System.Exception exp)
            {
                // Step 5 is the outer catch for this table.
                cn.write_Log("UserTypeNames", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrUserTypeNames.Enabled = true;
            }
        }
        #endregion

        #region Waiter_Master

        /// <summary>
        /// Loads strWaiter_Master1 as the column list and strWaiter_Master2 as the SET clause from
        /// the procedure's first two result sets. There is no catch here, so failures propagate.
        /// </summary>
        private void tmrWaiter_Master_Get()
        {
            using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Waiter_Master'";

                            if (objConn.State == ConnectionState.Open) objConn.Close();
                            objConn.Open();
                            objCmd.CommandText = strSql;
                            objCmd.Connection = objConn;

                            objSda.SelectCommand = objCmd;
                            objSda.Fill(ds);

                            objConn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of each table is taken as the whole fragment.
                                strWaiter_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strWaiter_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        // Waiter_Master
        private void tmrWaiter_Master_Tick(Object sender, EventArgs e)
        {
            // Any failure outside the inner try blocks is logged as step 5 and re-enables the
            // timer.
            try
            {
                // Prevents overlapping ticks during network and database work.
                tmrWaiter_Master.Enabled = false;

                int intRows = 0;
                string strSql = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objSda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Keyed by W_id: the lowest unsynced id of this branch is the one
                                // row sent per tick.
                                strSql = "SELECT TOP 1 " + this.strWaiter_Master1 + " FROM Waiter_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY W_id";

                                if (objConn.State == ConnectionState.Open) objConn.Close();
                                objConn.Open();
                                objCmd.CommandText = strSql;
                                objCmd.Connection = objConn;
                                objCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                objSda.SelectCommand = objCmd;
                                objSda.Fill(ds);

                                objConn.Close();

								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									using (SqlConnection cnServ = new SqlConnection(cn.getConnectionServerUpload()))
									{
										using (SqlCommand cmServ = new SqlCommand("", cnServ))
										{
											try
											{
												cnServ.Open();

												// Added once and reused by every later statement on
												// this command.
												cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmServ.CommandText = "DELETE FROM Z_Temp_Waiter_Master WHERE BranchId=@BranchId";
												cmServ.ExecuteNonQuery();

												using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
												{
													try
													{
														sqlBC.BulkCopyTimeout = 60000;
														sqlBC.DestinationTableName = "Z_Temp_Waiter_Master";
														// Sends the single row read from the local database
														// into server staging.
														sqlBC.WriteToServer(ds.Tables[0]);
													}
													catch (System.Exception exp)
													{
														// After this logged failure the merge affects no
														// rows, and the row is retried on a later tick.
														cn.write_Log("Waiter_Master", "1", "***Error Found******" + exp.ToString() + "******Error Found***");
													}
													finally
													{
														sqlBC.Close();
													}
												}

												cmServ.CommandTimeout = 60;

												// Update existing records
												strSql = "UPDATE d1 SET " + this.strWaiter_Master2 + " FROM Waiter_Master d1 INNER JOIN Z_Temp_Waiter_Master d2 ON d1.W_id=d2.W_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
												cmServ.CommandText = strSql;
												// Counts rows updated on existing W_id keys.
												intRows += cmServ.ExecuteNonQuery();

												// Insert new records
												strSql = " INSERT INTO Waiter_Master (" + this.strWaiter_Master1 + ")";
												strSql += " SELECT " + this.strWaiter_Master1;
												strSql += " FROM Z_Temp_Waiter_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT W_id,BranchId FROM Waiter_Master tbl WHERE tbl.W_id=tb.W_id AND tbl.BranchId=tb.BranchId)";
												cmServ.CommandText = strSql;
												// Counts inserts of W_id keys the server lacks; an
												// update and an insert of the same key cannot both
												// happen.
												intRows += cmServ.ExecuteNonQuery();

												// Delete records into temporary
												strSql = " ;DELETE FROM Z_Temp_Waiter_Master WHERE BranchId=@BranchId";
												cmServ.CommandText = strSql;
												cmServ.ExecuteNonQuery();
											}
											catch (System.Exception exp)
											{
												cn.write_Log("Waiter_Master", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
											}
											finally
											{
												cnServ.Close();
											}
										}
									}

									// Only a positive count for the one row read lets the local
									// flag be set.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										using (SqlConnection cnServ = new SqlConnection(cn.getConnection()))
										{
											using (SqlCommand cmServ = new SqlCommand("", cnServ))
											{
												try
												{
													cnServ.Open();

													cmServ.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
													cmServ.CommandText = "DELETE FROM Z_Temp_Waiter_Master WHERE BranchId=@BranchId";
													cmServ.ExecuteNonQuery();

													using (SqlBulkCopy sqlBC = new SqlBulkCopy(cnServ))
													{
														try
														{
															sqlBC.BulkCopyTimeout = 60000;
															sqlBC.DestinationTableName = "Z_Temp_Waiter_Master";
															// Stages the same rows that were sent, so the flag
															// join matches them.
															sqlBC.WriteToServer(ds.Tables[0]);
														}
														catch (System.Exception exp)
														{
															cn.write_Log("Waiter_Master", "3", "***Error Found******" + exp.ToString() + "******Error Found***");
														}
														finally
														{
															sqlBC.Close();
														}
													}

													cmServ.CommandTimeout = 60000;
													strSql = "UPDATE d1 SET ServerUpdate1=1 FROM Waiter_Master d1 INNER JOIN Z_Temp_Waiter_Master d2 ON d1.W_id=d2.W_id AND d1.BranchId=d2.BranchId;";
													strSql += " ;DELETE FROM Z_Temp_Waiter_Master WHERE BranchId=@BranchId";
													cmServ.CommandText = strSql;
													// Marks the row as synced and clears local staging
													// in one batch.
													cmServ.ExecuteNonQuery();
												}
												catch (System.Exception exp)
												{
													cn.write_Log("Waiter_Master", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
												}
												finally
												{
													cnServ.Close();
												}
											}
										}
									}
								}
							}
						}
					}
				}
				strSql = null;
                // The next interval counts from the end of this tick.
                tmrWaiter_Master.Enabled = true;
            }
            catch (System.Exception exp)
            {
                cn.write_Log("Waiter_Master", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                // Re-enables the timer after logging step 5.
                tmrWaiter_Master.Enabled = true;
            }
        }
        #endregion

        #region WorkExcelSheet

        /// <summary>
        /// Loads the two WorkExcelSheet fragments, the column list and the SET clause, from
        /// Set_XMLdata1_TypeIUD into strWorkExcelSheet1 and strWorkExcelSheet2.
        /// </summary>
        private void tmrWorkExcelSheet_Get()
        {
            using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'WorkExcelSheet'";

                            if (objConn.State == ConnectionState.Open) objConn.Close();
                            objConn.Open();
                            objCmd.CommandText = strSql;
                            objCmd.Connection = objConn;

                            objSda.SelectCommand = objCmd;
                            objSda.Fill(ds);

                            objConn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Both fields are read by index, so the procedure must return at
                                // least two result sets with a row in each.
                                strWorkExcelSheet1 = ds.Tables[0].Rows[0][0].ToString();
                                strWorkExcelSheet2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

		#endregion
	}
}

/*
 * Gathers the screen's data work around one INTEXDBC: checking a login, reading the Excel
 * interface file into a job, keeping jobs as XML files under Report/Interface/Job, and turning a
 * job into INTEX order rows. Jobs go out through SaveJob and come back, merged, through GetJob.
 * ConvertToIntex needs SetExt to be set beforehand and to hold VKKOPF_EXT, VKPOS_EXT and the
 * VKVVMAP mapping table. Most errors are traced and swallowed, so callers see them only as empty
 * or partial results.
 */
using System;
using System.IO;
using ReflectionStudio.Core;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// The screen's data work: login, the Excel import, the job files and the conversion of a job
    /// into INTEX orders.
    /// </summary>
    public class LANRORENData
    {
        public string UserID;
        public string WorkingDate;
        public string MANDANT;
        public string SPRACHKZ;
        public System.Data.DataSet SetExt;
        private INTEX.DataBase.Tools.INTEXDBC INTEXDBC;
        private string root = Path.Combine(PathHelper.ApplicationPath, "Report", "Interface");

        public LANRORENData(System.Data.OracleClient.OracleConnection OracleDB, IntexReptServBLClient proxy, string userID)
        {
            INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(OracleDB, proxy);
            UserID = userID;
        }
        /// <summary>
        /// Left("ABCDE", 3) gives "ABC" and Right("ABCDE", 3) gives "CDE"; a string no longer than
        /// n comes back whole.
        /// </summary>
        public string Left(string s, int n)
        {
            return s.Length <= n ? s : s.Substring(0, n);
        }
        public string Right(string s, int n)
        {
            return s.Length <= n ? s : s.Substring(s.Length - n);
        }
        /// <summary>
        /// The HRSTAMM row of the user when the password is right; else a DataSet with no table.
        /// </summary>
        public System.Data.DataSet LogIn(string mandant, string userID, System.Security.SecureString password)
        {
            System.Data.OracleClient.OracleCommand orlCommand = new System.Data.OracleClient.OracleCommand();
            orlCommand.CommandText = "SELECT * FROM HRSTAMM WHERE HRMANDANT = :HRMANDANT AND HRBENID = :HRBENID AND HRPWD = :HRPWD";
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter("HRMANDANT", mandant));
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter("HRBENID", userID));
            // NetworkCredential turns the SecureString into a plain string so that it can be bound
            // as a parameter, and it is matched against HRPWD as text.
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter("HRPWD", new System.Net.NetworkCredential("", password).Password));
            System.Data.DataSet ds = INTEXDBC.Connect2Proxy(orlCommand, "HRSTAMM");
            // Dropping the empty table makes a wrong password look the same as a failed query, so
            // callers need only test Tables.Count.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0)
            {
                ds.Tables.Clear();
            }
            return ds;
        }
        /// <summary>
        /// Reads the sheets VKKOPF_EXT and VKPOS_EXT of Report/Interface/VKVV.xlsx, every cell as text,
        /// and saves them as a job.
        /// </summary>
        public System.Data.DataSet LoadExcelVKVV()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                string file = Path.Combine(root, "VKVV.xlsx");
                if (!File.Exists(file))
                {
                    Tracer.Info("导入Excel", "没有文件" + file);
                    return ds;
                }
                // The whole read is inside the try. A damaged file, a repeated header name or a
                // sheet seen twice is therefore traced, and no job is saved; the returned DataSet
                // may hold part of the data.
                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read))
                using (ExcelDataReader.IExcelDataReader reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        // In a do-while loop, continue jumps to the NextResult test, so any other
                        // sheet is skipped. A matching sheet with no rows still leaves an empty
                        // table behind.
                        if (reader.Name != "VKKOPF_EXT" && reader.Name != "VKPOS_EXT") continue;
                        System.Data.DataTable table = ds.Tables.Add(reader.Name);
                        // The first row holds the column names.
                        if (!reader.Read()) continue;
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Convert.ToString gives an empty string for an empty cell, and it
                            // writes numbers and dates as text in the current culture.
                            table.Columns.Add(Convert.ToString(reader.GetValue(i)), typeof(string));
                        }
                        while (reader.Read())
                        {
                            System.Data.DataRow dr = table.NewRow();
                            for (int i = 0; i < table.Columns.Count; i++)
                            {
                                dr[i] = Convert.ToString(reader.GetValue(i));
                            }
                            table.Rows.Add(dr);
                        }
                    } while (reader.NextResult());
                }
                SaveJob(ds);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return ds;
        }
        /// <summary>
        /// Writes the job, schema included, as a new file in Report/Interface/Job.
        /// </summary>
        public void SaveJob(System.Data.DataSet job)
        {
            try
            {
                string folder = Path.Combine(root, "Job");
                Directory.CreateDirectory(folder);
                // The name is a fixed-width timestamp, year first, down to seven digits of the
                // second, so ordinal sorting of the names follows the order of saving. WriteSchema
                // keeps the table and column definitions so that ReadSchema restores them in
                // GetJob.
                job.WriteXml(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfffffff") + ".xml"), System.Data.XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Takes every saved job, oldest first, merged into one DataSet; each file is deleted once read.
        /// </summary>
        public System.Data.DataSet GetJob()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                string folder = Path.Combine(root, "Job");
                if (!Directory.Exists(folder)) return ds;
                string[] files = Directory.GetFiles(folder, "*.xml");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    System.Data.DataSet job = new System.Data.DataSet();
                    job.ReadXml(file, System.Data.XmlReadMode.ReadSchema);
                    // Tables of the same name are combined: their rows are appended when the table
                    // has no primary key, and rows with an equal key are merged into one.
                    ds.Merge(job);
                    // A file is deleted only after it has been merged. If reading one throws, the
                    // earlier files are already gone from disk but are in the result, while that
                    // file and the later ones stay for the next call.
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return ds;
        }
        /// <summary>
        /// Turns the job in SetExt into numbered VKKOPF, VKPOS and VVLIEF rows as VKVVMAP maps the
        /// interface fields. An unknown customer or colour fails the job and nothing is numbered.
        /// </summary>
        public System.Data.DataSet ConvertToIntex(ref bool success, ref string failreason)
        {
            INTEX.DataBase.SETINTEXDB dsWINTEX = new INTEX.DataBase.SETINTEXDB();
            try
            {
                // The first pass only checks: no row is added or numbered until every customer and
                // colour of the job has been found. success is only ever set to false in this
                // method, so the caller must start it as true.
                foreach (System.Data.DataRow drKopf in SetExt.Tables["VKKOPF_EXT"].Rows)
                {
                    System.Data.DataRow drKDSTAMM = dsWINTEX.KDSTAMM.NewRow();
                    drKDSTAMM["KDMANDANT"] = drKopf["VKKMANDANT"];
                    // Option 1 selects all customers of the client, and Has then looks for the
                    // exact customer number among them, without trimming.
                    if (!Has(INTEXDBC.QueryKDSTAMM(drKDSTAMM, 1), "KDKUNDNR", drKopf["VKKKUNDNR"]))
                    {
                        success = false;
                        failreason = "客户不存在:" + drKopf["VKKKUNDNR"].ToString();
                        return dsWINTEX;
                    }
                    foreach (System.Data.DataRow drPos in Lines(drKopf))
                    {
                        System.Data.DataRow drVAFARBEN = dsWINTEX.VAFARBEN.NewRow();
                        drVAFARBEN["VAFMANDANT"] = drPos["VKPMANDANT"];
                        drVAFARBEN["VAFKOLL"] = drPos["VKPKOLL"];
                        drVAFARBEN["VAFART"] = drPos["VKPART"];
                        // Colours are looked up by client, collection and article, with one query
                        // per line, and matched against VKPFARBE as exact text.
                        if (!Has(INTEXDBC.QueryVAFARBEN(drVAFARBEN, 1), "VAFFARBE", drPos["VKPFARBE"]))
                        {
                            success = false;
                            failreason = "颜色不存在:" + drPos["VKPKOLL"].ToString().Trim() + " " + drPos["VKPART"].ToString().Trim()
                                + " " + drPos["VKPFARBE"].ToString().Trim();
                            return dsWINTEX;
                        }
                    }
                }
                // last keeps each counter for the rest of this job. The numbers handed out are not
                // in the database yet, so a second MAX query would give the same number again.
                System.Collections.Generic.Dictionary<string, int> last = new System.Collections.Generic.Dictionary<string, int>();
                foreach (System.Data.DataRow drKopf in SetExt.Tables["VKKOPF_EXT"].Rows)
                {
                    // Numbers count per client and order type. With 000041 as the highest K1 order
                    // in the database, the first header gets 000042 and the next 000043, while K2
                    // orders keep their own count.
                    string VKKAUFLFD = Next(last, 6, "VKKOPF", "VKKAUFLFD", "VKKMANDANT", drKopf["VKKMANDANT"], "VKKAUFKRS", drKopf["VKKAUFKRS"]);
                    System.Data.DataRow drVKKOPF = Map(drKopf, dsWINTEX.VKKOPF);
                    // The interface's own order number is replaced here. Lines below still matches
                    // on the interface number, because drKopf itself is left unchanged.
                    drVKKOPF["VKKAUFLFD"] = VKKAUFLFD;
                    System.Data.DataRow drVVLIEF = Map(drKopf, dsWINTEX.Tables["VVLIEF"]);
                    drVVLIEF["VVAUFLFD"] = VKKAUFLFD;
                    // Delivery note numbers count over the client only, with eight digits, using
                    // the VVMANDANT that the mapping filled in. With 00000007 in the database, the
                    // first two become 00000008 and 00000009.
                    drVVLIEF["VVLIEFSCH"] = Next(last, 8, "VVLIEF", "VVLIEFSCH", "VVMANDANT", drVVLIEF["VVMANDANT"]);
                    foreach (System.Data.DataRow drPos in Lines(drKopf))
                    {
                        Map(drPos, dsWINTEX.VKPOS)["VKPAUFLFD"] = VKKAUFLFD;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception fails the job, including a failed query, whose DataSet has no
                // table to read. Rows already added stay in the returned set.
                success = false;
                failreason = ex.Message;
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsWINTEX;
        }
        /// <summary>
        /// The VKPOS_EXT rows of the header's client, order type and order number.
        /// </summary>
        private System.Collections.Generic.List<System.Data.DataRow> Lines(System.Data.DataRow drKopf)
        {
            System.Collections.Generic.List<System.Data.DataRow> lines = new System.Collections.Generic.List<System.Data.DataRow>();
            foreach (System.Data.DataRow drPos in SetExt.Tables["VKPOS_EXT"].Rows)
            {
                if (drPos["VKPMANDANT"].ToString() == drKopf["VKKMANDANT"].ToString()
                    && drPos["VKPAUFKRS"].ToString() == drKopf["VKKAUFKRS"].ToString()
                    && drPos["VKPAUFLFD"].ToString() == drKopf["VKKAUFLFD"].ToString())
                {
                    lines.Add(drPos);
                }
            }
            return lines;
        }
        /// <summary>
        /// A new row of the INTEX table, each field filled from the interface row as VKVVMAP says.
        /// </summary>
        private System.Data.DataRow Map(System.Data.DataRow drExt, System.Data.DataTable table)
        {
            System.Data.DataRow dr = table.NewRow();
            // Each mapping row names an interface table and field and an INTEX table and field,
            // and only the rows for this pair of tables are used. A later row for the same INTEX
            // field overwrites an earlier one, INTEX fields with no row stay DBNull, and an
            // unknown field name makes the indexer throw.
            foreach (System.Data.DataRow drMap in SetExt.Tables["VKVVMAP"].Rows)
            {
                if (drMap["EXTTABLE"].ToString() == drExt.Table.TableName && drMap["ITXTABLE"].ToString() == table.TableName)
                {
                    dr[drMap["ITXFIELD"].ToString()] = drExt[drMap["EXTFIELD"].ToString()].ToString();
                }
            }
            // The row is added to the table before the caller sets its numbers.
            table.Rows.Add(dr);
            return dr;
        }
        private bool Has(System.Data.DataSet ds, string field, object value)
        {
            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                if (dr[field].ToString() == value.ToString()) return true;
            }
            return false;
        }
        /// <summary>
        /// The next number of the field: the highest in the database where the fields equal their
        /// values, plus one, then counting on for the same values; digits long, with leading zeros.
        /// </summary>
        private string Next(System.Collections.Generic.Dictionary<string, int> last, int digits, string tableName, string field, params object[] fieldsAndValues)
        {
            // The key holds the table and every name and value, for example
            // VKKOPF:VKKMANDANT:00:VKKAUFKRS:K1, so each combination keeps its own counter;
            // fieldsAndValues alternates name and value.
            string key = tableName + ":" + string.Join(":", fieldsAndValues);
            if (!last.ContainsKey(key))
            {
                System.Data.OracleClient.OracleCommand orlCommand = new System.Data.OracleClient.OracleCommand();
                string where = "";
                for (int i = 0; i < fieldsAndValues.Length; i += 2)
                {
                    where += (where == "" ? " WHERE " : " AND ") + fieldsAndValues[i] + " = :" + fieldsAndValues[i];
                    orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(fieldsAndValues[i].ToString(), fieldsAndValues[i + 1].ToString()));
                }
                // MAX over no rows gives one row holding NULL, which reads as an empty string, so
                // numbering starts at 000001. The maximum is taken over the stored text, and with
                // all numbers padded to one width it is also the highest number.
                orlCommand.CommandText = "SELECT MAX(" + field + ") AS " + field + " FROM " + tableName + where;
                System.Data.DataTable dt = INTEXDBC.Connect2Proxy(orlCommand, tableName).Tables[0];
                string max = dt.Rows.Count == 0 ? "" : dt.Rows[0][field].ToString().Trim();
                // Text that is not a whole number makes Convert.ToInt32 throw, and the conversion
                // fails.
                last[key] = max == "" ? 0 : Convert.ToInt32(max);
            }
            last[key] = last[key] + 1;
            // PadLeft never cuts, so a number wider than digits comes back with all of its digits.
            return last[key].ToString().PadLeft(digits, '0');
        }
    }
}

/*
 * Writes the rows of a converted job into the INTEX database, or removes them again, sending every
 * statement through INTEXDBC.Connect2Proxy. ReSet must be called first to hand over the DataSet.
 * Execute then inserts the VKKOPF, VKPOS and VVLIEF rows. Delete removes, for each VKKOPF row, the
 * rows of all three tables that share its client, order type and order number.
 */
namespace WPFExcelReport
{
    /// <summary>
    /// Writes converted orders (VKKOPF, VKPOS, VVLIEF) into the INTEX tables, or deletes them.
    /// </summary>
    public class BATCHVKVV
    {
        private INTEX.DataBase.Tools.INTEXDBC INTEXDBC;
        private System.Data.DataSet SetData;

        public BATCHVKVV(System.Data.OracleClient.OracleConnection OracleDB, IntexReptServBLClient proxy, string userID)
        {
            INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(OracleDB, proxy);
        }
        public void ReSet(System.Data.DataSet dsSource, object dicParamater)
        {
            SetData = dsSource;
        }
        /// <summary>
        /// Inserts every row of VKKOPF, VKPOS and VVLIEF; false when the database refuses one.
        /// </summary>
        public bool Execute(object dicParamater)
        {
            // Stops at the first refused row; the rows already written stay in the database, since
            // nothing here removes them.
            foreach (string tableName in new string[] { "VKKOPF", "VKPOS", "VVLIEF" })
            {
                System.Data.DataTable table = SetData.Tables[tableName];
                foreach (System.Data.DataRow dr in table.Rows)
                {
                    System.Data.OracleClient.OracleCommand orlCommand = new System.Data.OracleClient.OracleCommand();
                    string columns = "", values = "";
                    // Every column of the DataTable goes into the statement and is bound as a
                    // parameter of the same name, so a column that the database table lacks makes
                    // the insert fail. For VVLIEF this gives INSERT INTO VVLIEF (VVMANDANT,
                    // VVLIEFSCH, ...) VALUES (:VVMANDANT, :VVLIEFSCH, ...).
                    foreach (System.Data.DataColumn column in table.Columns)
                    {
                        columns += (columns == "" ? "" : ", ") + column.ColumnName;
                        values += (values == "" ? ":" : ", :") + column.ColumnName;
                        orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(column.ColumnName, dr[column]));
                    }
                    orlCommand.CommandText = "INSERT INTO " + tableName + " (" + columns + ") VALUES (" + values + ")";
                    // Connect2Proxy has already traced the error when it gives no table.
                    if (INTEXDBC.Connect2Proxy(orlCommand, tableName).Tables.Count == 0) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Deletes each order of VKKOPF with its VKPOS lines and its VVLIEF rows.
        /// </summary>
        public void Delete()
        {
            foreach (System.Data.DataRow dr in SetData.Tables["VKKOPF"].Rows)
            {
                // The lines and the delivery notes go before their header. All three statements
                // take their key values from the header's VKK fields, whatever the column names of
                // the table being cleared.
                Delete("VKPOS", "VKPMANDANT", "VKPAUFKRS", "VKPAUFLFD", dr);
                Delete("VVLIEF", "VVMANDANT", "VVAUFKRS", "VVAUFLFD", dr);
                Delete("VKKOPF", "VKKMANDANT", "VKKAUFKRS", "VKKAUFLFD", dr);
            }
        }
        private void Delete(string tableName, string MANDANT, string AUFKRS, string AUFLFD, System.Data.DataRow dr)
        {
            System.Data.OracleClient.OracleCommand orlCommand = new System.Data.OracleClient.OracleCommand();
            orlCommand.CommandText = "DELETE FROM " + tableName + " WHERE " + MANDANT + " = :" + MANDANT + " AND " + AUFKRS + " = :" + AUFKRS
                + " AND " + AUFLFD + " = :" + AUFLFD;
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(MANDANT, dr["VKKMANDANT"].ToString()));
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(AUFKRS, dr["VKKAUFKRS"].ToString()));
            orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(AUFLFD, dr["VKKAUFLFD"].ToString()));
            // The result is not checked: a failed delete is only traced by Connect2Proxy, and the
            // loop goes on.
            INTEXDBC.Connect2Proxy(orlCommand, tableName);
        }
    }
}

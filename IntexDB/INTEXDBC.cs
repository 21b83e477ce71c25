using System;
using ReflectionStudio.Core.Events;

namespace INTEX.DataBase.Tools
{
    /// <summary>
    /// Runs the INTEX queries, through the report server when there is one, else on the Oracle connection.
    /// </summary>
    public class INTEXDBC
    {
        private System.Data.OracleClient.OracleConnection OracleDB;
        private IntexReptServBLClient proxy;

        public INTEXDBC(System.Data.OracleClient.OracleConnection OracleDB, IntexReptServBLClient proxy)
        {
            this.OracleDB = OracleDB;
            this.proxy = proxy;
        }
        /// <summary>
        /// Gives a DataSet whose one table, named tableName, holds what the command selects (none for
        /// other statements); an error gives a DataSet with no table.
        /// </summary>
        public System.Data.DataSet Connect2Proxy(System.Data.OracleClient.OracleCommand orlCommand, string tableName)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                if (proxy != null)
                {
                    ds = proxy.Execute(orlCommand);
                }
                else
                {
                    orlCommand.Connection = OracleDB;
                    System.Data.OracleClient.OracleDataAdapter adapter = new System.Data.OracleClient.OracleDataAdapter(orlCommand);
                    adapter.Fill(ds);
                }
                if (ds.Tables.Count == 0)
                {
                    ds.Tables.Add();
                }
                ds.Tables[0].TableName = tableName;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                ds = new System.Data.DataSet();
            }
            return ds;
        }
        /// <summary>
        /// SELECT * FROM tableName where each of the fields equals its value in dwData, blanks included.
        /// The queries below are written for the option numbers the screen calls; another option
        /// gives an empty DataSet.
        /// </summary>
        private System.Data.DataSet Query(string tableName, System.Data.DataRow dwData, params string[] fields)
        {
            System.Data.OracleClient.OracleCommand orlCommand = new System.Data.OracleClient.OracleCommand();
            string where = "";
            foreach (string field in fields)
            {
                where += (where == "" ? " WHERE " : " AND ") + field + " = :" + field;
                orlCommand.Parameters.Add(new System.Data.OracleClient.OracleParameter(field, dwData[field].ToString()));
            }
            orlCommand.CommandText = "SELECT * FROM " + tableName + where;
            return Connect2Proxy(orlCommand, tableName);
        }
        public System.Data.DataSet QueryVAART(System.Data.DataRow dwData, int option)
        {
            return option == 1
                ? Query("VAART", dwData, "VAAMANDANT", "VAAKOLL")
                : new System.Data.DataSet();
        }
        public System.Data.DataSet QueryKDSTAMM(System.Data.DataRow dwData, int option)
        {
            return option == 1
                ? Query("KDSTAMM", dwData, "KDMANDANT")
                : new System.Data.DataSet();
        }
        public System.Data.DataSet QueryKUNDVER(System.Data.DataRow dwData, int option)
        {
            return option == 2
                ? Query("KUNDVER", dwData, "KDVMANDANT", "KDVKUNDNR")
                : new System.Data.DataSet();
        }
        public System.Data.DataSet QueryVAFARBEN(System.Data.DataRow dwData, int option)
        {
            return option == 1
                ? Query("VAFARBEN", dwData, "VAFMANDANT", "VAFKOLL", "VAFART")
                : new System.Data.DataSet();
        }
        public System.Data.DataSet QueryWBBST(System.Data.DataRow dwData, int option)
        {
            return option == 2
                ? Query("WBBST", dwData, "WBBMANDANT", "WBBWAKZ", "WBBDISPOART", "WBBDISPOVAR", "WBBFARBE",
                    "WBBBESCHICH", "WBBDESS", "WBBCOLORIT", "WBBLO", "WBBLB")
                : new System.Data.DataSet();
        }
    }
}

// Stand-in for the report server's client. In a real installation the server runs the client's
// SQL on the INTEX database; here it runs it on a SQLite file whose tables come from INTEX.sql.
using System.IO;
using Mono.Data.Sqlite;

public class IntexReptServBLClient
{
    private string connectionString;

    public IntexReptServBLClient(string dataSource)
    {
        connectionString = "Data Source=" + dataSource;
        using (StreamReader reader = new StreamReader(typeof(IntexReptServBLClient).Assembly.GetManifestResourceStream("INTEX.sql")))
        using (SqliteConnection connection = new SqliteConnection(connectionString))
        using (SqliteCommand command = new SqliteCommand(reader.ReadToEnd(), connection))
        {
            connection.Open();
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Runs the command's text with its parameters; a SELECT's rows come back as the DataSet's table.
    /// </summary>
    public System.Data.DataSet Execute(System.Data.OracleClient.OracleCommand orlCommand)
    {
        System.Data.DataSet ds = new System.Data.DataSet();
        using (SqliteConnection connection = new SqliteConnection(connectionString))
        using (SqliteCommand command = new SqliteCommand(orlCommand.CommandText, connection))
        using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
        {
            foreach (System.Data.OracleClient.OracleParameter parameter in orlCommand.Parameters)
            {
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
            }
            adapter.Fill(ds);
        }
        return ds;
    }
}

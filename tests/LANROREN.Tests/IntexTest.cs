using System;
using System.IO;
using Xunit;

// The job folder lies under the program's folder, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANROREN.Tests
{
    /// <summary>
    /// Each test gets a new SQLite file behind the report server's stand-in, filled by SQL.
    /// </summary>
    public abstract class IntexTest : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        protected readonly IntexReptServBLClient proxy;

        protected IntexTest()
        {
            proxy = new IntexReptServBLClient(file);
        }
        protected void Sql(string text)
        {
            proxy.Execute(new System.Data.OracleClient.OracleCommand(text));
        }
        protected System.Data.DataTable Select(string text)
        {
            return proxy.Execute(new System.Data.OracleClient.OracleCommand(text)).Tables[0];
        }
        public void Dispose()
        {
            File.Delete(file);
        }
    }
}

using System;
using System.Collections.Generic;

namespace LANRORENHost
{
    /// <summary>
    /// The host's part: sets the screen up on the report server's stand-in and shows it.
    /// Arguments: the SQLite file, the user and the password.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Application app = new System.Windows.Application();
            WPFExcelReport.LANROREN screen = new WPFExcelReport.LANROREN();
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = null;
            dicParamater["proxy"] = new IntexReptServBLClient(args[0]);
            dicParamater["User"] = args[1];
            dicParamater["Pwd"] = args[2];
            screen.SetUp(dicParamater);
            app.Run(new System.Windows.Window { Title = screen.Title, Content = screen });
        }
    }
}

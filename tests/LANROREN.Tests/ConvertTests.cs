/*
 * Checks the path from an interface job to the INTEX tables against a seeded database. The seed
 * holds two customers, two colours of one article, orders 000041 of type K1 and 000900 of type K2,
 * one line and delivery note 00000007. Job builds the interface DataSet with the shipped mapping,
 * and Convert runs ConvertToIntex on it. Upload also writes the result through BATCHVKVV and
 * asserts that the insert succeeds.
 */
using System.IO;
using INTEX.DataBase;
using ReflectionStudio.Core;
using WPFExcelReport;
using Xunit;

namespace LANROREN.Tests
{
    /// <summary>
    /// A job goes as AutoConvert takes it: ConvertToIntex on SetExt, then BATCHVKVV.
    /// </summary>
    public class ConvertTests : IntexTest
    {
        private readonly LANRORENData m_Data;
        private readonly BATCHVKVV m_wintex;

        public ConvertTests()
        {
            m_Data = new LANRORENData(null, proxy, "        ");
            m_wintex = new BATCHVKVV(null, proxy, "        ");
            Sql("INSERT INTO KDSTAMM VALUES ('00', 'C001', 'ONE'), ('00', 'C002', 'TWO')");
            Sql("INSERT INTO VAFARBEN (VAFMANDANT, VAFKOLL, VAFART, VAFFARBE) VALUES ('00', 'K', 'ART1', 'RED'), ('00', 'K', 'ART1', 'BLUE')");
            // The K2 order has the higher number, yet K1 numbering must still go on from 000041.
            Sql("INSERT INTO VKKOPF (VKKMANDANT, VKKAUFKRS, VKKAUFLFD) VALUES ('00', 'K1', '000041'), ('00', 'K2', '000900')");
            Sql("INSERT INTO VKPOS (VKPMANDANT, VKPAUFKRS, VKPAUFLFD) VALUES ('00', 'K1', '000041')");
            Sql("INSERT INTO VVLIEF (VVMANDANT, VVLIEFSCH, VVAUFKRS, VVAUFLFD) VALUES ('00', '00000007', 'K1', '000041')");
        }
        /// <summary>
        /// SetExt as ResetSetInterface and Convert2Intex make it: the job's interface rows with the
        /// shipped mapping merged into a SETINTEXDB.
        /// </summary>
        private System.Data.DataSet Job(params string[][] orders)
        {
            SETINTEXDB SetMap = new SETINTEXDB();
            System.Data.DataSet schema = new System.Data.DataSet();
            // The mapping file has to be under Report/Interface in the program's folder.
            schema.ReadXml(Path.Combine(PathHelper.ApplicationPath, "Report", "Interface", "VKVVMAPINTEX.XML"));
            SetMap.Merge(schema);
            // The interface tables keep only their columns, so the rows built below are the only
            // interface rows of the job.
            SetMap.Tables["VKKOPF_EXT"].Clear();
            SetMap.Tables["VKPOS_EXT"].Clear();
            System.Data.DataSet jobdata = new System.Data.DataSet();
            jobdata.Merge(SetMap.Tables["VKKOPF_EXT"]);
            jobdata.Merge(SetMap.Tables["VKPOS_EXT"]);
            // Each order: its VKKAUFLFD, customer, then the colours of its lines.
            foreach (string[] order in orders)
            {
                // Each order array holds the interface order number, then the customer, then one
                // colour per line. All orders are of client 00 and type K1, and their lines are
                // numbered from 1.
                System.Data.DataRow dr = jobdata.Tables["VKKOPF_EXT"].NewRow();
                dr["VKKMANDANT"] = "00";
                dr["VKKAUFKRS"] = "K1";
                dr["VKKAUFLFD"] = order[0];
                dr["VKKKUNDNR"] = order[1];
                dr["KUNDNAME"] = "NAME" + order[1];
                jobdata.Tables["VKKOPF_EXT"].Rows.Add(dr);
                for (int i = 2; i < order.Length; i++)
                {
                    System.Data.DataRow drPos = jobdata.Tables["VKPOS_EXT"].NewRow();
                    drPos["VKPMANDANT"] = "00";
                    drPos["VKPAUFKRS"] = "K1";
                    drPos["VKPAUFLFD"] = order[0];
                    drPos["VKPAUFPOS"] = (i - 1).ToString();
                    drPos["VKPKOLL"] = "K";
                    drPos["VKPART"] = "ART1";
                    drPos["VKPFARBE"] = order[i];
                    jobdata.Tables["VKPOS_EXT"].Rows.Add(drPos);
                }
            }
            // Merging SetMap last brings in VKVVMAP and the empty INTEX tables.
            jobdata.Merge(SetMap);
            return jobdata;
        }
        private System.Data.DataSet Convert(System.Data.DataSet jobdata, ref bool success, ref string failreason)
        {
            m_Data.SetExt = jobdata;
            return m_Data.ConvertToIntex(ref success, ref failreason);
        }
        private System.Data.DataSet Upload(params string[][] orders)
        {
            bool success = true;
            string failreason = "";
            System.Data.DataSet jobdata = Job(orders);
            System.Data.DataSet dsWINTEX = Convert(jobdata, ref success, ref failreason);
            // Clear empties every table but keeps the schema, so jobdata ends up holding only the
            // converted rows, which Upload returns for Delete.
            jobdata.Clear();
            jobdata.Merge(dsWINTEX);
            m_wintex.ReSet(jobdata, null);
            Assert.True(m_wintex.Execute(null));
            return jobdata;
        }

        [Fact]
        public void ConvertToIntex_NumbersTheOrdersAfterThoseInTheDatabase()
        {
            bool success = true;
            string failreason = "";

            // Two orders: the first has two lines and the second has one.
            System.Data.DataSet ds = Convert(Job(new[] { "1", "C001", "RED", "BLUE" }, new[] { "2", "C002", "RED" }), ref success, ref failreason);

            Assert.True(success);
            Assert.Equal(new[] { "000042", "000043" }, Column(ds.Tables["VKKOPF"], "VKKAUFLFD"));
            Assert.Equal(new[] { "C001", "C002" }, Column(ds.Tables["VKKOPF"], "VKKKUNDNR"));
            // This value comes from KUNDNAME through the shipped mapping, so Map must copy fields
            // to INTEX fields that have other names.
            Assert.Equal("NAMEC001", ds.Tables["VKKOPF"].Rows[0]["VKKAENDBEN"]);
            Assert.Equal(new[] { "000042", "000042", "000043" }, Column(ds.Tables["VKPOS"], "VKPAUFLFD"));
            Assert.Equal(new[] { "RED", "BLUE", "RED" }, Column(ds.Tables["VKPOS"], "VKPFARBE"));
            Assert.Equal(new[] { "00000008", "00000009" }, Column(ds.Tables["VVLIEF"], "VVLIEFSCH"));
            Assert.Equal(new[] { "000042", "000043" }, Column(ds.Tables["VVLIEF"], "VVAUFLFD"));
            Assert.Equal(new[] { "C001", "C002" }, Column(ds.Tables["VVLIEF"], "VVKUNDNR"));
        }

        [Fact]
        public void ConvertToIntex_FailsOnAnUnknownCustomerOrColour()
        {
            bool success = true;
            string failreason = "";
            // C999 is not a customer, so the second header fails the check. Because numbering
            // comes only after all checks, VKKOPF stays empty even for the valid first order.
            System.Data.DataSet ds = Convert(Job(new[] { "1", "C001", "RED" }, new[] { "2", "C999", "RED" }), ref success, ref failreason);
            Assert.False(success);
            Assert.Contains("C999", failreason);
            Assert.Empty(ds.Tables["VKKOPF"].Rows);

            // success must be reset, since ConvertToIntex never sets it back to true.
            success = true;
            ds = Convert(Job(new[] { "1", "C001", "RED", "GREEN" }), ref success, ref failreason);
            Assert.False(success);
            Assert.Contains("GREEN", failreason);
            Assert.Empty(ds.Tables["VKKOPF"].Rows);
        }

        [Fact]
        public void Execute_WritesTheConvertedJobIntoIntex()
        {
            Upload(new[] { "1", "C001", "RED", "BLUE" });

            // The seeded order stays, and the job's order is written after it as 000042, with two
            // lines and delivery note 00000008.
            Assert.Equal(new[] { "000041", "000042" }, Column(Select("SELECT * FROM VKKOPF WHERE VKKAUFKRS = 'K1'"), "VKKAUFLFD"));
            Assert.Equal(new[] { "000041", "000042", "000042" }, Column(Select("SELECT * FROM VKPOS"), "VKPAUFLFD"));
            Assert.Equal(new[] { "00000007", "00000008" }, Column(Select("SELECT * FROM VVLIEF"), "VVLIEFSCH"));
        }

        [Fact]
        public void Delete_RemovesTheOrderWithItsLinesAndDeliveryNotes()
        {
            System.Data.DataSet jobdata = Upload(new[] { "1", "C001", "RED", "BLUE" });

            m_wintex.ReSet(jobdata, null);
            // Delete takes its keys from the converted header 000042, so the seeded rows of 000041
            // remain.
            m_wintex.Delete();

            Assert.Equal(new[] { "000041" }, Column(Select("SELECT * FROM VKKOPF WHERE VKKAUFKRS = 'K1'"), "VKKAUFLFD"));
            Assert.Equal(new[] { "000041" }, Column(Select("SELECT * FROM VKPOS"), "VKPAUFLFD"));
            Assert.Equal(new[] { "000041" }, Column(Select("SELECT * FROM VVLIEF"), "VVAUFLFD"));
        }

        [Fact]
        public void Execute_IsFalseWhenTheDatabaseRefusesARow()
        {
            // With a unique key on the order, the second Execute of the same converted job is
            // refused and gives false.
            Sql("CREATE UNIQUE INDEX VKKOPF_KEY ON VKKOPF (VKKMANDANT, VKKAUFKRS, VKKAUFLFD)");
            System.Data.DataSet jobdata = Upload(new[] { "1", "C001", "RED" });

            m_wintex.ReSet(jobdata, null);

            Assert.False(m_wintex.Execute(null));
        }

        /// <summary>
        /// Gives the values as text in row order; DBNull gives an empty string.
        /// </summary>
        private static string[] Column(System.Data.DataTable table, string column)
        {
            string[] values = new string[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = table.Rows[i][column].ToString();
            }
            return values;
        }
    }
}

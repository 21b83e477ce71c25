/*
 * Checks that the INTEXDBC query methods return only the rows whose key columns match a key row.
 * Each test seeds its own SQLite file with raw SQL, then fills a fresh row from the matching
 * SETINTEXDB table with key values. It passes that row to the query and checks the rows in the
 * table of the same name in the returned DataSet.
 */
using INTEX.DataBase;
using INTEX.DataBase.Tools;
using Xunit;

namespace LANROREN.Tests
{
    public class IntexDBTests : IntexTest
    {
        private readonly SETINTEXDB SetData = new SETINTEXDB();
        private readonly INTEXDBC INTEXDBC;

        public IntexDBTests()
        {
            INTEXDBC = new INTEXDBC(null, proxy);
        }

        [Fact]
        public void QueryVAART_GivesTheArticlesOfTheClientAndCollection()
        {
            // Only ART1 has client 00 and the blank collection: ART2 is in collection KOLL2 and
            // ART3 belongs to client 01.
            Sql("INSERT INTO VAART VALUES ('00', '     ', 'ART1', 'S'), ('00', 'KOLL2', 'ART2', 'S'), ('01', '     ', 'ART3', 'S')");
            System.Data.DataRow dr = SetData.VAART.NewRow();
            dr["VAAMANDANT"] = "00";
            dr["VAAKOLL"] = "     ";
            // The assertions below still expect ART1 with this empty article value, so the article
            // column does not narrow the result here.
            dr["VAAART"] = "";

            System.Data.DataSet ds = INTEXDBC.QueryVAART(dr, 1);

            Assert.Single(ds.Tables["VAART"].Rows);
            Assert.Equal("ART1", ds.Tables["VAART"].Rows[0]["VAAART"]);
            // The collection key must match exactly, so a collection that no row has gives an
            // empty table.
            dr["VAAKOLL"] = "NONE ";
            Assert.Empty(INTEXDBC.QueryVAART(dr, 1).Tables["VAART"].Rows);
        }

        [Fact]
        public void QueryKUNDVER_GivesTheCustomersRepresentatives()
        {
            // Two representatives belong to customer C001 and one to C002, so the query for C001
            // must give a count of 2.
            Sql("INSERT INTO KUNDVER VALUES ('00', 'C001', 'V1'), ('00', 'C001', 'V2'), ('00', 'C002', 'V3')");
            System.Data.DataRow dr = SetData.KUNDVER.NewRow();
            dr["KDVMANDANT"] = "00";
            dr["KDVKUNDNR"] = "C001";

            System.Data.DataSet ds = INTEXDBC.QueryKUNDVER(dr, 2);

            Assert.Equal(2, ds.Tables["KUNDVER"].Rows.Count);
        }

        [Fact]
        public void QueryVAFARBEN_GivesTheArticlesColours()
        {
            Sql("INSERT INTO VAFARBEN (VAFMANDANT, VAFKOLL, VAFART, VAFFARBE) VALUES ('00', 'K', 'ART1', 'RED'), ('00', 'K', 'ART2', 'BLUE')");
            System.Data.DataRow dr = SetData.VAFARBEN.NewRow();
            dr["VAFMANDANT"] = "00";
            dr["VAFKOLL"] = "K";
            dr["VAFART"] = "ART1";

            System.Data.DataSet ds = INTEXDBC.QueryVAFARBEN(dr, 1);

            Assert.Single(ds.Tables["VAFARBEN"].Rows);
            Assert.Equal("RED", ds.Tables["VAFARBEN"].Rows[0]["VAFFARBE"]);
        }

        [Fact]
        public void QueryWBBST_MatchesOnlyAllTenKeysBlanksIncluded()
        {
            // The second row differs from the key only by an empty WBBLB instead of two blanks.
            // The third differs only by colorit X. Only the first row may match.
            Sql("INSERT INTO WBBST VALUES ('00', 'S', 'P', 'V', 'F', 'B', 'D', 'C', '02', '  ', '125000', '25000'),"
                + " ('00', 'S', 'P', 'V', 'F', 'B', 'D', 'C', '02', '', '1000', '0'),"
                + " ('00', 'S', 'P', 'V', 'F', 'B', 'D', 'X', '02', '  ', '1000', '0')");
            System.Data.DataRow dr = SetData.WBBST.NewRow();
            // The two arrays are paired by index and must keep the same length and order.
            string[] keys = { "WBBMANDANT", "WBBWAKZ", "WBBDISPOART", "WBBDISPOVAR", "WBBFARBE", "WBBBESCHICH", "WBBDESS", "WBBCOLORIT", "WBBLO", "WBBLB" };
            string[] values = { "00", "S", "P", "V", "F", "B", "D", "C", "02", "  " };
            for (int i = 0; i < keys.Length; i++)
            {
                dr[keys[i]] = values[i];
            }

            System.Data.DataSet ds = INTEXDBC.QueryWBBST(dr, 2);

            Assert.Single(ds.Tables["WBBST"].Rows);
            // WBBISTKLG is compared as the string 125000, so the column comes back as text.
            Assert.Equal("125000", ds.Tables["WBBST"].Rows[0]["WBBISTKLG"]);
        }
    }
}

/*
 * Builds a DataSet of eight empty INTEX tables whose columns all hold text. ConvertToIntex fills
 * its VKKOPF, VKPOS and VVLIEF tables, and uses new KDSTAMM and VAFARBEN rows only to carry the
 * key values for its queries. The tables are made once, in the constructor, so the properties only
 * look them up by name; VVLIEF has no property and is reached through Tables["VVLIEF"].
 */
namespace INTEX.DataBase
{
    /// <summary>
    /// The INTEX tables the screen works with, every column a string.
    /// </summary>
    public class SETINTEXDB : System.Data.DataSet
    {
        public SETINTEXDB()
        {
            AddTable("KDSTAMM", "KDMANDANT", "KDKUNDNR", "KDKUNDNA");
            AddTable("KUNDVER", "KDVMANDANT", "KDVKUNDNR", "KDVVB");
            AddTable("VAART", "VAAMANDANT", "VAAKOLL", "VAAART", "VAAARTST");
            AddTable("VAFARBEN", "VAFMANDANT", "VAFKOLL", "VAFART", "VAFFARBE", "VAFPART", "VAFPVAR", "VAFFFARBE",
                "VAFBESCHICH", "VAFDESS", "VAFCOLORIT", "VAFFILLER");
            // The column order here becomes the column order of the INSERT that BATCHVKVV builds
            // for VKKOPF, and the same holds for VKPOS and VVLIEF.
            AddTable("VKKOPF", "VKKMANDANT", "VKKAUFKRS", "VKKAUFLFD", "VKKKUNDNR", "VKKVB", "VKKNEUBEN", "VKKNEUDAT",
                "VKKAENDBEN", "VKKAENDDAT", "VKKAENDZL");
            AddTable("VKPOS", "VKPMANDANT", "VKPAUFKRS", "VKPAUFLFD", "VKPAUFPOS", "VKPARTST", "VKPKOLL", "VKPART",
                "VKPFARBE", "VKPMENGE1", "VKPMEEH", "VKPLIEFTERM", "VKPPREIS", "VKPPREH", "VKPPOSWERT", "VKPNEUBEN", "VKPNEUDAT");
            AddTable("VVLIEF", "VVMANDANT", "VVLIEFSCH", "VVAUFKRS", "VVAUFLFD", "VVKUNDNR", "VVNEUDAT");
            AddTable("WBBST", "WBBMANDANT", "WBBWAKZ", "WBBDISPOART", "WBBDISPOVAR", "WBBFARBE", "WBBBESCHICH", "WBBDESS",
                "WBBCOLORIT", "WBBLO", "WBBLB", "WBBISTKLG", "WBBTSTKLG");
        }
        private void AddTable(string tableName, params string[] columnNames)
        {
            // Tables.Add throws DuplicateNameException for a name already in the set, so each
            // table name may be passed only once.
            System.Data.DataTable table = Tables.Add(tableName);
            foreach (string columnName in columnNames)
            {
                table.Columns.Add(columnName, typeof(string));
            }
        }
        public System.Data.DataTable KDSTAMM { get { return Tables["KDSTAMM"]; } }
        public System.Data.DataTable KUNDVER { get { return Tables["KUNDVER"]; } }
        public System.Data.DataTable VAART { get { return Tables["VAART"]; } }
        public System.Data.DataTable VAFARBEN { get { return Tables["VAFARBEN"]; } }
        public System.Data.DataTable VKKOPF { get { return Tables["VKKOPF"]; } }
        public System.Data.DataTable VKPOS { get { return Tables["VKPOS"]; } }
        public System.Data.DataTable WBBST { get { return Tables["WBBST"]; } }
    }
}

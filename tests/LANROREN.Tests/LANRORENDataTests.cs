/*
 * Tests LANRORENData over the per-test SQLite proxy: password login, reading the Excel sheets into
 * tables, and saving and taking back jobs. The constructor calls GetJob once to take away any job
 * left in the shared job folder, so each test starts with no saved jobs.
 */
using WPFExcelReport;
using Xunit;

namespace LANROREN.Tests
{
    public class LANRORENDataTests : IntexTest
    {
        private readonly LANRORENData m_Data;

        public LANRORENDataTests()
        {
            m_Data = new LANRORENData(null, proxy, "        ");
            m_Data.GetJob();
        }
        /// <summary>
        /// LogIn takes a SecureString, so the plain test text is copied into one character by
        /// character.
        /// </summary>
        private static System.Security.SecureString Password(string text)
        {
            System.Security.SecureString password = new System.Security.SecureString();
            foreach (char c in text)
            {
                password.AppendChar(c);
            }
            return password;
        }

        [Fact]
        public void LogIn_GivesTheUserRowOnlyForTheRightPassword()
        {
            Sql("INSERT INTO HRSTAMM VALUES ('00', 'ABC     ', 'secret', 'V')");

            System.Data.DataSet ds = m_Data.LogIn("00", "ABC     ", Password("secret"));

            Assert.Equal("V", ds.Tables[0].Rows[0]["HRSPRKZ"]);
            // A wrong password gives a DataSet with no tables at all, not an empty table.
            Assert.Empty(m_Data.LogIn("00", "ABC     ", Password("wrong")).Tables);
        }

        [Fact]
        public void LoadExcelVKVV_ReadsBothSheetsAsTextAndSavesThemAsAJob()
        {
            System.Data.DataSet ds = m_Data.LoadExcelVKVV();

            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("C001", ds.Tables["VKKOPF_EXT"].Rows[0]["VKKKUNDNR"]);
            // The quantity comes back as the string 250, because both sheets are read as text.
            Assert.Equal("250", ds.Tables["VKPOS_EXT"].Rows[1]["VKPMENGE1"]);
            // Loading also saved the sheets as a job, so GetJob returns the same header row and
            // two position rows.
            System.Data.DataSet job = m_Data.GetJob();
            Assert.Single(job.Tables["VKKOPF_EXT"].Rows);
            Assert.Equal(2, job.Tables["VKPOS_EXT"].Rows.Count);
        }

        [Fact]
        public void GetJob_TakesEverySavedJobOnce()
        {
            for (int i = 1; i <= 2; i++)
            {
                System.Data.DataSet job = new System.Data.DataSet();
                job.Tables.Add("VKKOPF_EXT").Columns.Add("VKKAUFKRS");
                job.Tables[0].Rows.Add("K" + i);
                m_Data.SaveJob(job);
            }

            // One call merges both saved jobs into one table in saving order, K1 then K2. The next
            // call finds none left.
            System.Data.DataSet jobs = m_Data.GetJob();

            Assert.Equal("K1", jobs.Tables["VKKOPF_EXT"].Rows[0]["VKKAUFKRS"]);
            Assert.Equal("K2", jobs.Tables["VKKOPF_EXT"].Rows[1]["VKKAUFKRS"]);
            Assert.Empty(m_Data.GetJob().Tables);
        }
    }
}

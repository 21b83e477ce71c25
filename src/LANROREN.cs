/*
 * A WPF document for entering sales orders and sending them through a background job queue. After
 * SetUp connects to the database and fills the customer and article lists, the user picks a
 * customer, an article and a colour (with remaining stock worked out from WBBST rows) and builds
 * one VKKOPF header with VKPOS lines in SetData. Saving stores the order through m_Data, reloads
 * the stored jobs and enqueues them as one DataSet on JobQueue. A BackgroundWorker runs AutoRun,
 * which dequeues each job, converts it with m_Data.ConvertToIntex, uploads it with BATCHVKVV and
 * logs the outcome, updating UI objects only through Dispatcher.Invoke. SetUp must run before any
 * handler that uses m_Data or INTEXDBC, and Window_Loaded must run before anything that starts
 * bgWorker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public partial class LANROREN : ReflectionStudio.Components.UserControls.DocumentBase
    {
        /// <summary>
        /// FIFO of job DataSets shared by two threads: btnSaveWork_Click enqueues on the UI thread
        /// and AutoRun dequeues on the worker thread, each inside a lock on the queue itself.
        /// </summary>
        private System.Collections.Generic.Queue<System.Data.DataSet> JobQueue = null;
        /// <summary>
        /// Taken from the "OracleDB" entry in SetUp and passed to LANRORENData, INTEXDBC and every
        /// BATCHVKVV created here.
        /// </summary>
        public System.Data.OracleClient.OracleConnection OracleDB;
        public System.Data.SqlClient.SqlConnection SqlServerDB;
        public IntexReptServBLClient proxy;
        private Dictionary<string, object> dicParamater;
        /// <summary>
        /// Runs the Query* lookups; each takes a new, unattached row of the target table whose key
        /// columns hold the filter values.
        /// </summary>
        private INTEX.DataBase.Tools.INTEXDBC INTEXDBC;

        /// <summary>
        /// Main bound dataset, looked up as a XAML resource; TryFindResource gives null when no
        /// resource has that key.
        /// </summary>
        public INTEX.DataBase.SETINTEXDB SetData
        {
            get { return (INTEX.DataBase.SETINTEXDB)this.TryFindResource("SetData"); }
        }
        /// <summary>
        /// Date as year, month and day with no separators; each part is passed through m_Data.Right
        /// with a "00" prefix, so if Right keeps the last two characters, month 3 becomes "003" and
        /// then "03".
        /// </summary>
        private string Today
        {
            get
            {
                return DateTime.Now.Year.ToString() + m_Data.Right("00" + DateTime.Now.Month.ToString(), 2)
                    + m_Data.Right("00" + DateTime.Now.Day.ToString(), 2);
            }
        }

        /// <summary>
        /// Built by ResetSetInterface from VKVVMAPINTEX.XML with its VKKOPF_EXT and VKPOS_EXT rows
        /// removed, so SaveJob takes only their layout from it and Convert2Intex merges the
        /// remaining tables into each job.
        /// </summary>
        private System.Data.DataSet SetMap = null;
        /// <summary>
        /// Replaced by LoadJob with the stored jobs from m_Data.GetJob; btnSaveWork_Click merges it
        /// into each queued job.
        /// </summary>
        public System.Data.DataSet SetExt;

        /// <summary>
        /// Cleared when a new order is started and handed to BATCHVKVV by Delete2Intex.
        /// </summary>
        public INTEX.DataBase.SETINTEXDB Set4ITX
        {
            get { return (INTEX.DataBase.SETINTEXDB)this.TryFindResource("Set4ITX"); }
        }
        /// <summary>
        /// Gathers the converted data of processed jobs; AutoConvert merges into it on the UI
        /// thread and lists its VKKOPF and VVLIEF keys.
        /// </summary>
        public INTEX.DataBase.SETINTEXDB SetVITX
        {
            get { return (INTEX.DataBase.SETINTEXDB)this.TryFindResource("SetVITX"); }
        }
        /// <summary>
        /// Each view property looks up a CollectionViewSource resource by key, and each matching
        /// row property returns the DataRow behind that view's current item, or null when there is
        /// no view or no current item.
        /// </summary>
        private System.Windows.Data.CollectionViewSource vwKDSTAMM
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwKDSTAMM");
            }
        }
        /// <summary>
        /// Selected customer row; cbKDKUNDNA_SelectionChanged and btnAddNewOrder_Click read its
        /// KDMANDANT, KDKUNDNR and KDKUNDNA.
        /// </summary>
        private System.Data.DataRow dwKDSTAMM
        {
            get
            {
                if (vwKDSTAMM.View == null) return null;
                if (((System.Data.DataRowView)vwKDSTAMM.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwKDSTAMM.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource vwVAART
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwVAART");
            }
        }
        /// <summary>
        /// Current VAART row; its mandant, KOLL and ART columns select the VAFARBEN rows, and its
        /// VAAARTST feeds the WBBST query.
        /// </summary>
        private System.Data.DataRow dwVAART
        {
            get
            {
                if (vwVAART.View == null) return null;
                if (((System.Data.DataRowView)vwVAART.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwVAART.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource vwVAFARBEN
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwVAFARBEN");
            }
        }
        /// <summary>
        /// Current VAFARBEN row; its VAFFILLER column holds the computed remaining stock once
        /// listVAFARBEN_SelecteionChanged has filled it.
        /// </summary>
        private System.Data.DataRow dwVAFARBEN
        {
            get
            {
                if (vwVAFARBEN.View == null) return null;
                if (((System.Data.DataRowView)vwVAFARBEN.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwVAFARBEN.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource vwVKKOPF
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwVKKOPF");
            }
        }
        /// <summary>
        /// Current order header; its VKKAENDZL column holds the last position number handed out to
        /// a VKPOS line.
        /// </summary>
        private System.Data.DataRow dwVKKOPF
        {
            get
            {
                if (vwVKKOPF.View == null) return null;
                if (((System.Data.DataRowView)vwVKKOPF.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwVKKOPF.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource vwVKPOS
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwVKPOS");
            }
        }
        /// <summary>
        /// Current order line; btnAddNewOrderLine_Click copies it into each new line, and
        /// listVAFARBEN_SelecteionChanged writes the chosen colour into it.
        /// </summary>
        private System.Data.DataRow dwVKPOS
        {
            get
            {
                if (vwVKPOS.View == null) return null;
                if (((System.Data.DataRowView)vwVKPOS.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwVKPOS.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource nwVKKOPF
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("nwVKKOPF");
            }
        }
        /// <summary>
        /// AutoRun moves this view and nvVVLIEF to their first row when a run ends.
        /// </summary>
        private System.Windows.Data.CollectionViewSource nvVKKOPF
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("nvVKKOPF");
            }
        }
        private System.Data.DataRow dnwVKKOPF
        {
            get
            {
                if (nwVKKOPF.View == null) return null;
                if (((System.Data.DataRowView)nwVKKOPF.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)nwVKKOPF.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource nwVVLIEF
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("nwVVLIEF");
            }
        }
        private System.Data.DataRow dnwVVLIEF
        {
            get
            {
                if (nwVVLIEF.View == null) return null;
                if (((System.Data.DataRowView)nwVVLIEF.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)nwVVLIEF.View.CurrentItem).Row;
            }
        }
        private System.Windows.Data.CollectionViewSource nvVVLIEF
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("nvVVLIEF");
            }
        }
        private System.Data.DataRow dnvVVLIEF
        {
            get
            {
                if (nvVVLIEF.View == null) return null;
                if (((System.Data.DataRowView)nvVVLIEF.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)nvVVLIEF.View.CurrentItem).Row;
            }
        }

        private System.Windows.Data.CollectionViewSource vwKUNDVER
        {
            get
            {
                return (System.Windows.Data.CollectionViewSource)this.TryFindResource("vwKUNDVER");
            }
        }
        private System.Data.DataRow dwKUNDVER
        {
            get
            {
                if (vwKUNDVER.View == null) return null;
                if (((System.Data.DataRowView)vwKUNDVER.View.CurrentItem) == null) return null;
                return ((System.Data.DataRowView)vwKUNDVER.View.CurrentItem).Row;
            }
        }
        //控件结束，开始C#业务处理
        private bool success = true;
        /// <summary>
        /// Set in bgWorker_DoWork and cleared when a run ends or AutoRun catches an exception;
        /// starting the worker is gated by bgWorker.IsBusy, not by this flag.
        /// </summary>
        private bool IsRunning = false;
        /// <summary>
        /// failreason and success are written by Convert2Intex through ref parameters during
        /// AutoConvert on the worker thread, and reset at the start of each job.
        /// </summary>
        private string failreason = "";
        private string root = System.IO.Path.Combine(ReflectionStudio.Core.PathHelper.ApplicationPath, @"Report\Interface\");
        /// <summary>
        /// Created in SetUp; login, job storage, the Excel load and the conversion all go through
        /// it.
        /// </summary>
        private LANRORENData m_Data;
        public System.Data.OracleClient.OracleCommand orlReadCommand = new System.Data.OracleClient.OracleCommand();
        /// <summary>
        /// Created on first use by Convert2Intex, Upload2Intex or Delete2Intex and then reused for
        /// later jobs.
        /// </summary>
        private BATCHVKVV m_wintex;
        /// <summary>
        /// Created in Window_Loaded, so buttons that start or query it need the control to be
        /// loaded first.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWorker;
        /// <summary>
        /// Mirrors the IsRun text box: true only while its text is exactly "Y". It starts true, so
        /// jobs run until the user stops them.
        /// </summary>
        private bool isrun = true;
        private string UserID = "";
        /// <summary>
        /// The queue is created here so it exists before any job can be saved.
        /// </summary>
        public LANROREN()
        {
            InitializeComponent();
            this.Name = "LANROREN";
            Title = "自动剪板";
            JobQueue = new Queue<System.Data.DataSet>();
        }
        /// <summary>
        /// Wires the worker and the log panel; any exception is only logged, which leaves bgWorker
        /// null.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                bgWorker = new System.ComponentModel.BackgroundWorker();
                bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bgWorker_DoWork);
                bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

                // Messages raised through EventDispatcher.Instance are shown in the log panel.
                EventDispatcher.Instance.OnMessage += this._LogExplorerDock.OnMessage;

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Raised on the UI thread once AutoRun has returned.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            IsRunning = false;
            // A job saved after AutoRun emptied the queue but before this event is run now.
            if (isrun && JobQueue.Count > 0) bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so AutoRun may touch UI objects only through
        /// Dispatcher.Invoke.
        /// </summary>
        private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!IsRunning)
            {///标记开始运行
                IsRunning = true;
            }
            AutoRun();
        }
        /// <summary>
        /// Expects the keys "OracleDB", "proxy", "User" and "Pwd"; a missing key throws
        /// KeyNotFoundException, which is logged, and every later step is skipped. m_Data and
        /// INTEXDBC are built before ReloadCon because its queries go through INTEXDBC.
        /// </summary>
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            try
            {
                using (new ReflectionStudio.Core.Helpers.LongOperation(this, "读取符合条件的记录"))
                {
                    base.SetUp(dicParamater);
                    this.dicParamater = dicParamater;
                    this.OracleDB = (System.Data.OracleClient.OracleConnection)dicParamater["OracleDB"];
                    this.proxy = (IntexReptServBLClient)dicParamater["proxy"];
                    this.m_Data = new LANRORENData(OracleDB, proxy, "        ");
                    INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(this.OracleDB, proxy);

                    // Default filters: txtKOLL becomes the VAAKOLL filter in ReSetVAART, and
                    // txtWBLO and txtWBLB become the WBBLO and WBBLB filters of the stock query.
                    this.txtKOLL.Text = "     ";
                    this.txtWBLO.Text = "02";
                    this.txtWBLB.Text = "  ";
                    txtUserID.Text = (string)dicParamater["User"];
                    txtPassword.Password = (string)dicParamater["Pwd"];
                    ResetSetInterface();
                    ReloadCon();
                    SetExt = new System.Data.DataSet();
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        #region 基础数据获得
        #endregion
        #region 控件事件
        /// <summary>
        /// Upper-cases the user id and passes it through m_Data.Left with eight spaces appended, so
        /// with Left keeping the first eight characters "abc" becomes "ABC" plus five spaces. The
        /// banner turns yellow while logging in and green only when the result holds a table;
        /// otherwise it stays yellow and the session values keep their old state.
        /// </summary>
        private void btnLogIn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string MANDANT1 = txtMANDANT.Text.ToUpper();
            string UserID1 = m_Data.Left(txtUserID.Text.ToUpper() + "        ", 8);
            System.Security.SecureString Pwd1 = txtPassword.SecurePassword;
            txtLogIn.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
            System.Data.DataSet ds = m_Data.LogIn(MANDANT1, UserID1, Pwd1);
            if (ds.Tables.Count > 0)
            {
                System.Data.DataRow dw = ds.Tables[0].Rows[0];
                txtSPRACHKZ.Text = dw["HRSPRKZ"].ToString();
                UserID = UserID1;
                m_Data.UserID = UserID1;
                // Same year-month-day form as Today.
                m_Data.WorkingDate = DateTime.Now.Year.ToString() +
                    m_Data.Right("00" + DateTime.Now.Month.ToString(), 2) +
                    m_Data.Right("00" + DateTime.Now.Day.ToString(), 2);
                m_Data.MANDANT = MANDANT1;
                m_Data.SPRACHKZ = txtSPRACHKZ.Text.Trim();
                txtLogIn.Text = DateTime.Now.ToLocalTime().ToString() + ": " + UserID1 + "已登录";
                txtLogIn.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }
        /// <summary>
        /// VKKAENDDAT is stamped first because SaveJob saves nothing when the first header's
        /// VKKAENDDAT is blank. The queued job is whatever m_Data.GetJob returns after the save,
        /// not the on-screen rows, which SaveJob has cleared.
        /// </summary>
        private void btnSaveWork_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (System.Data.DataRow dr in this.SetData.Tables["VKKOPF"].Rows)
            {
                dr["VKKAENDDAT"] = Today;
            }

            // A new DataSet per job; Merge copies rows into it, so the job does not share rows
            // with SetExt, which the next LoadJob replaces.
            System.Data.DataSet dsJob = new System.Data.DataSet(); //作业数据
            SaveJob();
            LoadJob();
            dsJob.Merge(SetExt);
            lock (JobQueue) { JobQueue.Enqueue(dsJob); }
            // While the worker is busy, the job only waits in the queue, because AutoRun keeps
            // dequeuing until the queue is empty and RunWorkerCompleted starts it again for a job
            // left over.
            if (bgWorker.IsBusy)
            {
                return;
            }
            else
            {
                bgWorker.RunWorkerAsync();
            }
        }
        private void btnResetSetDispo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetSetInterface();
        }
        private void btnReloadCon_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReloadCon();
        }
        private void dlgVKPOS_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Data.DataRowView dw = null;
            try
            {
                System.Windows.Controls.ItemsControl dc = sender as System.Windows.Controls.ItemsControl;
                System.ComponentModel.ICollectionView vw = System.Windows.Data.CollectionViewSource.GetDefaultView(dc.ItemsSource);
                if (e.AddedItems.Count > 0)
                {
                    dw = e.AddedItems[0] as System.Data.DataRowView;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        private void txtCADCOLOR_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Reloads SetExt from the stored jobs without queueing anything.
        /// </summary>
        private void btnLogInfor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadJob();
        }
        /// <summary>
        /// Ignored while busy, since RunWorkerAsync throws InvalidOperationException on a busy
        /// worker.
        /// </summary>
        private void btnAutoRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (bgWorker.IsBusy) return;
            bgWorker.RunWorkerAsync();
        }
        private void txtCADART_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// On article selection, replaces the VAFARBEN rows with those for the selected article's
        /// mandant, KOLL and ART, then keeps only rows whose stock value is not "0". Nothing is
        /// reloaded when no article is current, but the old rows are cleared first.
        /// </summary>
        private void cbVAART_SelecteionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Data.DataRowView dw = null;
            try
            {
                System.Windows.Controls.ItemsControl dc = sender as System.Windows.Controls.ItemsControl;
                System.ComponentModel.ICollectionView vw = System.Windows.Data.CollectionViewSource.GetDefaultView(dc.ItemsSource);
                if (e.AddedItems.Count > 0)
                {
                    dw = e.AddedItems[0] as System.Data.DataRowView;
                    if (this.SetData.Tables.Contains("VAFARBEN"))
                    {
                        this.SetData.Tables["VAFARBEN"].Clear();
                    }
                    if (this.dwVAART == null) return;
                    System.Data.DataRow drNewVAFARBEN = this.SetData.VAFARBEN.NewRow();
                    drNewVAFARBEN["VAFMANDANT"] = this.dwVAART["VAAMANDANT"];
                    drNewVAFARBEN["VAFKOLL"] = this.dwVAART["VAAKOLL"];
                    drNewVAFARBEN["VAFART"] = this.dwVAART["VAAART"];
                    System.Data.DataSet ds = this.INTEXDBC.QueryVAFARBEN(drNewVAFARBEN, 1);
                    this.SetData.Merge(ds, false, System.Data.MissingSchemaAction.Ignore);
                    this.vwVAFARBEN.View.MoveCurrentToFirst();
                    // Steps the current item through every row until it is past the last;
                    // listVAFARBEN_SelecteionChanged writes remaining stock into VAFFILLER of the
                    // current row when that column is blank, and the filter below drops rows whose
                    // VAFFILLER is "0".
                    while (true)
                    {
                        this.vwVAFARBEN.View.MoveCurrentToNext();
                        if (this.vwVAFARBEN.View.IsCurrentAfterLast)
                        {
                            break;
                        }
                    }
                    // Rows with a blank VAFFILLER are kept; a row whose computed stock was 0 holds
                    // "0" and is dropped.
                    var List_VAFARBENx = from rowx in this.SetData.Tables["VAFARBEN"].AsEnumerable()
                                         where rowx["VAFFILLER"].ToString().Trim() != "0"
                                         select rowx;
                    if (List_VAFARBENx.Count() > 0)
                    {
                        // Guarded by the Count check because CopyToDataTable throws on an empty
                        // sequence; the copy is renamed so Merge writes into the existing VAFARBEN
                        // table.
                        System.Data.DataTable dtVAFARBEN = List_VAFARBENx.CopyToDataTable();
                        dtVAFARBEN.TableName = "VAFARBEN";
                        this.SetData.Tables["VAFARBEN"].Clear();
                        this.SetData.Merge(dtVAFARBEN);
                        // Commits pending changes in every SetData table, not only VAFARBEN, so
                        // all their rows read as unchanged afterwards.
                        this.SetData.AcceptChanges();
                        this.vwVAFARBEN.View.MoveCurrentToFirst();
                    }
                    else
                    {
                        this.SetData.Tables["VAFARBEN"].Clear();
                        Tracer.Info("布卷信息查询", "没有布了!");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// On colour selection, copies its KOLL, ART and FARBE into the current order line, then
        /// computes remaining stock for the colour unless VAFFILLER already holds a value.
        /// </summary>
        private void listVAFARBEN_SelecteionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Data.DataRowView dw = null;
            try
            {
                System.Windows.Controls.ItemsControl dc = sender as System.Windows.Controls.ItemsControl;
                System.ComponentModel.ICollectionView vw = System.Windows.Data.CollectionViewSource.GetDefaultView(dc.ItemsSource);
                if (e.AddedItems.Count > 0)
                {
                    dw = e.AddedItems[0] as System.Data.DataRowView;
                    if (this.dwVKPOS != null)
                    {
                        this.dwVKPOS["VKPKOLL"] = this.dwVAFARBEN["VAFKOLL"];
                        this.dwVKPOS["VKPART"] = this.dwVAFARBEN["VAFART"];
                        this.dwVKPOS["VKPFARBE"] = this.dwVAFARBEN["VAFFARBE"];
                    }
                    // VAFFILLER works as a cache: once a row holds any value, even "0", its stock
                    // is not queried again.
                    if (this.dwVAFARBEN["VAFFILLER"].ToString().Trim() != "") return;
                    if (this.SetData.Tables.Contains("WBBST"))
                    {
                        this.SetData.Tables["WBBST"].Clear();
                    }
                    // Stock query keys come from the colour row, the article's VAAARTST and the
                    // location text boxes.
                    System.Data.DataRow drNewWBBST = this.SetData.WBBST.NewRow();
                    drNewWBBST["WBBMANDANT"] = this.dwVAFARBEN["VAFMANDANT"];
                    drNewWBBST["WBBWAKZ"] = this.dwVAART["VAAARTST"];
                    drNewWBBST["WBBDISPOART"] = this.dwVAFARBEN["VAFPART"];
                    drNewWBBST["WBBDISPOVAR"] = this.dwVAFARBEN["VAFPVAR"];
                    drNewWBBST["WBBFARBE"] = this.dwVAFARBEN["VAFFFARBE"];
                    drNewWBBST["WBBBESCHICH"] = this.dwVAFARBEN["VAFBESCHICH"];
                    drNewWBBST["WBBDESS"] = this.dwVAFARBEN["VAFDESS"];
                    drNewWBBST["WBBCOLORIT"] = this.dwVAFARBEN["VAFCOLORIT"];
                    drNewWBBST["WBBLO"] = this.txtWBLO.Text;
                    drNewWBBST["WBBLB"] = this.txtWBLB.Text;
                    System.Data.DataSet ds = this.INTEXDBC.QueryWBBST(drNewWBBST, 2);
                    double dStockLeft = 0;

                    double dIstKLG2, dTstKLG2;
                    string strTstKLG2, strIstKLG2;
                    // Each stock row adds (WBBISTKLG − WBBTSTKLG) × 0.001, with blank values taken
                    // as 0; for example "125000" and "25000" add 100. A non-numeric value throws,
                    // the exception is logged, and VAFFILLER stays blank.
                    foreach (System.Data.DataRow drST in ds.Tables[0].Rows)
                    {
                        dIstKLG2 = 0;
                        dTstKLG2 = 0;
                        strTstKLG2 = drST["WBBTSTKLG"].ToString();
                        strIstKLG2 = drST["WBBISTKLG"].ToString();
                        if (strIstKLG2.Trim() != "")
                        {
                            dIstKLG2 = Convert.ToDouble(strIstKLG2) * 0.001;
                        }
                        if (strTstKLG2.Trim() != "")
                        {
                            dTstKLG2 = Convert.ToDouble(strTstKLG2) * 0.001;
                        }
                        dStockLeft += dIstKLG2 - dTstKLG2;
                    }
                    // A negative total is shown as 0, so that colour is dropped by the filter in
                    // cbVAART_SelecteionChanged.
                    if (dStockLeft < 0) dStockLeft = 0;
                    this.dwVAFARBEN["VAFFILLER"] = dStockLeft.ToString();
                    if (ds != null)
                    {
                        // Adds the queried stock rows to SetData, ignoring columns SetData lacks.
                        this.SetData.Merge(ds, false, System.Data.MissingSchemaAction.Ignore);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        private void btnGetVAART_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReSetVAART();
        }
        /// <summary>
        /// On customer selection, replaces KUNDVER with the rows of the current customer and marks
        /// them unchanged.
        /// </summary>
        private void cbKDKUNDNA_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Data.DataRowView dw = null;
            try
            {
                System.Windows.Controls.ItemsControl dc = sender as System.Windows.Controls.ItemsControl;
                System.ComponentModel.ICollectionView vw = System.Windows.Data.CollectionViewSource.GetDefaultView(dc.ItemsSource);
                if (e.AddedItems.Count > 0)
                {
                    this.SetData.KUNDVER.Clear();
                    dw = e.AddedItems[0] as System.Data.DataRowView;
                    System.Data.DataRow drNewKUNDVER = this.SetData.KUNDVER.NewRow();
                    drNewKUNDVER["KDVMANDANT"] = this.dwKDSTAMM["KDMANDANT"].ToString();
                    drNewKUNDVER["KDVKUNDNR"] = this.dwKDSTAMM["KDKUNDNR"].ToString();
                    System.Data.DataSet ds = this.INTEXDBC.QueryKUNDVER(drNewKUNDVER, 2);
                    this.SetData.Merge(ds, false, System.Data.MissingSchemaAction.Ignore);
                    this.SetData.KUNDVER.AcceptChanges();
                    if (this.vwKUNDVER != null)
                    {
                        this.vwKUNDVER.View.MoveCurrentToFirst();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        /// <summary>
        /// Does nothing without a customer name. Otherwise clears the order tables and Set4ITX and
        /// builds one header whose VKKAENDZL position counter starts at 0, then adds the first
        /// line.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbKDKUNDNA.Text.Trim()== "") return;
            if (this.SetData.Tables.Contains("VKKOPF"))
            {
                this.SetData.Tables["VKKOPF"].Clear();
            }
            this.SetData.Tables["VKPOS"].Clear();
            this.Set4ITX.Clear();
            System.Data.DataRow dr = this.SetData.Tables["VKKOPF"].NewRow();
            dr["VKKMANDANT"] = "00";
            dr["VKKAUFKRS"] = this.txtVKKAUFKRS.Text;
            dr["VKKAUFLFD"] = "*";
            dr["VKKNEUBEN"] = "ITXMVKVV";
            dr["VKKNEUDAT"] = Today;
            dr["VKKAENDZL"] = 0;
            // cbKUNDVER text plus three spaces passed through m_Data.Left with length 3.
            dr["VKKVB"] = m_Data.Left(this.cbKUNDVER.Text.Trim() + "   ",3);
            if (this.dwKDSTAMM != null)
            {
                dr["VKKKUNDNR"] = this.dwKDSTAMM["KDKUNDNR"].ToString();
                // The first eight characters of the customer name as given by m_Data.Left; SaveJob
                // later copies this column into KUNDNAME.
                dr["VKKAENDBEN"] = m_Data.Left(this.dwKDSTAMM["KDKUNDNA"].ToString(), 8);
            }
            else
            {
                dr["VKKKUNDNR"] = "";
            }
            this.SetData.Tables["VKKOPF"].Rows.Add(dr);
            if (this.SetData.Tables.Contains("VKPOS"))
            {
                this.SetData.Tables["VKPOS"].Clear();
            }
            this.vwVKKOPF.View.MoveCurrentToFirst();
            // The handler ignores its arguments, so nulls are passed; with VKPOS just emptied
            // there is normally no current line, so the first line gets the header defaults.
            btnAddNewOrderLine_Click(null, null);
        }
        /// <summary>
        /// Adds a line that copies the current line, or takes defaults from the current header when
        /// there is none, then gives it the next position number. With VKKAENDZL "0" the line gets
        /// 1 and the header becomes "1"; the next line gets 2. Without a current header the
        /// exception is logged and nothing is added.
        /// </summary>
        private void btnAddNewOrderLine_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Data.DataRow dr = this.SetData.VKPOS.NewRow();
                if (this.dwVKPOS != null)
                {
                    dr.ItemArray = this.dwVKPOS.ItemArray;
                }
                else
                {
                    dr["VKPMANDANT"] = this.dwVKKOPF["VKKMANDANT"].ToString();
                    dr["VKPAUFKRS"] = this.dwVKKOPF["VKKAUFKRS"].ToString();
                    dr["VKPAUFLFD"] = this.dwVKKOPF["VKKAUFLFD"].ToString();
                    dr["VKPLIEFTERM"] = Today;
                    dr["VKPMEEH"] = this.txtMEEH.Text;
                    dr["VKPMENGE1"] = 100;
                    dr["VKPPREIS"] = 0;
                }
                string strVKPAUFPOS = this.dwVKKOPF["VKKAENDZL"].ToString();
                // Overwrites the VKPAUFPOS copied from the current line; Convert.ToInt16 limits
                // the counter to 32767.
                dr["VKPAUFPOS"] = Convert.ToInt16(strVKPAUFPOS) + 1;
                this.dwVKKOPF["VKKAENDZL"] = dr["VKPAUFPOS"].ToString();
                this.SetData.Tables["VKPOS"].Rows.Add(dr);
                this.vwVKPOS.View.MoveCurrentToLast();

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

        }
        #endregion
        #region 数据处理
        /// <summary>
        /// Returns with success unchanged when the job has no header rows. jobdata and
        /// m_Data.SetExt are the same object, so SetMap's tables are merged into the job itself.
        /// Only on success is the job's content replaced by the converted data, so after a failure
        /// it still holds the _EXT tables that AutoConvert logs from.
        /// </summary>
        public void Convert2Intex(ref bool success, ref string failreason, ref System.Data.DataSet jobdata)
        {
            System.Data.DataSet dsWINTEX = new System.Data.DataSet();
            try
            {
                if (jobdata.Tables["VKKOPF_EXT"].Rows.Count == 0) return;
                this.m_Data.SetExt = jobdata;
                this.m_Data.SetExt.Merge(this.SetMap);

                //验证从Excel传来的Intex数据
                dsWINTEX = this.m_Data.ConvertToIntex(ref success, ref failreason);
                if (!success)
                {
                    return;
                }
                // Clear keeps the tables but drops their rows, and Merge then adds the converted
                // tables and rows.
                jobdata.Clear();
                jobdata.Merge(dsWINTEX);
                if (m_wintex == null)
                {
                    m_wintex = new BATCHVKVV(this.OracleDB, proxy, "        ");
                }
            }
            catch (Exception ex)
            {
                success = false;
                failreason = ex.Message;
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Loads the job into BATCHVKVV and returns Execute's result; any exception is logged and
        /// gives false.
        /// </summary>
        public bool Upload2Intex(ref System.Data.DataSet jobdata)
        {
            bool pass = true;
            try
            {
                if (m_wintex == null)
                {
                    m_wintex = new BATCHVKVV(this.OracleDB, proxy, "        ");
                }
                m_wintex.ReSet(jobdata, null);
                pass = m_wintex.Execute(null);

            }
            catch (Exception ex)
            {
                pass = false;
                Tracer.Error(ex.StackTrace, ex);
            }
            return pass;
        }
        /// <summary>
        /// Sends Set4ITX to BATCHVKVV for deletion; unlike Upload2Intex it catches nothing, so
        /// errors reach the caller.
        /// </summary>
        public void Delete2Intex()
        {
            if (m_wintex == null)
            {
                m_wintex = new BATCHVKVV(this.OracleDB, proxy, "        ");
            }
            m_wintex.ReSet(this.Set4ITX, null);
            m_wintex.Delete();
        }
        /// <summary>
        /// Replaces VAART with the rows for txtMANDANT and txtKOLL, with a blank VAAART in the
        /// query row.
        /// </summary>
        public void ReSetVAART()
        {
            this.SetData.Tables["VAART"].Clear();
            System.Data.DataRow dr_new_QueryVAART1 = this.SetData.VAART.NewRow();
            dr_new_QueryVAART1["VAAMANDANT"] = this.txtMANDANT.Text;
            dr_new_QueryVAART1["VAAKOLL"] = this.txtKOLL.Text;
            dr_new_QueryVAART1["VAAART"] = "";
            System.Data.DataSet ds = this.INTEXDBC.QueryVAART(dr_new_QueryVAART1, 1);
            this.SetData.Merge(ds);
        }
        public void ReSetKDSTAMM()
        {
            this.SetData.Tables["KDSTAMM"].Clear();
            System.Data.DataRow dr_new_QueryKDSTAMM1 = this.SetData.KDSTAMM.NewRow();
            dr_new_QueryKDSTAMM1["KDMANDANT"] = this.txtMANDANT.Text;
            System.Data.DataSet ds = this.INTEXDBC.QueryKDSTAMM(dr_new_QueryKDSTAMM1, 1);
            this.SetData.Merge(ds);
        }
        /// <summary>
        /// Needs INTEXDBC, so it can run only after SetUp has created it.
        /// </summary>
        public void ReloadCon()
        {
            ReSetVAART();
            ReSetKDSTAMM();
        }
        /// <summary>
        /// Reads the mapping file from the Report\Interface folder under the application path; a
        /// missing file makes ReadXml throw, which SetUp logs. Both _EXT tables are emptied so only
        /// their columns and the other tables remain.
        /// </summary>
        public void ResetSetInterface()
        {
            this.SetMap = new INTEX.DataBase.SETINTEXDB();
            System.Data.DataSet schema = new System.Data.DataSet();

            string strpath = System.IO.Path.Combine(ReflectionStudio.Core.PathHelper.ApplicationPath, @"Report\Interface\VKVVMAPINTEX.XML");
            schema.ReadXml(strpath);
            this.SetMap.Merge(schema);
            this.SetMap.Tables["VKKOPF_EXT"].Clear();
            this.SetMap.Tables["VKPOS_EXT"].Clear();

        }
        /// <summary>
        /// A new DataSet each time, so jobs loaded earlier do not pile up; on error SetExt stays
        /// empty.
        /// </summary>
        public void LoadJob()
        {
            try
            {
                this.SetExt = new System.Data.DataSet();
                System.Data.DataSet set2 = this.m_Data.GetJob();
                this.SetExt.Merge(set2);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Saves nothing when there are no lines or the first header has no VKKAENDDAT; otherwise
        /// stores the order through m_Data.SaveJob and clears the on-screen header and lines.
        /// </summary>
        private void SaveJob()
        {
            if (this.SetData.VKPOS.Rows.Count == 0) return;
            if (this.SetData.VKKOPF.Rows[0]["VKKAENDDAT"].ToString().Trim() == "") return;
            System.Data.DataSet the_job = new System.Data.DataSet();

            // SetMap's _EXT tables hold no rows, so these merges bring only their columns.
            the_job.Merge(this.SetMap.Tables["VKKOPF_EXT"]);
            the_job.Merge(this.SetMap.Tables["VKPOS_EXT"]);
            foreach (System.Data.DataRow drv in this.SetData.VKKOPF.Rows)
            {
                System.Data.DataRow dr_job = the_job.Tables["VKKOPF_EXT"].NewRow();
                dr_job["VKKMANDANT"] = drv["VKKMANDANT"].ToString();
                dr_job["VKKAUFKRS"] = drv["VKKAUFKRS"].ToString();
                dr_job["VKKAUFLFD"] = drv["VKKAUFLFD"].ToString();
                dr_job["VKKNEUBEN"] = drv["VKKNEUBEN"].ToString();
                dr_job["VKKNEUDAT"] = drv["VKKNEUDAT"].ToString();
                dr_job["VKKKUNDNR"] = drv["VKKKUNDNR"].ToString();
                dr_job["KUNDNAME"] = drv["VKKAENDBEN"].ToString();
                dr_job["VKKVB"] = drv["VKKVB"].ToString();
                dr_job["VKKAENDDAT"] = drv["VKKAENDDAT"].ToString();
                the_job.Tables["VKKOPF_EXT"].Rows.Add(dr_job);
            }
            double d1, d2, d3;
            foreach (System.Data.DataRow drv in this.SetData.VKPOS.Rows)
            {
                System.Data.DataRow dr_job = the_job.Tables["VKPOS_EXT"].NewRow();
                dr_job["VKPMANDANT"] = drv["VKPMANDANT"].ToString();
                dr_job["VKPAUFKRS"] = drv["VKPAUFKRS"].ToString();
                dr_job["VKPAUFLFD"] = drv["VKPAUFLFD"].ToString();
                dr_job["VKPAUFPOS"] = drv["VKPAUFPOS"].ToString();
                dr_job["VKPARTST"] = drv["VKPARTST"].ToString();
                dr_job["VKPKOLL"] = drv["VKPKOLL"].ToString();
                dr_job["VKPART"] = drv["VKPART"].ToString();
                dr_job["VKPFARBE"] = drv["VKPFARBE"].ToString();
                dr_job["VKPMENGE1"] = drv["VKPMENGE1"].ToString();
                dr_job["VKPMEEH"] = drv["VKPMEEH"].ToString();
                dr_job["VKPLIEFTERM"] = drv["VKPLIEFTERM"].ToString();
                dr_job["VKPPREIS"] = drv["VKPPREIS"].ToString();
                dr_job["VKPPREH"] = drv["VKPPREH"].ToString();
                dr_job["VKPNEUBEN"] = drv["VKPNEUBEN"].ToString();
                dr_job["VKPNEUDAT"] = drv["VKPNEUDAT"].ToString();
                // Line value is PREIS × 0.001 times MENGE1 × 0.01, rounded to a whole number with
                // Math.Round's default round-half-to-even; PREIS 12500 and MENGE1 10000 give 12.5
                // × 100 = 1250.
                d1 = Convert.ToDouble(dr_job["VKPPREIS"].ToString()) * 0.001;
                d2 = Convert.ToDouble(dr_job["VKPMENGE1"].ToString())*0.01;
                d3 = Math.Round(d1 * d2, 0);
                dr_job["VKPPOSWERT"] = d3;
                the_job.Tables["VKPOS_EXT"].Rows.Add(dr_job);
            }
            m_Data.SaveJob(the_job);
            this.SetData.VKKOPF.Clear();
            this.SetData.VKPOS.Clear();
        }
        /// <summary>
        /// Drains the queue on the worker thread. isrun is checked only on entry, so a stop
        /// requested during a run takes effect at the next run. Jobs without header rows are
        /// dropped. An exception ends the loop with the remaining jobs still queued, for
        /// RunWorkerCompleted to restart them.
        /// </summary>
        public void AutoRun()
        {
            System.Data.DataSet jobdata = new System.Data.DataSet();
            try
            {
                if (!isrun) return;
                while (JobQueue.Count > 0)
                {
                    lock (JobQueue) { jobdata = JobQueue.Dequeue(); }
                    if (jobdata.Tables.Contains("VKKOPF_EXT"))
                    {
                        if (jobdata.Tables["VKKOPF_EXT"].Rows.Count > 0)
                        {
                            AutoConvert(jobdata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsRunning = false;
                Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                // Runs even after the early return, moving both views to their first row on the UI
                // thread.
                this.Dispatcher.Invoke(
                    new Action(
                    () =>
                    {
                        if (this.nvVVLIEF.View != null)
                        {
                            this.nvVVLIEF.View.MoveCurrentToFirst();
                        }
                        if (this.nvVKKOPF.View != null)
                        {
                            this.nvVKKOPF.View.MoveCurrentToFirst();
                        }
                    }
                 )
                 );
            }
        }
        /// <summary>
        /// Returns an empty DataSet, never null, when the file is missing or cannot be read.
        /// </summary>
        public System.Data.DataSet ReadFile(string filePath)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    ds.ReadXml(filePath);
                }

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return ds;
        }
        /// <summary>
        /// Every exception in a job is logged and caught here, so the queue loop in AutoRun moves
        /// on to the next job.
        /// </summary>
        public void AutoConvert(System.Data.DataSet jobdata)
        {
            try
            {
                bool _pass = true;
                System.Data.DataRow dr;
                // Reset per job because Convert2Intex only sets success to false and never back to
                // true.
                success = true;
                failreason = "";
                EventDispatcher.Instance.RaiseStatus("开始转换:", StatusEventType.StartOp);
                Convert2Intex(ref success, ref failreason, ref jobdata);
                // SetVITX and the TextBlocks belong to the UI thread. Invoke is synchronous, so
                // the worker waits until the lists are rebuilt before uploading.
                this.Dispatcher.Invoke(
                     new Action(
                     () =>
                     {
                         this.SetVITX.Merge(jobdata);
                         this.listVKFLFD.Text = "";
                         foreach (System.Data.DataRow dr_work in this.SetVITX.Tables["VKKOPF"].Rows)
                         {
                             // Each TextBlock is rebuilt from all rows now in SetVITX, not only
                             // this job's, one key per line followed by ";".
                             this.listVKFLFD.Text += dr_work["VKKAUFLFD"].ToString() + ";" + System.Environment.NewLine;
                         }
                         this.listVVFLFD.Text = "";
                         foreach (System.Data.DataRow dr_work in this.SetVITX.Tables["VVLIEF"].Rows)
                         {
                             this.listVVFLFD.Text += dr_work["VVLIEFSCH"].ToString() + ";" + System.Environment.NewLine;
                         }
                     }
                     )
                     );
                // A failed conversion is not uploaded; the log then shows failreason from
                // Convert2Intex.
                if (!success)
                {
                    _pass = false;
                }

                else
                {
                    _pass = Upload2Intex(ref jobdata);
                    // Raised after the upload whether or not it passed.
                    EventDispatcher.Instance.RaiseStatus("保存到Intex:", StatusEventType.OperationUpdate);
                }
                // On success the converted VKKOPF row gives the order key, otherwise the
                // unconverted VKKOPF_EXT row does; when conversion passed but the upload failed,
                // failreason is still empty.
                dr = success ? jobdata.Tables["VKKOPF"].Rows[0] : jobdata.Tables["VKKOPF_EXT"].Rows[0];
                WritePFLog(_pass, failreason, dr);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Logs the order as mandant-KRS-LFD; an unconverted header from btnAddNewOrder_Click gives
        /// "00-" plus VKKAUFKRS plus "-*". A missing column is logged as an error instead.
        /// </summary>
        public void WritePFLog(bool pass, string reason, System.Data.DataRow dwLog)
        {
            try
            {
                string order = dwLog["VKKMANDANT"].ToString() + "-" + dwLog["VKKAUFKRS"].ToString() + "-" + dwLog["VKKAUFLFD"].ToString();
                Tracer.Info("订单" + order, pass ? "成功" : "失败:" + reason);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        #endregion
        #region 界面右键事件

        /// <summary>
        /// Setting the text to "N" clears isrun through IsRun_TextChanged; a run already in
        /// progress still drains the queue, but no new run or restart begins.
        /// </summary>
        private void btnStopRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.IsRun.Text = "N";
            btnAutoRun.Content = "自动";
        }

        /// <summary>
        /// Only the exact text "Y" enables runs; "y", " Y" or an empty box all disable them.
        /// </summary>
        private void IsRun_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            isrun = false;
            if (IsRun.Text == "Y")
                isrun = true;

        }
        #endregion

        /// <summary>
        /// Old _EXT rows are cleared so a load replaces earlier loads instead of appending;
        /// AcceptChanges then marks every SetData row as unchanged.
        /// </summary>
        private void butExcelLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Data.DataSet dsTemp = this.m_Data.LoadExcelVKVV();
            //加载数据前先清空数据
            if (this.SetData.Tables.Contains("VKKOPF_EXT"))
            {
                this.SetData.Tables["VKKOPF_EXT"].Clear();
            }
            if (this.SetData.Tables.Contains("VKPOS_EXT"))
            {
                this.SetData.Tables["VKPOS_EXT"].Clear();
            }

            this.SetData.Merge(dsTemp);
            this.SetData.AcceptChanges();
        }

    }

}

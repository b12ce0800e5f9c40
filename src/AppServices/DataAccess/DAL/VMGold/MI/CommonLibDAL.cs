/*
 * Serves the MI application's mixed queries on PostgreSQL through DataLib. These cover XIRR
 * transaction sets, NAV lookups, policy and member checks, LIC maturity and survival-benefit
 * reports, id generation, temporary tables, settings, menus and licence scheme data. xirrLibrary
 * starts as the same DataLib as dataLibrary, and SetAppDBName repoints it, so only the XIRR
 * queries that follow that call reach another database. Settings all come through GetSetting from
 * AppSetting, and GetIDs turns views into int arrays for the any(@p…) filters.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared.CommonLibrary;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.Common;
using Bralerio.Shared.VMGold.MI;
using Npgsql;

namespace Bralerio.AppServices.DataAccess.DAL.VMGold.MI
{
    public class CommonLibDAL : ICommonLibDAL
    {
        /// <summary>
        /// The number of policies a demo database may hold.
        /// </summary>
        private const int DEMO_POLICY_LIMIT = 25;
        /// <summary>
        /// The text ends after the LIC filter with a trailing space, so callers append further "and
        /// …" conditions. It yields only policy columns.
        /// </summary>
        private const string LIC_POLICIES = "select p.* from Policy p join Insurer i on i.InsuID = p.InsuID where i.InsuCode = 'LIC' ";

        private DataLib dataLibrary = null;
        /// <summary>
        /// Kept apart from dataLibrary so that the XIRR queries alone can be sent to another
        /// database.
        /// </summary>
        private DataLib xirrLibrary = null;

        public CommonLibDAL(DataLib datalib)
        {
            dataLibrary = datalib;
            xirrLibrary = datalib;
        }

        #region XIRR
        /// <summary>
        /// The XIRR queries that follow run on the named database of the same server.
        /// </summary>
        public void SetAppDBName(string appDBName)
        {
            // The builder keeps the server, credentials and other settings of the current
            // connection string and changes only the database.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(dataLibrary.ConnectionString);
            builder.Database = appDBName;
            xirrLibrary = new DataLib(builder.ConnectionString);
        }

        /// <summary>
        /// A zero insurer, policy or fund takes in every one.
        /// </summary>
        public DataTable GetXIRR(int insuID, int poliKey, int fundID, double marketValue, bool showVMProData)
        {
            // The ids bind to @p0 to @p2 and showVMProData to @p3. With no date given, no TranDate
            // bound is added.
            return GetXIRRData("(@p0 = 0 or p.InsuID = @p0) and (@p1 = 0 or t.PoliKey = @p1) and (@p2 = 0 or t.FundID = @p2)", insuID, poliKey, fundID, showVMProData, null);
        }

        public DataTable GetXIRR(int insuID, int poliKey, int fundID, double marketValue, bool showVMProData, DateTime tillDate)
        {
            // Same filter as the overload above, with tillDate bound as @p4 so that transactions
            // after it are left out.
            return GetXIRRData("(@p0 = 0 or p.InsuID = @p0) and (@p1 = 0 or t.PoliKey = @p1) and (@p2 = 0 or t.FundID = @p2)", insuID, poliKey, fundID, showVMProData, tillDate);
        }

        public DataTable GetXIRR(int groupMemberID, double marketValue, XIRRType xirrType, bool showVMProData)
        {
            return GetXIRR(groupMemberID, xirrType, showVMProData, null);
        }

        public DataTable GetXIRR(int groupMemberID, double marketValue, XIRRType xirrType, bool showVMProData, DateTime tillDate)
        {
            return GetXIRR(groupMemberID, xirrType, showVMProData, tillDate);
        }

        private DataTable GetXIRR(int groupMemberID, XIRRType xirrType, bool showVMProData, DateTime? tillDate)
        {
            // A group takes the policies of every member of the group; otherwise only the one
            // member's policies count. The two further ids passed below are 0 and are unused by
            // either filter.
            string filter = xirrType == XIRRType.Group ? "p.MembID in (select MembID from Member where GroupID = @p0)" : "p.MembID = @p0";
            return GetXIRRData(filter, groupMemberID, 0, 0, showVMProData, tillDate);
        }

        private DataTable GetXIRRData(string filter, int id0, int id1, int id2, bool showVMProData, DateTime? tillDate)
        {
            // When showVMProData is false, only transactions not marked IsVMPro are returned.
            // tillDate is always bound, as its default when absent, but is referenced only when
            // given. Ordering by TranID after the date keeps same-day transactions in a fixed
            // order.
            return xirrLibrary.GetDataTable("select t.TranDate, t.TranTypeID, t.Amount from PoliTran t join Policy p on p.PoliKey = t.PoliKey where " + filter +
                " and (@p3 or not t.IsVMPro)" + (tillDate.HasValue ? " and t.TranDate <= @p4" : "") + " order by t.TranDate, t.TranID",
                id0, id1, id2, showVMProData, tillDate.GetValueOrDefault().Date);
        }
        #endregion

        #region NAV
        public DateTime GetLastNAVDate()
        {
            return Convert.ToDateTime(dataLibrary.ExecuteScalar("select max(NAVDate) from NAV"));
        }

        public DateTime GetLastUpdatedNAVDate()
        {
            return Convert.ToDateTime(dataLibrary.ExecuteScalar("select max(UpdaDate) from NAV"));
        }

        /// <summary>
        /// The fund's NAV on or before the date; the given NAV where there is none.
        /// </summary>
        public double GetNAV(int fundID, DateTime transactionDate, double NAV)
        {
            // The time part of the date is dropped, so the latest NAV dated on or before that day
            // wins.
            object value = dataLibrary.ExecuteScalar("select NAV from NAV where FundID = @p0 and NAVDate <= @p1 order by NAVDate desc limit 1", fundID, transactionDate.Date);
            return value == null ? NAV : Convert.ToDouble(value);
        }

        public DataTable GetNAVTicker(object userID)
        {
            // The subquery gives each ticker fund's NAV of its latest date, or null where the fund
            // has no NAV row.
            return dataLibrary.GetDataTable("select f.FundName, (select n.NAV from NAV n where n.FundID = k.FundID order by n.NAVDate desc limit 1) as NAV " +
                "from NAVTicker k join Fund f on f.FundID = k.FundID where k.UserID = @p0 order by f.FundName", Convert.ToInt32(userID));
        }

        public DataTable GetNAVTickerData(object userID)
        {
            return dataLibrary.GetDataTable("select * from NAVTicker where UserID = @p0 order by FundID", Convert.ToInt32(userID));
        }
        #endregion

        #region Policies
        public int GetPolicyKey(int insurerID, string policyNo)
        {
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select PoliKey from Policy where InsuID = @p0 and PoliNo = @p1", insurerID, policyNo));
        }

        public bool IsPoliExistForInsu(int insuID)
        {
            // exists always yields a boolean, so the cast holds even when nothing matches.
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from Policy where InsuID = @p0)", insuID);
        }

        public bool IsPoliExistForInsu(string policyNo, int insuID)
        {
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from Policy where PoliNo = @p0 and InsuID = @p1)", policyNo, insuID);
        }

        public bool IsJointLifeAvailable(int productID)
        {
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from Product where ProdID = @p0 and JoinLife)", productID);
        }

        public DataTable GetProductCategory(int productId)
        {
            return dataLibrary.GetDataTable("select ProdID, ProdCate from Product where ProdID = @p0", productId);
        }

        /// <summary>
        /// Whether another rule has the same product, insurer, WEF date and policy-year band.
        /// </summary>
        public bool IsCommissionRateExist(DataRow masterRow)
        {
            // "is distinct from" treats a null CommID, as on a rule not yet saved, as different
            // from every row. A new rule is checked against all rules, while a saved one skips
            // itself.
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from CommissionRate where CommID is distinct from @p0 and ProdID = @p1 and InsuID = @p2 " +
                "and WEFDate = @p3 and PoliYearFrom = @p4 and PoliYearTo = @p5)", masterRow["CommID"], masterRow["ProdID"], masterRow["InsuID"],
                masterRow["WEFDate"], masterRow["PoliYearFrom"], masterRow["PoliYearTo"]);
        }
        #endregion

        #region Premium deposits
        public bool IsPremDepoOrRecordUpdated(int poliKey)
        {
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from PremDepo where PoliKey = @p0)", poliKey);
        }

        public object GetPolicyLastPremDepoDueDate(int poliKey)
        {
            // The raw scalar is returned unconverted, and max over no deposits is SQL null, so
            // callers must handle a result that is not a date.
            return dataLibrary.ExecuteScalar("select max(DueDate) from PremDepo where PoliKey = @p0", poliKey);
        }

        public int IsPremDepoEntryExist(DataRow masterRow)
        {
            // Returns the count, so 0 means no deposit for that policy and due date.
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select count(*) from PremDepo where PoliKey = @p0 and DueDate = @p1", masterRow["PoliKey"], masterRow["DueDate"]));
        }

        public DataTable GetCashOutTillDate(long poliKey, bool isVMProPolicy, DateTime tillDate)
        {
            // Only transactions whose IsVMPro equals the flag are returned, so the two kinds never
            // mix. The date bound is inclusive.
            return dataLibrary.GetDataTable("select TranDate, FundID, Amount from PoliTran where PoliKey = @p0 and TranTypeID = 3 and IsVMPro = @p1 and TranDate <= @p2 order by TranDate",
                (int)poliKey, isVMProPolicy, tillDate.Date);
        }
        #endregion

        #region Members and groups
        /// <summary>
        /// The members of the groups (GroupID) together with the members (MembID), once each.
        /// </summary>
        public DataTable GetGroupMembersTable(DataView dvGroups, DataView dvMembers)
        {
            // A null view gives an empty array, which matches nothing in any(), so that side adds
            // no members. With groups {2} and members {7}, the result is every member of group 2
            // plus member 7, each as one row even if member 7 is in group 2.
            return dataLibrary.GetDataTable("select MembID, MembName, GroupID from Member where GroupID = any(@p0) or MembID = any(@p1) order by MembID",
                GetIDs(dvGroups, "GroupID"), GetIDs(dvMembers, "MembID"));
        }

        public int GetHeadMembId(string groupCode)
        {
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select HeadMembID from MembGroup where GroupCode = @p0", groupCode));
        }

        public string GetGroupName(string groupCode)
        {
            return Convert.ToString(dataLibrary.ExecuteScalar("select GroupName from MembGroup where GroupCode = @p0", groupCode));
        }

        public DataRow GetCustomerAddressing(int membID)
        {
            return dataLibrary.GetDataRow("select MembID, Addressing from Member where MembID = @p0", membID);
        }

        public int GetCommBillId(string billCode, int agenID)
        {
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select CommBillID from CommBill where BillCode = @p0 and AgenID = @p1", billCode, agenID));
        }
        #endregion

        #region LIC reports
        public DataTable GetMembLICPolicies(DataTable dtMembers)
        {
            // Appends to LIC_POLICIES, which already holds the LIC filter.
            return dataLibrary.GetDataTable(LIC_POLICIES + "and p.MembID = any(@p0) order by p.PoliKey", GetIDs(dtMembers.DefaultView, "MembID"));
        }

        /// <summary>
        /// The members whose LIC policies of the status (and agency, where given) mature between
        /// the dates.
        /// </summary>
        public DataTable GetLICMaturityBeneficiaryMembers(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers)
        {
            // Maturity is CommDate plus Term years, cut to a date, and is compared inclusively.
            // For example, commencement 15/03/2005 with term 20 matures on 15/03/2025. A null
            // agency becomes "", which disables the agency filter. The in-subquery lists each
            // member once however many policies match.
            return dataLibrary.GetDataTable("select m.MembID, m.MembName from Member m where m.MembID in (select p.MembID from (" + LIC_POLICIES +
                "and p.PoliStatCode = @p2 and (@p3 = '' or p.AgenCode = @p3) and p.MembID = any(@p4)) p " +
                "where (p.CommDate + make_interval(years => p.Term))::date between @p0 and @p1) order by m.MembID",
                startDate.Date, endDate.Date, poliStatCode, strVMProAgency ?? "", GetIDs(dtMembers.DefaultView, "MembID"));
        }

        /// <summary>
        /// The survival benefits, from each policy's cash flows, that fall between the dates, for
        /// the LIC policies of the status (and agency, where given) of the members and of the
        /// maturity beneficiaries.
        /// </summary>
        public DataTable GetLICSurvivalBenefits(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers, DataTable dtMatuBeneMemb)
        {
            // Takes policies of either member list. The product join adds each policy's
            // CashFlowRuleID, which may be null.
            DataTable policies = dataLibrary.GetDataTable("select p.*, r.CashFlowRuleID from (" + LIC_POLICIES +
                "and p.PoliStatCode = @p0 and (@p1 = '' or p.AgenCode = @p1) and (p.MembID = any(@p2) or p.MembID = any(@p3))) p " +
                "join Product r on r.ProdID = p.ProdID order by p.PoliKey", poliStatCode, strVMProAgency ?? "",
                GetIDs(dtMembers.DefaultView, "MembID"), GetIDs(dtMatuBeneMemb.DefaultView, "MembID"));

            DataTable benefits = new DataTable("LICSurvivalBenefits");
            benefits.Columns.Add("PoliKey", typeof(int));
            benefits.Columns.Add("PoliNo", typeof(string));
            benefits.Columns.Add("MembID", typeof(int));
            benefits.Columns.Add("CashFlowDate", typeof(DateTime));
            benefits.Columns.Add("CashFlowAmou", typeof(double));
            ProductCashFlowH productCashFlowH = new ProductCashFlowH(dataLibrary);
            foreach (DataRow policy in policies.Rows)
            {
                // A product without a cash-flow rule gives no cash flows, so its policies add no
                // benefits.
                if (policy.IsNull("CashFlowRuleID"))
                    continue;
                // Term and PremTerm go through Convert.ToByte, which throws OverflowException for
                // values above 255.
                DataTable cashFlow = productCashFlowH.GetPolicyCashFlow(Convert.ToInt32(policy["CashFlowRuleID"]), Convert.ToDateTime(policy["CommDate"]), DateTime.MinValue,
                    Convert.ToByte(policy["Term"]), Convert.ToByte(policy["PremTerm"]), Convert.ToDouble(policy["SumAssu"]), Convert.ToDouble(policy["BasiPrem"]), Convert.ToString(policy["PaymMode"]));
                foreach (DataRow flow in cashFlow.Rows)
                {
                    DateTime flowDate = Convert.ToDateTime(flow["CashFlowDate"]);
                    // Only flows described exactly as "Survival Benefit" count. Both bounds are
                    // inclusive, with their time parts dropped.
                    if (Convert.ToString(flow["CashFlowDesc"]) == "Survival Benefit" && flowDate >= startDate.Date && flowDate <= endDate.Date)
                        benefits.Rows.Add(policy["PoliKey"], policy["PoliNo"], policy["MembID"], flowDate, flow["CashFlowAmou"]);
                }
            }
            return benefits;
        }
        #endregion

        #region IDs and temporary tables
        public int GetNewID(IDbTransaction transaction)
        {
            // A sequence value is never handed out twice, even when the transaction that drew it
            // rolls back.
            return Convert.ToInt32(dataLibrary.ExecuteScalar(transaction, "select nextval('NewID')"));
        }

        /// <summary>
        /// One more than the column's highest value. The names are looked up in the catalogue
        /// first, and only the catalogue's names reach the SQL.
        /// </summary>
        public int GetMasterNewID(string tableName, string columName, IDbTransaction transaction)
        {
            // The names are lowered because unquoted PostgreSQL identifiers are stored in lower
            // case; a table or column created with capitals in quotes is not found.
            DataTable column = dataLibrary.GetDataTable(transaction, "select table_name, column_name from information_schema.columns " +
                "where table_schema = current_schema() and table_name = lower(@p0) and column_name = lower(@p1)", tableName, columName);
            if (column.Rows.Count == 0)
                throw new Bralerio.AppServices.Exception.Exception("No column " + columName + " in table " + tableName);
            // coalesce makes an empty table start at 1; a highest value of 41 gives 42. The
            // catalogue's names are quoted by Quote before being joined into the SQL.
            return Convert.ToInt32(dataLibrary.ExecuteScalar(transaction, "select coalesce(max(" + Quote(column.Rows[0]["column_name"]) + "), 0) + 1 from " + Quote(column.Rows[0]["table_name"])));
        }

        /// <summary>
        /// Wraps the single column in an array and uses the table's default view.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName)
        {
            return CreateTempTable(conn, tableName, tblID.DefaultView, new string[] { columnName });
        }

        public string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName)
        {
            return CreateTempTable(conn, tableName, viewID, new string[] { columnName });
        }

        /// <summary>
        /// Creates a temporary table on the caller's connection holding the view's values of the
        /// columns, and returns its name for the caller's later queries on that connection.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string[] columnName)
        {
            string[] columns = new string[columnName.Length];
            string[] values = new string[columnName.Length];
            for (int i = 0; i < columnName.Length; i++)
            {
                // Names are joined into the SQL, so Name rejects any that is not a plain
                // identifier. The SQL type follows the view column's .NET type; an Int32 column
                // becomes bigint.
                columns[i] = Name(columnName[i]) + " " + GetSqlType(viewID.Table.Columns[columnName[i]].DataType);
                values[i] = "@p" + i;
            }
            // A temporary table lasts for the connection's session, so creating the same name
            // twice on one connection fails.
            using (NpgsqlCommand command = new NpgsqlCommand("create temp table " + Name(tableName) + " (" + string.Join(", ", columns) + ")", (NpgsqlConnection)conn))
            {
                command.ExecuteNonQuery();
                // One command is reused for every row, and clearing its parameters first stops a
                // row from carrying the previous row's values.
                command.CommandText = "insert into " + Name(tableName) + " values (" + string.Join(", ", values) + ")";
                // Walking the view inserts only the rows that pass its filter, in its sort order.
                foreach (DataRowView row in viewID)
                {
                    command.Parameters.Clear();
                    for (int i = 0; i < columnName.Length; i++)
                        command.Parameters.AddWithValue("p" + i, row[columnName[i]]);
                    command.ExecuteNonQuery();
                }
            }
            // The name is returned as given; it passed Name above.
            return tableName;
        }
        #endregion

        #region Settings
        public string GetBackupPath()
        {
            return GetSetting("BackupPath");
        }

        public byte GetBackupNoOfDays()
        {
            byte days;
            // A failed parse leaves 0, so a missing, non-numeric or over-255 setting reads as 0
            // days.
            byte.TryParse(GetSetting("BackupNoOfDays"), out days);
            return days;
        }

        /// <summary>
        /// Not due with no backup path, no number of days, or a backup within the days; else due,
        /// or due with no backup mail addresses set.
        /// </summary>
        public int TakeDataBackup()
        {
            byte days = GetBackupNoOfDays();
            // An empty path or 0 days means no backup is required. With 7 days and a backup logged
            // 3 days ago, the backup is not yet due.
            if (GetBackupPath() == "" || days == 0 ||
                (bool)dataLibrary.ExecuteScalar("select exists (select 1 from BackupLog where BackupDate > now() - make_interval(days => @p0))", (int)days))
                return (int)BackUpValidation.BackUpNotDueOrNotReqd;
            // GetSetting yields "" for a missing setting, so Trim cannot meet null here.
            if (GetSetting("BackupMailIDs").Trim() == "")
                return (int)BackUpValidation.BackUpIsDueButNoMails;
            return (int)BackUpValidation.BackUpIsDue;
        }

        public string GetCompanyName()
        {
            return GetSetting("CompanyName");
        }

        public DataTable GetAgencyData()
        {
            return dataLibrary.GetDataTable("select * from Agency order by AgenID");
        }

        public DataTable GetLetterHead()
        {
            return dataLibrary.GetDataTable("select * from LetterHead order by LineNumb");
        }

        public DataTable GetServerHostName()
        {
            // inet_server_addr is null on a Unix-socket connection, and coalesce then gives
            // 'localhost'.
            return dataLibrary.GetDataTable("select coalesce(host(inet_server_addr()), 'localhost') as HostName");
        }

        public DataTable GetCurrentDBVersion()
        {
            // The row with the latest UpdaDate is taken as the current version.
            return dataLibrary.GetDataTable("select MajorVer, MinorVer, BuildVer from DBVersion order by UpdaDate desc limit 1");
        }

        /// <summary>
        /// The least database version that the application version needs.
        /// </summary>
        public DataTable GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion)
        {
            // The byte versions are passed as int so they match the integer columns.
            return dataLibrary.GetDataTable("select MinMajorVer, MinMinorVer, MinBuildVer from MinDBVersion where ApplMajorVer = @p0 and ApplMinorVer = @p1 and ApplBuildVer = @p2",
                (int)applMajorVer, (int)applMinorVer, (int)applBuildVersion);
        }

        /// <summary>
        /// The checksum of the scheme data as it stands now.
        /// </summary>
        public string GetCurrentCheckSum()
        {
            // Rows are joined in ScheID order, with '~' between fields and '|' between rows, and
            // null infos become ''. Any changed field changes the md5, and an empty table hashes
            // ''.
            return Convert.ToString(dataLibrary.ExecuteScalar("select md5(coalesce(string_agg(ScheID || '~' || coalesce(ScheInfo, '') || '~' || coalesce(OtheInfo, '') || '~' || LiceType, '|' order by ScheID), '')) from SchemeData"));
        }

        public string GetCheckSumData()
        {
            return GetSetting("CheckSum");
        }

        public bool HideSMSAndPortfolioMenu(bool hide)
        {
            // The non-short-circuit & updates both menus even when the first update fails, and is
            // true only if both succeed.
            return SetMenuVisible(AddonLicenseType.SMS, !hide) & SetMenuVisible(AddonLicenseType.Portfolio, !hide);
        }

        public bool HideSMSMenu(bool hide)
        {
            return SetMenuVisible(AddonLicenseType.SMS, !hide);
        }

        public void HidePortFolioMenu(bool hide)
        {
            SetMenuVisible(AddonLicenseType.Portfolio, !hide);
        }

        public void ShowHideCustomerLoginMenu(bool showCustomerLogin)
        {
            SetMenuVisible(AddonLicenseType.CustomerLogin, showCustomerLogin);
        }

        public bool IsReportScheduleIntimation(int scheduleConfID)
        {
            return (bool)dataLibrary.ExecuteScalar("select exists (select 1 from ReportSchedule where ScheConfID = @p0 and Intimation)", scheduleConfID);
        }

        public bool SaveTempScheduleConfig(string tempScheduleConfig, int scheduleId)
        {
            // True when a schedule with that id exists to be updated.
            return dataLibrary.ExecuteNonQuery("update ReportSchedule set TempScheConf = @p0 where ScheConfID = @p1", tempScheduleConfig, scheduleId) > 0;
        }

        public DataSet GetTheme()
        {
            DataSet theme = new DataSet("Theme");
            theme.Tables.Add(dataLibrary.GetDataTable("select * from Theme order by ThemeID"));
            return theme;
        }

        public DataTable GetFlashFilesTable(int miApplTypeID)
        {
            return dataLibrary.GetDataTable("select FileName from FlashFile where ApplTypeID = @p0 order by FlashFileID", miApplTypeID);
        }

        public bool ClearDEForm()
        {
            // Deletes every row and returns true whatever the count.
            dataLibrary.ExecuteNonQuery("delete from DEForm");
            return true;
        }

        public bool UpdateLastImportDate(int structureID, DateTime lastImportDate)
        {
            return dataLibrary.ExecuteNonQuery("update ImportStructure set LastImportDate = @p0 where StructureID = @p1", lastImportDate, structureID) > 0;
        }
        #endregion

        #region Licence data
        /// <summary>
        /// Saves the scheme data of the licence type, in place of any saved before for it.
        /// </summary>
        public void SaveSchemeData(string scheInfo, string otheInfo, LicenseType licenseType)
        {
            // The upsert needs a unique constraint on LiceType. A second save for the same type
            // replaces both infos and keeps the row's ScheID.
            dataLibrary.ExecuteNonQuery("insert into SchemeData (ScheInfo, OtheInfo, LiceType) values (@p0, @p1, @p2) " +
                "on conflict (LiceType) do update set ScheInfo = excluded.ScheInfo, OtheInfo = excluded.OtheInfo", scheInfo, otheInfo, (int)licenseType);
        }

        public DataRow GetSchemeData(int schemeId)
        {
            return dataLibrary.GetDataRow("select * from SchemeData where ScheID = @p0", schemeId);
        }

        public DataRow GetSchemeData(string scheInfo)
        {
            return dataLibrary.GetDataRow("select * from SchemeData where ScheInfo = @p0", scheInfo);
        }

        public bool IsVmproInstalled()
        {
            bool installed;
            // Only "true" or "false", in any case, parse; anything else, including a missing
            // setting, reads as false.
            bool.TryParse(GetSetting("VMProInstalled"), out installed);
            return installed;
        }

        /// <summary>
        /// Whether the database holds more policies than a demo may.
        /// </summary>
        public bool IsDemoOverFlow()
        {
            // 25 policies is still within the limit; 26 overflows.
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select count(*) from Policy")) > DEMO_POLICY_LIMIT;
        }
        #endregion

        #region Private Methods
        private string GetSetting(string settName)
        {
            // Convert.ToString turns null or DBNull into "", so a missing setting reads as "" and
            // never as null.
            return Convert.ToString(dataLibrary.ExecuteScalar("select SettValu from AppSetting where SettName = @p0", settName));
        }

        private bool SetMenuVisible(AddonLicenseType menu, bool visible)
        {
            // PostgreSQL counts both the insert and the conflict update as one row, so true means
            // the menu row now holds the value.
            return dataLibrary.ExecuteNonQuery("insert into MenuSetting (MenuName, IsVisible) values (@p0, @p1) on conflict (MenuName) do update set IsVisible = excluded.IsVisible",
                menu.ToString(), visible) == 1;
        }

        private static int[] GetIDs(DataView view, string columnName)
        {
            if (view == null)
                return new int[0];
            int[] ids = new int[view.Count];
            // A null value in the column makes Convert.ToInt32 throw.
            for (int i = 0; i < view.Count; i++)
                ids[i] = Convert.ToInt32(view[i][columnName]);
            return ids;
        }

        private static string Quote(object name)
        {
            // Embedded double quotes are doubled: a"b becomes "a""b".
            return "\"" + Convert.ToString(name).Replace("\"", "\"\"") + "\"";
        }

        private static string Name(string name)
        {
            // The name must start with a letter or underscore and hold only letters, digits and
            // underscores: tmp_ids passes, while ids;drop throws.
            if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
                throw new Bralerio.AppServices.Exception.Exception("Invalid name " + name);
            return name;
        }

        private static string GetSqlType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                // Signed integers map to bigint, floating and decimal types to numeric, and any
                // other type, unsigned integers and strings included, to text.
                case TypeCode.Byte: case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Int64: return "bigint";
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return "numeric";
                case TypeCode.DateTime: return "timestamp";
                case TypeCode.Boolean: return "boolean";
                default: return "text";
            }
        }
        #endregion
    }
}

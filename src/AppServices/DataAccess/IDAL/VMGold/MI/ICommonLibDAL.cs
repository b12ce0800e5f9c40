/*
 * Contract for the shared MI data calls that belong to no single calculator: XIRR tables, NAV
 * lookups, policy and premium deposit checks, group and member lookups, new IDs and temporary
 * tables, backup and database version checks, menu visibility, schedules and scheme data. Most
 * results come back as ADO.NET DataTable, DataRow or DataSet objects rather than typed models.
 */
using System;
using System.Data;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI
{
    public interface ICommonLibDAL
    {
        void SetAppDBName(string appDBName);
        /// <summary>
        /// Four XIRR overloads: per policy and fund by insurer and policy key, or by groupMemberID
        /// with XIRRType choosing Member or Group; each pair adds a tillDate cut-off. The market
        /// value comes from the caller.
        /// </summary>
        DataTable GetXIRR(int insuID, int poliKey, int fundID, double marketValue, bool showVMProData);
        DataTable GetXIRR(int insuID, int poliKey, int fundID, double marketValue, bool showVMProData, DateTime tillDate);
        DataTable GetXIRR(int groupMemberID, double marketValue, XIRRType xirrType, bool showVMProData);
        DataTable GetXIRR(int groupMemberID, double marketValue, XIRRType xirrType, bool showVMProData, DateTime tillDate);

        DateTime GetLastNAVDate();
        DateTime GetLastUpdatedNAVDate();
        double GetNAV(int fundID, DateTime transactionDate, double NAV);
        DataTable GetNAVTicker(object userID);
        DataTable GetNAVTickerData(object userID);

        int GetPolicyKey(int insurerID, string policyNo);
        bool IsPoliExistForInsu(int insuID);
        bool IsPoliExistForInsu(string policyNo, int insuID);
        bool IsJointLifeAvailable(int productID);
        DataTable GetProductCategory(int productId);
        bool IsCommissionRateExist(DataRow masterRow);

        bool IsPremDepoOrRecordUpdated(int poliKey);
        object GetPolicyLastPremDepoDueDate(int poliKey);
        int IsPremDepoEntryExist(DataRow masterRow);
        DataTable GetCashOutTillDate(long poliKey, bool isVMProPolicy, DateTime tillDate);

        DataTable GetGroupMembersTable(DataView dvGroups, DataView dvMembers);
        int GetHeadMembId(string groupCode);
        string GetGroupName(string groupCode);
        DataRow GetCustomerAddressing(int membID);
        int GetCommBillId(string billCode, int agenID);

        DataTable GetMembLICPolicies(DataTable dtMembers);
        DataTable GetLICMaturityBeneficiaryMembers(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers);
        DataTable GetLICSurvivalBenefits(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers, DataTable dtMatuBeneMemb);

        /// <summary>
        /// Both ID calls take the caller's transaction, so an ID can be taken within the same
        /// transaction as the rows that use it.
        /// </summary>
        int GetNewID(IDbTransaction transaction);
        int GetMasterNewID(string tableName, string columName, IDbTransaction transaction);
        /// <summary>
        /// The IDs come from a DataTable column, a DataView column or several DataView columns.
        /// PostgreSQL temporary tables exist only in the session that made them, so later queries
        /// on the table must run on the same conn.
        /// </summary>
        string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName);
        string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName);
        string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string[] columnName);

        string GetBackupPath();
        /// <summary>
        /// The backup day count is a byte, so it lies between 0 and 255; TakeDataBackup's int is
        /// read as a BackUpValidation value.
        /// </summary>
        byte GetBackupNoOfDays();
        int TakeDataBackup();
        string GetCompanyName();
        DataTable GetAgencyData();
        DataTable GetLetterHead();
        DataTable GetServerHostName();
        DataTable GetCurrentDBVersion();
        /// <summary>
        /// Each application version part is passed as a byte, 0 to 255.
        /// </summary>
        DataTable GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion);
        string GetCurrentCheckSum();
        string GetCheckSumData();

        /// <summary>
        /// The two SMS calls report success as bool, the other two return nothing;
        /// ShowHideCustomerLoginMenu's flag means show, the opposite of the hide flags.
        /// </summary>
        bool HideSMSAndPortfolioMenu(bool hide);
        bool HideSMSMenu(bool hide);
        void HidePortFolioMenu(bool hide);
        void ShowHideCustomerLoginMenu(bool showCustomerLogin);

        bool IsReportScheduleIntimation(int scheduleConfID);
        bool SaveTempScheduleConfig(string tempScheduleConfig, int scheduleId);
        DataSet GetTheme();
        DataTable GetFlashFilesTable(int miApplTypeID);
        bool ClearDEForm();
        bool UpdateLastImportDate(int structureID, DateTime lastImportDate);

        /// <summary>
        /// Scheme data is saved under a LicenseType, Licensed or Demo, and read back either by
        /// scheme id or by its scheInfo string.
        /// </summary>
        void SaveSchemeData(string scheInfo, string otheInfo, LicenseType licenseType);
        DataRow GetSchemeData(int schemeId);
        DataRow GetSchemeData(string scheInfo);
        bool IsVmproInstalled();
        bool IsDemoOverFlow();
    }
}

/*
 * Provides a business layer over a common data access object. Most methods create the
 * ICommonLibDAL once, forward their arguments to it and return its result. The DAL is built lazily
 * by CreateDALInstance from the DataLib given at construction, then cached in iCommonLib for the
 * object's lifetime, so every forwarding method depends on that call running first. The try/catch
 * wrappers rethrow the application's own exception type and wrap any other exception in it with a
 * message prefix. Methods without a try block, or with a bare catch, let exceptions pass
 * unchanged. A few methods do their own work: GetNavTicker and GetFlashFilesString build joined
 * strings, TakeDataBackup turns a status code into a yes/no (possibly by asking the user),
 * GetApplicationType decodes an encrypted setting into a licence type, and the GetXIRR overloads
 * build a fresh XIRR helper on each call.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;
using System.Configuration;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MI;
using Bralerio.Windows.Forms.InfragisticsExtended;
using System.Windows.Forms;
using WinForm = global::System.Windows.Forms;
namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
    /// <summary>
    /// Apart from the cached DAL, the class keeps no state between calls. Every call made through
    /// one instance therefore shares the same DAL, which is bound to the DataLib passed to the
    /// constructor.
    /// </summary>
    public class CommonLibBL
    {

        #region ====Private Field Declaration

        /// <summary>
        /// Database name that is passed only to the XIRR helpers. It stays empty when the
        /// one-argument constructor is used.
        /// </summary>
        private string appDBName = "";
        /// <summary>
        /// Cached DAL. It is null until the first CreateDALInstance call and is reused by every
        /// later forwarding call on this instance.
        /// </summary>
        private ICommonLibDAL iCommonLib = null;
        /// <summary>
        /// Stored as given, with no null check. It is handed both to the DAL factory and to each
        /// XIRR helper.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        private const string REGISTRY_PATH = @"Software\Microsoft\Windows\CurrentVersion";
        /// <summary>
        /// Registry value name given to CustomerInfo when the licence key and serial code are read.
        /// </summary>
        private const string REGISTRY_KEY_NAME = "MSMP";
        /// <summary>
        /// Key given to Security.Decrypt256 when GetApplicationType decrypts the product-key
        /// setting.
        /// </summary>
        private const string KEY = "<ENCRYPTION_KEY>";

        #endregion

        #region ====Constructors
        /// <summary>
        /// Leaves appDBName empty, so any XIRR call made through this instance receives an empty
        /// database name.
        /// </summary>
        public CommonLibBL(DataLib datalib)
        {
            this.dataLibrary = datalib;
        }
        /// <summary>
        /// Use this constructor when XIRR values are needed, because appDBName is forwarded to each
        /// XIRR helper this instance creates.
        /// </summary>
        public CommonLibBL(string appDBName, DataLib datalib)
        {
            this.appDBName = appDBName;
            this.dataLibrary = datalib;
        }
        #endregion

        #region ====Public Methods

        /// <summary>
        /// Shows the pattern shared by the wrapped methods: make sure the DAL exists, forward the
        /// call, rethrow application exceptions as they are, and wrap any other exception with a
        /// message naming this class.
        /// </summary>
        public DateTime GetLastNAVDate()
        {
            try
            {
                // Must run before iCommonLib is used on the next line; on a new instance the field
                // would still be null.
                CreateDALInstance();
                return iCommonLib.GetLastNAVDate();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                // The caught exception is kept as the inner exception; only its message is
                // appended to the fixed prefix text.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetLastNAVDate " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the DAL's backup path string unchanged; no check is made here that the path
        /// exists.
        /// </summary>
        public string GetBackupPath()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetBackupPath();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetBackupPath " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The return type is byte, so the day count can only range from 0 to 255.
        /// </summary>
        public byte GetBackupNoOfDays()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetBackupNoOfDays();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetBackupNoOfDays " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The answer comes from the DAL for the given product ID and is not cached here.
        /// </summary>
        public bool IsJointLifeAvailable(int productID)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.IsJointLifeAvailable(productID);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.IsJointLifeAvailable " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Looks up the key from both the insurer ID and the policy number. What comes back when no
        /// policy matches is decided by the DAL.
        /// </summary>
        public int GetPolicyKey(int insurerID, string policyNo)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetPolicyKey(insurerID, policyNo);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetPolicyKey " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Kept separate from GetLastNAVDate; the two forward to different DAL methods and can
        /// return different dates.
        /// </summary>
        public DateTime GetLastUpdatedNAVDate()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetLastUpdatedNAVDate();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetLastUpdatedNAVDate " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the DAL's table as is; callers read its columns directly.
        /// </summary>
        public DataTable GetLetterHead()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetLetterHead();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetLetterHead()" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns a table rather than a single string, so callers pick the value out of its rows.
        /// </summary>
        public DataTable GetServerHostName()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetServerHostName();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetServerHostName()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the DAL's current checksum string. Comparing it with GetCheckSumData is left to
        /// callers.
        /// </summary>
        public string GetCurrentCheckSum()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetCurrentCheckSum();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCurrentCheckSum()" + ex.Message, ex);
            }
        }

        public string GetCheckSumData()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetCheckSumData();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The CreateTempTable overloads differ only in where the IDs come from: a DataTable here,
        /// a DataView below, and a DataView with several columns further down. The caller's
        /// connection is passed through unchanged, and the returned string comes from the DAL.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.CreateTempTable(conn, tableName, tblID, columnName);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Same as the DataTable overload, but the IDs come from a DataView. Any filter or sort the
        /// caller set on the view goes along with it.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.CreateTempTable(conn, tableName, viewID, columnName);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Does not use the DAL. A new CustomerInfo is built for each call and its result is
        /// returned. The bare catch rethrows unchanged, so exceptions keep their original type,
        /// unlike in the wrapped DAL methods.
        /// </summary>
        public string GetCustomerInfo(string encryptkeyForCustomerInfo, string serialCode, string licenceKey)
        {
            CustomerInfo objCustomerInfo = null;

            try
            {
                objCustomerInfo = new CustomerInfo();
                return objCustomerInfo.GetCustomerInfo(encryptkeyForCustomerInfo, serialCode, licenceKey);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only drops this method's reference; it has no effect on the string already
                // returned.
                objCustomerInfo = null;
            }
        }


        /// <summary>
        /// The NAV argument is passed along with the fund and date; the DAL decides how it affects
        /// the returned value.
        /// </summary>
        public double GetNAV(int fundID, DateTime transactionDate, double NAV)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetNAV(fundID, transactionDate, NAV);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds one line from the DAL's ticker table as "FundName : NAV" pairs separated by ", ".
        /// For example, rows (Alpha, 10.5) and (Beta, 20) give "Alpha : 10.5, Beta : 20", and an
        /// empty table gives "".
        /// </summary>
        public string GetNavTicker(object userID)
        {
            DataTable dt = null;
            string strNavTicker = "";
            try
            {
                CreateDALInstance();
                // A null table would make the loop throw NullReferenceException, which the second
                // catch then wraps.
                dt = iCommonLib.GetNAVTicker(userID);
                foreach (DataRow dr in dt.Rows)
                {
                    // After the first row the string always contains " : ", so this check is true
                    // from the second row on and the first pair gets no leading separator.
                    if (strNavTicker.Trim() != "")
                    {
                        strNavTicker += ", ";
                    }
                    // A DBNull column adds empty text, so a row with no NAV produces "Name : ".
                    strNavTicker = strNavTicker + dr["FundName"] + " : " + dr["NAV"];
                }
                return strNavTicker;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetNavTicker()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the ticker table unformatted, where GetNavTicker flattens the table from the
        /// DAL's GetNAVTicker into a string.
        /// </summary>
        public DataTable GetNAVTickerData(object userID)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetNAVTickerData(userID);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetNavTickerData" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the version as a table; callers read its parts from the row.
        /// </summary>
        public DataTable GetCurrentDBVersion()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetCurrentDBVersion();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Each application version part is a byte, so the values passed in are limited to 0 to
        /// 255.
        /// </summary>
        public DataTable GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetMinDBVersion(applMajorVer, applMinorVer, applBuildVersion);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetCheckSumData()" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The caller's transaction is passed through, so the caller stays responsible for
        /// committing it or rolling it back.
        /// </summary>
        public int GetNewID(IDbTransaction transaction)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetNewID(transaction);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetNewID()" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The table and column names come from the caller and go to the DAL as given, together
        /// with the caller's transaction.
        /// </summary>
        public int GetMasterNewID(string tableName, string columName, IDbTransaction transaction)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetMasterNewID(tableName, columName, transaction);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MF.CommonLibBL.GetMasterNewID()" + ex.Message, ex);
            }
        }

        #region IsVmproInstalled
        /// <summary>
        /// Forwards to the DAL and returns its answer unchanged.
        /// </summary>
        public bool IsVmproInstalled()
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.IsVmproInstalled();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.ValidVmproUser()" + ex.Message, ex);
            }
        }
        #endregion IsVmproInstalled

        /// <summary>
        /// The whole master row is passed; the DAL decides which columns it reads.
        /// </summary>
        public bool IsCommissionRateExist(DataRow masterRow)
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.IsCommissionRateExist(masterRow);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.IsCommissionRateExist " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns nothing, so a failure shows up only as an exception. The licence type is passed
        /// along with both strings.
        /// </summary>
        public void SaveSchemeData(string scheInfo, string otheInfo, LicenseType licenseType)
        {
            try
            {
                this.CreateDALInstance();
                this.iCommonLib.SaveSchemeData(scheInfo, otheInfo, licenseType);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MF.CommonLibBL.SaveSchemeData()" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Lookup by numeric ID. The overload below looks up by the scheme string instead.
        /// </summary>
        public DataRow GetSchemeData(int schemeId)
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.GetSchemeData(schemeId);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetSchemeData()" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Same as the ID overload, but keyed by the scheme string.
        /// </summary>
        public DataRow GetSchemeData(string scheInfo)
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.GetSchemeData(scheInfo);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetSchemeData()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the DAL's company name string unchanged.
        /// </summary>
        public string GetCompanyName()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetCompanyName();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MF.CommonLibBL.GetCompanyName()" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Asks the DAL for a backup status code and turns it into whether a backup should go
        /// ahead. It has no try/catch, so exceptions from reading the configuration or from the DAL
        /// reach the caller unchanged.
        /// </summary>
        public bool TakeDataBackup()
        {
            int returnValue = 0;
            string appName = "";
            bool isBackedUp = false;

            // If the AppName setting is missing, the indexer returns null and ToString throws
            // NullReferenceException. The setting is read even on paths that never show the
            // dialog.
            appName = System.Configuration.ConfigurationManager.AppSettings["AppName"].ToString();
            this.CreateDALInstance();
            returnValue = iCommonLib.TakeDataBackup();


            // For example, a code equal to BackUpIsDue returns true with no prompt. Any code that
            // matches none of the three listed values returns false.
            switch (returnValue)
            {
                case (int)BackUpValidation.BackUpNotDueOrNotReqd:
                    {
                        isBackedUp = false;
                        break;
                    }
                case (int)BackUpValidation.BackUpIsDue:
                    {
                        isBackedUp = true;
                        break;
                    }

                case (int)BackUpValidation.BackUpIsDueButNoMails:
                    {
                        // Only this status asks the user. The default button is No, so pressing
                        // Enter declines the backup.
                        if (Bralerio.Windows.Forms.InfragisticsExtended.UltraMessageBox.Show("Do you want to take backup ?", appName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == WinForm.DialogResult.Yes)
                        { isBackedUp = true; }
                        else
                        { isBackedUp = false; }
                        break;
                    }
                default:
                    {
                        isBackedUp = false;
                        break;
                    }
            }
            return isBackedUp;
        }


        /// <summary>
        /// This method and the forwarding methods after it call the DAL with no try/catch, so DAL
        /// exceptions reach the caller in their original type.
        /// </summary>
        public bool IsPoliExistForInsu(int InsuID)
        {
            this.CreateDALInstance();
            return iCommonLib.IsPoliExistForInsu(InsuID);
        }

        /// <summary>
        /// Overload that checks one specific policy number for the insurer instead of any policy.
        /// </summary>
        public bool IsPoliExistForInsu(string policyNo, int insuID)
        {
            this.CreateDALInstance();
            return iCommonLib.IsPoliExistForInsu(policyNo, insuID);
        }

        /// <summary>
        /// The date range, agency string, status code and both member tables go straight to the
        /// DAL. The tables are reference objects, so any change the DAL makes to them is visible to
        /// the caller.
        /// </summary>
        public DataTable GetLICSurvivalBenefits(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers, DataTable dtMatuBeneMemb)
        {
            this.CreateDALInstance();
            return iCommonLib.GetLICSurvivalBenefits(startDate, endDate, strVMProAgency, poliStatCode, dtMembers, dtMatuBeneMemb);
        }

        /// <summary>
        /// Takes the same filters as GetLICSurvivalBenefits, minus the second member table, and
        /// returns the DAL's table.
        /// </summary>
        public DataTable GetLICMaturityBeneficiaryMembers(DateTime startDate, DateTime endDate, string strVMProAgency, string poliStatCode, DataTable dtMembers)
        {
            this.CreateDALInstance();
            return iCommonLib.GetLICMaturityBeneficiaryMembers(startDate, endDate, strVMProAgency, poliStatCode, dtMembers);
        }

        /// <summary>
        /// Passes the caller's member table to the DAL and returns a new table from it.
        /// </summary>
        public DataTable GetMembLICPolicies(DataTable dtMembers)
        {
            this.CreateDALInstance();
            return iCommonLib.GetMembLICPolicies(dtMembers);
        }


        /// <summary>
        /// Both views are passed as they are, so their current filter and sort settings go with
        /// them.
        /// </summary>
        public DataTable GetGroupMembersTable(DataView dvGroups, DataView dvMembers)
        {
            this.CreateDALInstance();
            return iCommonLib.GetGroupMembersTable(dvGroups, dvMembers);
        }

        /// <summary>
        /// Overload taking several column names. Unlike the single-column overloads, it is not
        /// wrapped in try/catch.
        /// </summary>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string[] columnName)
        {
            this.CreateDALInstance();
            return iCommonLib.CreateTempTable(conn, tableName, viewID, columnName);
        }

        /// <summary>
        /// Looks up by group code and returns the DAL's int unchanged.
        /// </summary>
        public int GetHeadMembId(string groupCode)
        {
            this.CreateDALInstance();
            return iCommonLib.GetHeadMembId(groupCode);
        }


        /// <summary>
        /// The bill code is looked up together with the agent ID, so the same code can resolve
        /// differently for different agents.
        /// </summary>
        public int GetCommBillId(string billCode, int agenID)
        {
            this.CreateDALInstance();
            return iCommonLib.GetCommBillId(billCode, agenID);
        }


        /// <summary>
        /// Returns the DAL's name for the group code unchanged.
        /// </summary>
        public string GetGroupName(string groupCode)
        {
            this.CreateDALInstance();
            return iCommonLib.GetGroupName(groupCode);
        }


        /// <summary>
        /// Returns the bool the DAL reports; HidePortFolioMenu below returns nothing.
        /// </summary>
        public bool HideSMSAndPortfolioMenu(bool hide)
        {
            this.CreateDALInstance();

            return iCommonLib.HideSMSAndPortfolioMenu(hide);
        }

        /// <summary>
        /// Like HideSMSAndPortfolioMenu, but only for the SMS menu; it also returns the DAL's bool.
        /// </summary>
        public bool HideSMSMenu(bool hide)
        {
            this.CreateDALInstance();

            return iCommonLib.HideSMSMenu(hide);
        }

        /// <summary>
        /// Returns void, so the caller gets no result beyond an exception on failure.
        /// </summary>
        public void HidePortFolioMenu(bool hide)
        {
            this.CreateDALInstance();
            iCommonLib.HidePortFolioMenu(hide);
        }

        /// <summary>
        /// Forwards the policy key and returns the DAL's yes/no answer.
        /// </summary>
        public bool IsPremDepoOrRecordUpdated(int PoliKey)
        {
            this.CreateDALInstance();
            return iCommonLib.IsPremDepoOrRecordUpdated(PoliKey);
        }

        /// <summary>
        /// The return type is object, so callers must check the runtime type before casting it to a
        /// date.
        /// </summary>
        public object GetPolicyLastPremDepoDueDate(int PoliKey)
        {
            this.CreateDALInstance();
            return iCommonLib.GetPolicyLastPremDepoDueDate(PoliKey);
        }
        /// <summary>
        /// Forwards to the DAL with no arguments and returns its flag.
        /// </summary>
        public bool IsDemoOverFlow()
        {
            this.CreateDALInstance();
            return iCommonLib.IsDemoOverFlow();
        }


        /// <summary>
        /// Returns a table rather than a single value for the product ID.
        /// </summary>
        public DataTable GetProductCategory(int productId)
        {
            this.CreateDALInstance();
            return iCommonLib.GetProductCategory(productId);
        }


        /// <summary>
        /// Forwards the schedule configuration ID and returns the DAL's answer.
        /// </summary>
        public bool IsReportScheduleIntimation(int scheduleConfID)
        {
            this.CreateDALInstance();
            return iCommonLib.IsReportScheduleIntimation(scheduleConfID);
        }

        /// <summary>
        /// poliKey is a long here, while the other policy methods in this class take int.
        /// </summary>
        public DataTable GetCashOutTillDate(long poliKey, bool isVMProPolicy, DateTime tillDate)
        {
            this.CreateDALInstance();
            return this.iCommonLib.GetCashOutTillDate(poliKey, isVMProPolicy, tillDate);
        }

        /// <summary>
        /// The argument is typed object and cast to LicenceApplication. Anything that does not
        /// unbox to that enum throws InvalidCastException, which the bare catch rethrows unchanged.
        /// </summary>
        public string[] GetLicenceKeySerialCode(object licenceApplication)
        {
            CustomerInfo objCustomerInfo = null;

            try
            {
                objCustomerInfo = new CustomerInfo();
                return objCustomerInfo.GetLicenceKeySerialCode(REGISTRY_KEY_NAME, (LicenceApplication)licenceApplication);
            }
            catch
            {
                throw;
            }
            finally
            {
                objCustomerInfo = null;
            }
        }

        /// <summary>
        /// Returns nothing; the DAL applies the show or hide setting.
        /// </summary>
        public void ShowHideCustomerLoginMenu(bool showCustomerLogin)
        {
            CreateDALInstance();
            iCommonLib.ShowHideCustomerLoginMenu(showCustomerLogin);
        }

        #region Private DataofMembers

        /// <summary>
        /// Reads the encrypted "FundsNAVAsOn" setting, decrypts it with KEY, and maps the text
        /// before the first '~' to a LicenceApplication value. For example, a decrypted
        /// "Pro_Node~x" selects the member ending in Pro_Node, while "Foo~x" or a missing setting
        /// gives Invalid.
        /// </summary>
        private LicenceApplication GetApplicationType()
        {
            Security sec = null;
            char[] splitter = { '~' };
            string[] options;
            LicenceApplication licenceApplication = LicenceApplication.Invalid;
            string strProductKey;
            try
            {
                strProductKey = null;
                sec = new Security();
                strProductKey = System.Configuration.ConfigurationManager.AppSettings["FundsNAVAsOn"];

                // With no setting present, Invalid is returned before any decryption is attempted.
                if (strProductKey == null)
                {
                    return licenceApplication;
                }

                strProductKey = sec.Decrypt256(KEY, strProductKey);

                // A null result from decryption also ends in Invalid.
                if (strProductKey == null)
                {
                    return licenceApplication;
                }

                // A decrypted value with no '~' gives a single element, the whole string, which is
                // then matched as it is.
                options = strProductKey.Split(splitter);

                if (options.Length <= 0)
                {
                    return licenceApplication;
                }

                strProductKey = options[0];
                // Matching is exact and case-sensitive. Any other text, including text with
                // surrounding spaces, falls through to Invalid.
                switch (strProductKey)
                {
                    case "Pro_Server":
                        licenceApplication = LicenceApplication.InsureMagic_Pro;
                        break;
                    case "Pro_Node":
                        licenceApplication = LicenceApplication.InsureMagic_Pro_Node;
                        break;
                    case "Std_Server":
                        licenceApplication = LicenceApplication.InsureMagic_Std;
                        break;
                    case "Std_Node":
                        licenceApplication = LicenceApplication.InsureMagic_Std_Node;
                        break;
                    case "Plus_Server":
                        licenceApplication = LicenceApplication.InsureMagic_Plus;
                        break;
                    case "Plus_Node":
                        licenceApplication = LicenceApplication.InsureMagic_Plus_Node;
                        break;
                    case "Pro_Laptop":
                        licenceApplication = LicenceApplication.InsureMagic_Pro_Laptop;
                        break;
                    case "Std_Laptop":
                        licenceApplication = LicenceApplication.InsureMagic_Std_Laptop;
                        break;
                    case "Plus_Laptop":
                        licenceApplication = LicenceApplication.InsureMagic_Plus_Laptop;
                        break;
                    default:
                        licenceApplication = LicenceApplication.Invalid;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                sec = null;
            }
            return licenceApplication;
        }

        /// <summary>
        /// This method create an instance of Data Access Layer Class (ICommonLibDAL)
        /// </summary>
        private void CreateDALInstance()
        {
            try
            {
                CommonLibDALFactory dalFactory = null;
                // The null check means the DAL is created once per instance; later calls do
                // nothing.
                if (iCommonLib == null)
                {
                    dalFactory = new CommonLibDALFactory(dataLibrary);
                    iCommonLib = dalFactory.GetCommonLibDAL();
                }
            }
            catch (System.Exception ex)
            {
                // Factory failures are wrapped in the application exception type. The calling
                // method's first catch then rethrows that exception without wrapping it again.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.CreateDALInstance()" + ex.Message, ex);
            }
        }
        #endregion
        /// <summary>
        /// Forwards to the DAL and returns its bool. Other exceptions are wrapped like those of the
        /// other guarded methods.
        /// </summary>
        public bool ClearDEForm()
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.ClearDEForm();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.ClearDEForm " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns an int rather than a bool; the meaning of its values is set by the DAL.
        /// </summary>
        public int IsPremDepoEntryExist(DataRow masterRow)
        {
            try
            {
                this.CreateDALInstance();
                return this.iCommonLib.IsPremDepoEntryExist(masterRow);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.IsPremDepoEntryExist " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns the DAL's agency table unchanged.
        /// </summary>
        public DataTable GetAgencyData()
        {
            try
            {
                this.CreateDALInstance();
                return iCommonLib.GetAgencyData();
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.GetAgencyData" + ex.Message, ex);
            }
        }


        /// <summary>
        /// Each GetXIRR overload builds a new XIRR helper with this instance's database name and
        /// data library, calls one of its methods, and drops the helper, so nothing is kept between
        /// calls. This one passes DateTime.Now as the date, so the result depends on when it is
        /// called.
        /// </summary>
        public double GetXIRR(int insuID, int poliKey, int fundID, double marketValue, Boolean showVMProData)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRValue(insuID, poliKey, fundID, marketValue, DateTime.Now, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Calls the same GetXIRRValue as the first overload, with lastWithdrawalDate in the
        /// position that overload fills with DateTime.Now.
        /// </summary>
        public double GetXIRR(int insuID, int poliKey, int fundID, double marketValue, Boolean showVMProData, DateTime lastWithdrawalDate, Boolean considerLastwithdrawalDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRValue(insuID, poliKey, fundID, marketValue, lastWithdrawalDate, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Fund variant: GetXIRRFund receives tillDate, with DateTime.Now as the later date
        /// argument.
        /// </summary>
        public double GetXIRR(int insuID, int poliKey, int fundID, double marketValue, Boolean showVMProData, DateTime tillDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRFund(insuID, poliKey, fundID, marketValue, tillDate, DateTime.Now, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Same as the previous overload, but the caller's lastwithdrawlDate takes the place of
        /// DateTime.Now.
        /// </summary>
        public double GetXIRR(int insuID, int poliKey, int fundID, double marketValue, Boolean showVMProData, DateTime tillDate, DateTime lastwithdrawlDate, Boolean considerLastwithdrawalDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRFund(insuID, poliKey, fundID, marketValue, tillDate, lastwithdrawlDate, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Member variant. Both date arguments to GetXIRRMember are separate reads of DateTime.Now,
        /// so they can differ by a few ticks.
        /// </summary>
        public double GetXIRR(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, Boolean showVMProData)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRMember(groupMemberID, marketValue, isGroupMemeberXIRR, DateTime.Now, DateTime.Now, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// tranDate replaces the first DateTime.Now of the previous overload; the second argument
        /// stays the current time.
        /// </summary>
        public double GetXIRR(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, Boolean showVMProData, DateTime tranDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRMember(groupMemberID, marketValue, isGroupMemeberXIRR, tranDate, DateTime.Now, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Both dates passed to GetXIRRMember come from the caller, so the result does not depend
        /// on the clock.
        /// </summary>
        public double GetXIRR(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, Boolean showVMProData, DateTime tranDate, DateTime lastWidthdrawalDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRMember(groupMemberID, marketValue, isGroupMemeberXIRR, tranDate, lastWidthdrawalDate, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Group variant through GetXIRRGroup, with the till date and the last withdrawal date both
        /// supplied by the caller.
        /// </summary>
        public double GetXIRR(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, Boolean showVMProData, DateTime tillDate, DateTime lastwithdrawlDate, Boolean considerLastwithdrawalDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRGroup(groupMemberID, marketValue, isGroupMemeberXIRR, tillDate, lastwithdrawlDate, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }

        /// <summary>
        /// Like the previous overload, but DateTime.Now is used in the second date position.
        /// </summary>
        public double GetXIRR(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, Boolean showVMProData, DateTime tillDate, Boolean considerLastwithdrawalDate)
        {
            XIRR xirr = null;
            try
            {
                xirr = new XIRR(this.appDBName, this.dataLibrary);
                return xirr.GetXIRRGroup(groupMemberID, marketValue, isGroupMemeberXIRR, tillDate, DateTime.Now, showVMProData);
            }
            catch
            {
                throw;
            }
            finally
            {
                xirr = null;
            }
        }


        /// <summary>
        /// The configuration is passed as a single string along with the schedule ID; the bool
        /// result comes from the DAL.
        /// </summary>
        public Boolean SaveTempScheduleConfig(String tempScheduleConfig, int scheduleId)
        {
            try
            {
                this.CreateDALInstance();
                return iCommonLib.SaveTempScheduleConfig(tempScheduleConfig, scheduleId);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CommonLibBL.SaveTempScheduleConfig " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The bare catch rethrows unchanged, so here exceptions are not wrapped in the application
        /// type.
        /// </summary>
        public DataSet GetTheme()
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetTheme();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// To get Addressing for selected Customer
        /// </summary>
        /// <param name="membID">Customers Member ID</param>
        /// <returns>Customers Addressing as Data Row</returns>
        public DataRow GetCustomerAddressing(int membID)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.GetCustomerAddressing(membID);
            }
            catch
            {
                // Rethrows unchanged, as GetTheme does, rather than wrapping.
                throw;
            }
        }

        /// <summary>
        /// Joins the DAL's file names into one '~'-separated string after removing "Flash" and
        /// trimming each name. For example, "FlashSales ", "Flash" and "FlashStock" give
        /// "Sales~Stock", and an empty table gives "".
        /// </summary>
        public string GetFlashFilesString(int miApplTypeID)
        {
            DataTable dtFiles = null;
            System.Text.StringBuilder sbFiles = null;
            try
            {
                sbFiles = new System.Text.StringBuilder();
                CreateDALInstance();

                dtFiles = iCommonLib.GetFlashFilesTable(miApplTypeID);
                foreach (DataRow row in dtFiles.Rows)
                {
                    // Null names, and names that are blank once "Flash" is removed, are skipped, so
                    // they never produce empty "~~" entries.
                    if (row["FileName"] == DBNull.Value || row["FileName"].ToString().Replace("Flash", "").Trim() == "")
                        continue;
                    // Replace removes "Flash" anywhere in the name, not only at the start, and is
                    // case-sensitive. So "MyFlashFlash" becomes "My", while "flashX" stays
                    // "flashX".
                    sbFiles.Append(row["FileName"].ToString().Replace("Flash", "").Trim());
                    sbFiles.Append("~");
                }
                // Removes the trailing '~' left by the loop. The length check stops Remove from
                // receiving -1 when nothing was appended.
                if (sbFiles.Length > 0)
                    sbFiles.Remove(sbFiles.Length - 1, 1);

                return sbFiles.ToString();
            }
            catch
            {
                throw;
            }
            finally
            {
                dtFiles = null;
                sbFiles = null;
            }
        }

        /// <summary>
        /// Forwards the structure ID and date to the DAL and returns its bool. Exceptions pass
        /// through unchanged.
        /// </summary>
        public bool UpdateLastImportDate(int structureID, DateTime lastImportDate)
        {
            try
            {
                CreateDALInstance();
                return iCommonLib.UpdateLastImportDate(structureID, lastImportDate);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}

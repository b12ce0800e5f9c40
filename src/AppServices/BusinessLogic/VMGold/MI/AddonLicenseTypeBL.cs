/*
 * Builds an encrypted lookup value for an add-on license, fetches that license's data with it, and
 * passes save requests to the same data-access object. GetAddonLicenseInfo calls GetLicenseKey
 * first. GetLicenseKey reads scheme record 1 through CommonLibBL, decrypts its ScheInfo field with
 * KEY and keeps the text before the first '~'. That key is joined with the add-on type, encrypted
 * again with the same KEY, and sent to the data layer. The data-access object is created by
 * CreateDALInstance on first use and kept in a field for later calls. Exceptions that are not
 * already the application's own type are wrapped in it.
 */
using System;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.Common;
using System.Data;

namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
	public class AddonLicenseTypeBL
    {
        #region Constants

        private const string REGISTRY_PATH = @"Software\Microsoft\Windows\CurrentVersion";
        private const string REGISTRY_KEY_NAME = "MSMP";
        /// <summary>
        /// One key serves both for decrypting the stored scheme info and for encrypting the lookup
        /// value, so a change here affects both steps.
        /// </summary>
        private const string KEY = "<license-encryption-key>";

        #endregion

        #region Private Variables
        /// <summary>
        /// Stays null until CreateDALInstance first runs, and that one object is then reused by
        /// both public methods.
        /// </summary>
        IAddonLicenseTypeDAL iAddonLicenseTypeDAL = null;        
        private DataLib dataLibrary = null; 
        #endregion

        #region Constructors
        public AddonLicenseTypeBL(DataLib datalib)
        {
            dataLibrary = datalib;        
        }
        #endregion

        #region Public Methods
        public DataRow GetAddonLicenseInfo(AddonLicenseType addonType)
        {
            string licenseKey = "";
            Shared.Security sec = null;
            string plainLicInfo = "";
            string encLicInfo = "";
            try
            {
                sec = new Shared.Security();
                licenseKey = GetLicenseKey(sec);
                // Example: a stored key "ABC" gives "ABC~" followed by the add-on type's ToString
                // text. If ScheInfo was null, the key is empty and the text starts with "~".
                plainLicInfo = licenseKey + "~" + addonType.ToString();
                encLicInfo = sec.Encrypt256(KEY, plainLicInfo);

                /***********************
                * Call to Dalc 
                ***********************/
                CreateDALInstance();
                // The data layer receives only the encrypted string, never the plain key or type.
                DataRow retVal = iAddonLicenseTypeDAL.GetAddonLicenseInfo(encLicInfo);
                return retVal;
                /***********************/
            }
            catch (Bralerio.AppServices.Exception.Exception businessException)
            {
                // Already the application's exception type, so it is rethrown instead of being
                // wrapped a second time.
                throw businessException;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.AddonLicenseTypeBL.GetAddonLicenseInfo()" + ex.Message, ex);
            }
        }
        public bool SaveAddonLicenseInfo(string scheType,string scheDeta, string nAVUpto)
        {
            try
            {
                /***********************
                * Call to Dalc 
                ***********************/
                CreateDALInstance();
                // The arguments go to the data layer unchanged, with no encryption, unlike
                // GetAddonLicenseInfo.
                Boolean retVal = iAddonLicenseTypeDAL.SaveAddonLicenseInfo(scheType,scheDeta,nAVUpto);
                return retVal;
                /***********************/
            }
            catch (Bralerio.AppServices.Exception.Exception businessException)
            {
               throw businessException;
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.AddonLicenseTypeBL.SaveAddonLicenseInfo()" + ex.Message, ex);
            }
        }
        #endregion

        #region Private Methods
        private string GetLicenseKey(Shared.Security securityClass)
        {
            string licKey = "";
            string[] resArray;
            string decString = "";
            DataRow drow = null;
            CommonLibBL commonLibBL = new CommonLibBL(dataLibrary);
            try
            {
                // The scheme id 1 is fixed. If no row comes back, the IsNull call below throws and
                // the error is wrapped by the catch.
                drow = commonLibBL.GetSchemeData(1);
                if (!drow.IsNull("ScheInfo"))
                {
                    decString = securityClass.Decrypt256(KEY, Convert.ToString(drow["ScheInfo"]));
                    // "ABC~XYZ" splits into "ABC" and "XYZ", and only the first part is kept. A
                    // string without '~' is returned whole.
                    resArray = decString.Split(new char[] { '~' });
                    licKey = resArray[0];
                }
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.AddonLicenseTypeBL.GetLicenseKey()" + ex.Message, ex);
            }
            // Empty when ScheInfo is DBNull.
            return licKey;
        }
        #endregion

        #region DALC Instances
        private void CreateDALInstance()
        {
            try
            {
                CommonLibDALFactory commonLibDALFactory = null;
                // The factory is built only while no DAL exists, so later calls reuse the first
                // one.
                if (iAddonLicenseTypeDAL == null)
                {
                    commonLibDALFactory = new CommonLibDALFactory(dataLibrary);
                    iAddonLicenseTypeDAL = commonLibDALFactory.GetAddonLicenseDAL();
                }
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.AddonLicenseTypeBL.CreateDALInstance()" + ex.Message, ex);
            }
        }
	    #endregion DALC Instances
	}
}

/*
 * Passes commission-receivable saves and updates, each as a whole DataTable, to a data-access
 * object. CreateDALInstance gets that object from CommonLibDALFactory on first use and keeps it
 * for later calls. Neither public method catches anything, and CreateDALInstance rethrows as is,
 * so errors from the factory or the data layer reach the caller unwrapped.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;

namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
    public class CommissionCalculatorBL
    {
        #region Private Variables
        private ICommissionCalculatorDAL iCommissionCalculatorDAL = null;
        private DataLib dataLibrary = null;
        #endregion Private Variables

        #region Constructor
        public CommissionCalculatorBL(DataLib datalib)
        {
            dataLibrary = datalib;
        }
        #endregion Constructor

        #region Public Methods
        public void SaveCommissionRecievable(DataTable dtPolicyDetails)
        {
            CreateDALInstance();
            this.iCommissionCalculatorDAL.SaveCommissionRecievable(dtPolicyDetails);
        }
        public void UpdateCommissionRecievable(DataTable dtCommisionRateDetails)
        {
            CreateDALInstance();
            this.iCommissionCalculatorDAL.UpdateCommissionRecievable(dtCommisionRateDetails);
        }
        #endregion Public Methods

        /// <summary>
        /// This method creates DALF instances
        /// </summary>
        private void CreateDALInstance()
        {
            try
            {
                // A factory is built on every call, but only the one from the first call supplies
                // the stored DAL.
                CommonLibDALFactory commonLibDALFactory = new CommonLibDALFactory(dataLibrary);
                if (iCommissionCalculatorDAL == null)
                    iCommissionCalculatorDAL = commonLibDALFactory.GetCommissionCalculatorDAL();
            }
            catch
            {
                throw;
            }
        }
    }
}

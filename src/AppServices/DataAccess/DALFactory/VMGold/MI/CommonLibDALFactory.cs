/*
 * Gives the business layer its MI data access objects behind their interfaces, so callers depend
 * on ICalculatorDAL, ICommonLibDAL and the like rather than the concrete classes. Every object it
 * returns shares the one DataLib passed to the constructor, and with it the same connection
 * string.
 */
using Bralerio.AppServices.DataAccess.DAL.VMGold.MI;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI
{
    /// <summary>
    /// Hands out a new data access object, built on the factory's DataLib, on every call.
    /// </summary>
    public class CommonLibDALFactory
    {
        private DataLib dataLibrary = null;

        /// <summary>
        /// The DataLib is kept for the factory's whole lifetime and handed to each object it
        /// builds; no connection is opened here.
        /// </summary>
        public CommonLibDALFactory(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        public ICalculatorDAL GetCommonCalculatorDAL()
        {
            return new CalculatorDAL(dataLibrary);
        }

        public ICommissionCalculatorDAL GetCommissionCalculatorDAL()
        {
            return new CommissionCalculatorDAL(dataLibrary);
        }

        public IULIPCalculatorDAL GetULIPCalculatorDAL()
        {
            return new ULIPCalculatorDAL(dataLibrary);
        }

        public IAddonLicenseTypeDAL GetAddonLicenseDAL()
        {
            return new AddonLicenseTypeDAL(dataLibrary);
        }

        public ICommonLibDAL GetCommonLibDAL()
        {
            return new CommonLibDAL(dataLibrary);
        }
    }
}

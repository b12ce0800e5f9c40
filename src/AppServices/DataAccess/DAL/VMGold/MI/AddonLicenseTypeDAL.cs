/*
 * Reads and inserts rows of the AddonLicense table through the shared DataLib. A row is found only
 * by an exact match on its stored ScheDeta text.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.DAL.VMGold.MI
{
    public class AddonLicenseTypeDAL : IAddonLicenseTypeDAL
    {
        private DataLib dataLibrary = null;

        public AddonLicenseTypeDAL(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// The add-on row whose stored value is the given encrypted text; null where none.
        /// </summary>
        public DataRow GetAddonLicenseInfo(string encLicInfo)
        {
            return dataLibrary.GetDataRow("select * from AddonLicense where ScheDeta = @p0", encLicInfo);
        }

        public bool SaveAddonLicenseInfo(string scheType, string scheDeta, string nAVUpto)
        {
            // True only when exactly one row was inserted.
            return dataLibrary.ExecuteNonQuery("insert into AddonLicense (ScheType, ScheDeta, NAVUpto) values (@p0, @p1, @p2)", scheType, scheDeta, nAVUpto) == 1;
        }
    }
}

/*
 * Contract for looking up add-on licence information and saving add-on scheme details.
 */
using System.Data;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI
{
    public interface IAddonLicenseTypeDAL
    {
        DataRow GetAddonLicenseInfo(string encLicInfo);
        bool SaveAddonLicenseInfo(string scheType, string scheDeta, string nAVUpto);
    }
}

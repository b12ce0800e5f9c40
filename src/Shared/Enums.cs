namespace Bralerio.Shared.VMGold
{
    /// <summary>
    /// The kind of licence that scheme data is saved under.
    /// </summary>
    public enum LicenseType
    {
        Licensed = 1,
        Demo = 2
    }
}

namespace Bralerio.Shared.VMGold.Common
{
    /// <summary>
    /// The add-ons that are licensed apart and whose menus can be shown or hidden.
    /// </summary>
    public enum AddonLicenseType
    {
        SMS = 1,
        Portfolio = 2,
        CustomerLogin = 3
    }
}

namespace Bralerio.Shared.VMGold.MI
{
    /// <summary>
    /// Whether an XIRR is worked out over one member's policies or over a whole group's.
    /// </summary>
    public enum XIRRType
    {
        Member = 1,
        Group = 2
    }

    /// <summary>
    /// The codes that the data layer's TakeDataBackup returns.
    /// </summary>
    public enum BackUpValidation
    {
        BackUpNotDueOrNotReqd = 0,
        BackUpIsDue = 1,
        BackUpIsDueButNoMails = 2
    }
}

namespace Bralerio.Shared
{
    /// <summary>
    /// There can very well be some duplicates such as here, the enum values are going to be unique to this module alone. 
    /// If required functiontality to map three such tables need to be implemented here
    /// </summary>
    enum LicenceApplication
    {
        Life = 1,
        NonLife = 2,
        SmallSavings = 3,
        MutualFunds = 4,
        MutualFunds_Node = 5,
        MutualFunds_Laptop = 6,
        InsureMagic_Std = 7,
        InsureMagic_Std_Node = 8,
        InsureMagic_Pro = 9,
        InsureMagic_Pro_Node = 10,
        InsureMagic_Plus = 11,
        InsureMagic_Plus_Node = 12,
        InsureMagic_Std_Laptop = 13,
        InsureMagic_Pro_Laptop = 14,
        InsureMagic_Plus_Laptop = 15,
        MutualFunds_Express = 16,
        WealthMagic_Std = 17,
        WealthMagic_Pro = 18,
        WealthMagic_Con = 19,
        ICLife = 20,
        /// <summary>
        /// Value 99 stands apart from the contiguous 1 to 20 range and marks an unrecognised
        /// edition.
        /// </summary>
        Invalid = 99
    }
}

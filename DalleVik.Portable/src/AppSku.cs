namespace DalleVik.Portable
{
    /// <summary>
    /// The product line an app build (and a piece of content) belongs to; NONE (0) is none.
    /// </summary>
    public enum AppSku
    {
        NONE = 0,
        ORV,
        IND,
        SLG,
        SNO,
        GEM,
        VIC,
        BMW,
        O,
        GO,
        All,
        AlbeTia,
        GoldWingHonda2014,
        SKIOPathway,
        MAR,
        CorporateRider
    }

    public enum AppEnvironment
    {
        None,
        Unspecified,
        Dev,
        Stage,
        Prod
    }
}

namespace OBVENO.DataFeedsCore
{
    /// <summary>
    /// Market and venue identifiers attached to data; NONE stands for no venue. Values follow
    /// declaration order, so inserting an entry shifts the numbers of all that follow it.
    /// </summary>
    public enum EcnId
    {
        NONE,
        NASDAQ,
        NYSE,
        SIAC,
        ISI,
        ISLAND,
        ARCA,
        ADFN,
        BATS,
        INCA,
        NYOB,
        MKXT,
        CME,
        ESSEX,
        CHIC,
        BRASS,
        BOS,
        SUMO,
        INET,
        BLZ,
        EDGX,
        CBOT,
        IPE,
        NYBOT,
        USFE,
        EUREX,
        EDGA,
        TSE,
        AMEX,
        CBOE,
        PCX,
        BOX,
        ISE,
        PHX,
        CMECBT,
        VSE,
        PENSON,
        OTC,
        NSE,
        MI,
        CHX,
        EDGE,
        BATX,
        BATY,
        EDGD,
        PHL,
        ARCX,
        NTRF,
        IEX
    }
}

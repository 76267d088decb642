namespace PriteTia.Models
{
    /// <summary>
    /// Bin type ids as BinCollection.BinTypeId gives them (see Constants.GeneralBinId and RecycleBinId).
    /// </summary>
    public enum BinType
    {
        General = 1,
        Yellow = 2
    }
}

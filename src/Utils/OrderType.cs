namespace LORVELOR.Guru.Framework.Base.Utils
{
    /// <summary>
    /// Sort direction for Cosmos DB queries; FromString takes the order from an ORDER BY text.
    /// </summary>
    public enum OrderType
    {
        Unordered,
        Asc,
        Desc,
        FromString
    }
}

namespace Utils.Common.Database
{
    /// <summary>
    /// Интерфейс объекта базы данных
    /// </summary>
    public interface IDatabaseEntity
    {
        /// <summary>
        /// InsertWithIdentityOrUpdate requires this interface, so its entities carry a settable Id.
        /// </summary>
        long Id { get; set; }
    }
}

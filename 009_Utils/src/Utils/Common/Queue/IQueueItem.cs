namespace Utils.Common.Queue
{
    /// <summary>
    /// Задание для очереди (маркер)
    /// </summary>
    public interface IQueueItem
    {
    }
}

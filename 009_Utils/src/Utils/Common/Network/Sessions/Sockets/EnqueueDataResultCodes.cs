namespace Utils.Common.Network.Sessions.Sockets
{
    public enum EnqueueDataResultCodes
    {
        /// <summary>
        /// Ok is zero, so a default result reads as success.
        /// </summary>
        Ok,
        Changed, // Изменился Id блока в омсновной очереди
        Full, // Нет свободных блоков и смысла в дальнейшем использовании очереди
        ReadOnly, // Очередь заблокирована. Только для чтения
        WrongSequenceId // Id блока неактуален (неправильный блок синхронизации)
    }
}

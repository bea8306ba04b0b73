namespace GalroRa.WinMLib.Loaders
{
    /// <summary>
    /// Структура для передачи состояния задачи
    /// </summary>
    public struct LoaderCallback
    {
        /// <summary>
        /// Предыдущее состояние
        /// </summary>
        public int prevProgressStatus;
        /// <summary>
        /// Последнее состояние
        /// </summary>
        public int lastProgressStatus;
        /// <summary>
        /// Запрошена отмена задачи
        /// </summary>
        public int cancelRequested;
        /// <summary>
        /// Сообщение для вывода пользователю внутри задачи
        /// </summary>
        public string outputMsg;
        /// <summary>
        /// Задает режим вывода.
        /// </summary>
        public int setMode;

        // резерв
        public int reserved2;
        /// <summary>
        /// Since LoaderCallback is a struct, every assignment or by-value argument copies all
        /// fields, so reserved fields set on a copy never reach the caller's instance.
        /// </summary>
        public int reserved3;
        public int reserved4;
        /// <summary>
        /// Unset reserved fields stay zero, as in default(LoaderCallback).
        /// </summary>
        public int reserved5;
    }
}

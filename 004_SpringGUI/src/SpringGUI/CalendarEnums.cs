namespace SpringGUI
{
    /// <summary>
    /// 日历显示类型
    /// </summary>
    public enum E_CalendarType
    {
        /// <summary>
        /// Explicit values keep stored or serialized settings stable if members are reordered.
        /// </summary>
        Day = 0,
        Month = 1,
        Year = 2
    }

    /// <summary>
    /// 日期显示样式
    /// </summary>
    public enum E_DisplayType
    {
        Standard = 0,
        Chinese = 1
    }
}

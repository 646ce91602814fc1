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

    /// <summary>
    /// 日期赋值方式：年 或 年月
    /// (the pickers' refreshDateText: Year only formats the text, YearAndMonth also fills the
    /// picker's month and day and, in Day mode, refreshes the progress)
    /// </summary>
    public enum DisplayType
    {
        Year = 0,
        YearAndMonth = 1
    }
}

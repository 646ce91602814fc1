using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SpringGUI
{
    /// <summary>
    /// 日历控件
    /// Shows the grid CalendarData gives (days, months or years by CalendarType) as buttons it
    /// creates under itself. A click on an item raises onDayClick with that item's date.
    /// </summary>
    public class Calendar : MonoBehaviour
    {
        // Item buttons carry this name prefix, so a refresh removes only its own buttons.
        private const string ItemPrefix = "Item_";

        /// <summary>
        /// 点击日期事件
        /// </summary>
        public UnityEvent<DateTime> onDayClick = new UnityEvent<DateTime>();

        /// <summary>
        /// 日历显示类型：日、月、年
        /// </summary>
        public E_CalendarType CalendarType = E_CalendarType.Day;

        /// <summary>
        /// 日期赋值方式：年 或 年月
        /// </summary>
        public DisplayType DisplayType = DisplayType.YearAndMonth;

        private DateTime _time = DateTime.Today;// 当前显示的日期
        private CalendarData _calendarData = new CalendarData();

        void Awake()
        {
            Refresh();
        }

        /// <summary>
        /// 刷新日历：删除旧按钮，按 CalendarType 重建
        /// </summary>
        public void Refresh()
        {
            // Destroy takes effect at the end of the frame, so walk the children backwards.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child.name.StartsWith(ItemPrefix))
                {
                    Destroy(child.gameObject);
                }
            }

            // Each item shows its day, month or year and is named by the date down to that unit.
            List<DateTime> items;
            Func<DateTime, int> label;
            string keyFormat;
            switch (CalendarType)
            {
                case E_CalendarType.Month:
                    items = _calendarData.Months(_time);
                    label = date => date.Month;
                    keyFormat = "yyyy-MM";
                    break;
                case E_CalendarType.Year:
                    items = _calendarData.Years(_time);
                    label = date => date.Year;
                    keyFormat = "yyyy";
                    break;
                default:
                    items = _calendarData.Days(_time);
                    label = date => date.Day;
                    keyFormat = "yyyy-MM-dd";
                    break;
            }

            foreach (DateTime date in items)
            {
                CreateItem(date, label(date).ToString(), date.ToString(keyFormat));
            }
        }

        /// <summary>
        /// 创建一个日期按钮，子物体 Text 显示日、月或年
        /// </summary>
        private void CreateItem(DateTime date, string label, string key)
        {
            GameObject item = new GameObject(ItemPrefix + key);
            item.transform.SetParent(transform, false);
            Button button = item.AddComponent<Button>();

            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(item.transform, false);
            Text text = textObj.AddComponent<Text>();
            text.text = label;

            button.onClick.AddListener(delegate ()
            {
                onDayClick.Invoke(date);
            });
        }
    }
}

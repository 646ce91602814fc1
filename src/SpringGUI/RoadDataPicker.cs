/*
 * Lets the user pick a date and reloads the road model for the range shown in two labels. Awake
 * wires the Calendar's day click to the DateTime property, whose setter runs refreshDateText, and
 * wires PickButton to toggle the calendar. In day mode the first refresh fills startTime and
 * endTime with the saved start date and yesterday, the same defaults RoadProgController.Start
 * uses. Each later pick sends a GetRoadData request with those two texts. GetData parses the reply
 * and passes it to RoadProgController.LoadModel, which rebuilds the model and camera view.
 */
using System;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ElneBex;
using ElneBex.Runtime;

namespace SpringGUI
{
    public class RoadDataPicker : UIBehaviour
    {
        private Text _dateText; // 此Text显示选择的日期
        private Calendar _calendar;// 日历的引用　　

        public int TimeDay;
        public int TimeMouth;
        public int TimeYear;
        public Text startTime, endTime;

        /// <summary>
        /// Same address as RoadProgController.RoadDataUrl.
        /// </summary>
        private const string RoadDataUrl = "https://progress.example/GetRoadData";

        /// <summary>
        /// 记录日期　赋值为当前日期
        /// </summary>
        private int index_num = 0;
        public DateTime _dateTime = DateTime.Today;
        private bool state_calendar_click = true;//判断calandar 开关状态
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                // Each assignment re-runs refreshDateText, so a date set from code counts as a
                // pick and can reload the model.
                refreshDateText();
            }
        }
        protected override void Awake()
        {
            // Both children must exist; a null Find result makes GetComponent throw before the
            // listeners are wired.
            _dateText = transform.Find("DatePicker").GetComponent<Text>();
            _calendar = transform.Find("Calendar").GetComponent<Calendar>();
            _calendar.onDayClick.AddListener(delegate (DateTime dateTime)
            {
                DateTime = dateTime;
            }
            );

            transform.Find("PickButton").GetComponent<Button>().onClick.AddListener(delegate ()
            {
                if (state_calendar_click == true)
                {
                    _calendar.gameObject.SetActive(true);
                    state_calendar_click = false;
                }
                else
                {
                    _calendar.gameObject.SetActive(false);
                    state_calendar_click = true;
                }

            }
          );
            // In day mode this first call seeds startTime and endTime and sends nothing.
            refreshDateText();
        }

        /// <summary>
        /// 多功能赋值 赋值为：年、年月、年月日
        /// 根据 Display Type is Year 还是　Year and Month ，是赋值为年　还是年月
        ///     主要为了兼容原有功能　因为原有功能为三者选一
        /// 根据 calendarType　赋值为 年　, 年月　，　年月日　
        /// </summary>
        private void refreshDateText()
        {


            string str_mouth = string.Empty;
            string str_day = string.Empty;

            // Year display never requests data or advances index_num.
            if (_calendar.DisplayType == DisplayType.Year)
            {
                switch (_calendar.CalendarType)
                {
                    case E_CalendarType.Day:
                        _dateText.text = DateTime.ToShortDateString();
                        break;
                    case E_CalendarType.Month:
                        _dateText.text = DateTime.Year + "/" + DateTime.Month;
                        break;
                    case E_CalendarType.Year:
                        _dateText.text = DateTime.Year.ToString();
                        break;
                }
            }
            else
            {
                if (DateTime.Month < 10)
                {
                    str_mouth = "0" + DateTime.Month.ToString();
                    TimeMouth = DateTime.Month;
                }
                else
                {
                    str_mouth = DateTime.Month.ToString();
                    TimeMouth = DateTime.Month;
                }
                if (DateTime.Day < 10)
                {
                    str_day = "0" + DateTime.Day.ToString();
                    TimeDay = DateTime.Day;
                }
                else
                {
                    str_day = DateTime.Day.ToString();
                    TimeDay = DateTime.Day;
                }
                switch (_calendar.CalendarType)
                {
                    case E_CalendarType.Day:
                        _dateText.text = DateTime.Year + "-" + str_mouth + "-" + str_day + string.Empty;
                        index_num = index_num + 1;//首次进入选择器当作1
                        // Seeded only once, since index_num never drops back to 1.
                        if (index_num == 1)
                        {
                            startTime.text = PlayerPrefs.GetString("startDate");
                            endTime.text = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                        }
                        if (index_num >= 2)
                        {

                            // The range is whatever the startTime and endTime labels show, not the
                            // picked date; no type is set, unlike DatePickerData's type 2.
                            RequestMd requestMd=new RequestMd()
                            {
                                uid=PlayerPrefs.GetInt("UID"),
                                cid=PlayerPrefs.GetInt("CID"),
                                begintime= startTime.text,
                                endtime= endTime.text,
                            };
                            // GetData runs on success; failures go to the request's RequestFailded
                            // handler.
                            XHttpManager.Instance.Get(RoadDataUrl, requestMd, GetData, requestMd.RequestFailded);
                        }

                        break;
                    case E_CalendarType.Month:
                        _dateText.text = DateTime.Year + "-" + str_mouth + "-";
                        break;
                    case E_CalendarType.Year:
                        _dateText.text = DateTime.Year + "-";
                        break;
                }
            }

            // Any refresh closes the calendar and resets the flag, so the next PickButton press
            // opens it again.
            _calendar.gameObject.SetActive(false);
            state_calendar_click = true;
        }

        private void GetData(string dataStr)
        {
            RoadProgData data = JsonUtility.FromJson<RoadProgData>(dataStr);
            // A null parse result is ignored. The controller is looked up by object name on each
            // reply, so GameObject.Find must find an object named RoadProgController, or the
            // GetComponent call throws.
            if (data != null)
            {
                GameObject.Find("RoadProgController").GetComponent<RoadProgController>().LoadModel(data);
            }

        }
    }
}

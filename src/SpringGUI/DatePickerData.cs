/*
 * Shows a picked date and, from the second day-mode refresh on, requests progress comparison data
 * with type 2, then fills four groups of percent, plan and fact labels. Awake wires the Calendar's
 * day click to the DateTime property and PickButton to toggle the calendar, then runs
 * refreshDateText once. refreshDateText formats the label and takes the project id from
 * BridgeChooseClick when its state is set, otherwise from the saved CID. The reply lands in
 * DataChange, which collects the progress rows into fact, percent and plan and calls SetLeftLabel
 * to write them to the labels and fill images.
 */
using System;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace SpringGUI
{
    /// <summary>
    /// 桥梁进度控件
    /// </summary>
    public class DatePickerData : UIBehaviour
    {
        const string urlProgress = "https://progress.example/ProgressCompare_pc_v1";
        private Text _dateText; // 此Text显示选择的日期
        private Calendar _calendar;// 日历的引用　　

        public int TimeDay;
        public int TimeMouth;
        public int TimeYear;
        public Text cander1, cander2;
        /// <summary>
        /// Four label groups: SetLeftLabel fills the sd group from row 0, xd from row 1, yg from
        /// row 2 and ec from row 3.
        /// </summary>
        public Text sd_perent_num, sd_plan, sd_fact;
        public GameObject sd_perent;
        public Text xd_perent_num, xd_plan, xd_fact;
        public GameObject xd_perent;
        public Text yg_perent_num, yg_plan, yg_fact;
        public GameObject yg_perent;
        public Text ec_perent_num, ec_plan, ec_fact;
        public GameObject ec_perent;
        /// <summary>
        /// 记录日期　赋值为当前日期
        /// </summary>
        private int index_num = 0;
        /// <summary>
        /// Starts at today; only assignments through the DateTime property refresh the label.
        /// </summary>
        public DateTime _dateTime = DateTime.Today;
        private bool state_calendar_click = true;//判断calandar 开关状态
        //存储桥梁的列表数据
        List<double> fact = new List<double>();
        List<double> percent = new List<double>();
        List<double> plan = new List<double>();
        List<double> type = new List<double>();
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
                // pick and can send a request.
                refreshDateText();
            }
        }
        protected override void Awake()
        {
            // Both children must exist; a null Find result makes GetComponent throw, and Awake
            // stops before wiring the listeners.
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
            // In day mode this first call raises index_num to 1, which only seeds cander1 and
            // cander2 with yesterday.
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

            // Year display sends no request and leaves index_num alone; its day text follows the
            // current culture via ToShortDateString.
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
                // Pads to two digits, e.g. day 7 becomes 07, so the label reads yyyy-MM-dd.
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
                        if (index_num == 1)
                        {
                            cander1.text = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                            cander2.text = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                        }
                        // The range sent is the cander1 and cander2 texts, not the picked date,
                        // which only changes this label.
                        if (index_num >= 2)
                        {

                            string beginTime = cander1.text;
                            string endTime = cander2.text;
                            // When BridgeChooseClick.state is set, the project id comes from
                            // BridgeChooseClick.BridgeCid; otherwise it comes from the saved CID.
                            // The two requests differ only in cid.
                            if (BridgeChooseClick.state)
                            {
                                RequestMd requestMd = new RequestMd()
                                {
                                    uid = PlayerPrefs.GetInt("UID"),
                                    cid = BridgeChooseClick.BridgeCid,
                                    begintime = beginTime,
                                    endtime = endTime,
                                    type = 2,
                                };
                                // The reply text goes to DataChange; failures go to the request's
                                // RequestFailded handler instead.
                                ElneBex.Runtime.XHttpManager.Instance.Get(urlProgress, requestMd, DataChange, requestMd.RequestFailded);
                            }
                            else
                            {
                                RequestMd requestMd = new RequestMd()
                                {
                                    uid = PlayerPrefs.GetInt("UID"),
                                    cid = PlayerPrefs.GetInt("CID"),
                                    begintime = beginTime,
                                    endtime = endTime,
                                    type = 2,
                                };

                                ElneBex.Runtime.XHttpManager.Instance.Get(urlProgress, requestMd, DataChange, requestMd.RequestFailded);
                            }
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

            _calendar.gameObject.SetActive(false);
            state_calendar_click = true;
        }
        /// <summary>
        ///当收到网络消息时，更新界面数据
        /// </summary>
        void DataChange(string dataStr)
        {
            BridDataMd list = JsonUtility.FromJson<BridDataMd>(dataStr);
            // A false state leaves the lists and labels as they were; only a true state clears and
            // rebuilds them.
            if (list.state == true)
            {
                fact.Clear();
                percent.Clear();
                plan.Clear();
                // Rows from all entries accumulate in one set of lists, and SetLeftLabel runs
                // after each entry on rows 0 to 3 only. Example: with entries of 4 and 3 rows, the
                // first call shows entry 0's rows. The second call shows the same four, because
                // the new rows land at 4 to 6.
                for (int i = 0; i < list.ext.Length; i++)
                {

                    for (int j = 0; j < list.ext[i].data.progressdata.Length; j++)
                    {

                        fact.Add(list.ext[i].data.progressdata[j].fact);
                        percent.Add(list.ext[i].data.progressdata[j].percent);
                        plan.Add(list.ext[i].data.progressdata[j].plan);
                    }

                    SetLeftLabel();



                }
            }
        }

        /// <summary>
        /// Needs at least four rows in each list, or the List indexer throws
        /// ArgumentOutOfRangeException. Percent is a fraction: it is scaled by 100 for the text and
        /// used as is for the fill, so 0.456 shows OneNum(45.6) plus % and fills 0.456 of the
        /// image, a value Unity clamps to 0 to 1.
        /// </summary>
        public void SetLeftLabel()
        {
            sd_perent_num.text = IDataCache.Instance.OneNum(percent[0] * 100) + "%";
            sd_perent.GetComponent<Image>().fillAmount = (float)percent[0];
            sd_fact.text = IDataCache.Instance.OneNum(fact[0]).ToString();
            sd_plan.text = IDataCache.Instance.OneNum(plan[0]).ToString();
            // ColorSwitch gets each group's fact text and fill object along with the actual and
            // planned values; the same four steps repeat for every group.
            IDataCache.Instance.ColorSwitch(sd_fact, sd_perent, fact[0], plan[0]);
            xd_perent_num.text = IDataCache.Instance.OneNum(percent[1] * 100) + "%";
            xd_perent.GetComponent<Image>().fillAmount = (float)percent[1];
            xd_fact.text = IDataCache.Instance.OneNum(fact[1]).ToString();
            xd_plan.text = IDataCache.Instance.OneNum(plan[1]).ToString();
            IDataCache.Instance.ColorSwitch(xd_fact, xd_perent, fact[1], plan[1]);
            yg_perent_num.text = IDataCache.Instance.OneNum(percent[2] * 100) + "%";
            yg_perent.GetComponent<Image>().fillAmount = (float)percent[2];
            yg_fact.text = IDataCache.Instance.OneNum(fact[2]).ToString();
            yg_plan.text = IDataCache.Instance.OneNum(plan[2]).ToString();
            IDataCache.Instance.ColorSwitch(yg_fact, yg_perent, fact[2], plan[2]);
            ec_perent_num.text = IDataCache.Instance.OneNum(percent[3] * 100) + "%";
            ec_perent.GetComponent<Image>().fillAmount = (float)percent[3];
            ec_fact.text = IDataCache.Instance.OneNum(fact[3]).ToString();
            ec_plan.text = IDataCache.Instance.OneNum(plan[3]).ToString();
            IDataCache.Instance.ColorSwitch(ec_fact, ec_perent, fact[3], plan[3]);
        }
    }
}

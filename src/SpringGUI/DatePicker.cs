/*
 * Shows a picked date and reloads progress figures for the range held in cander1 and cander2,
 * starting from the second day-mode refresh outside Year display. Start wires the Calendar's day
 * click to the DateTime property, whose setter runs refreshDateText. refreshDateText formats the
 * label by the calendar's display and calendar type. In day mode it counts its calls: on the first
 * it fills both range labels with yesterday, and on later ones it builds a GET URL and starts the
 * DataChange coroutine. DataChange downloads the reply, picks the entries whose first upload name
 * id matches uploadNameID, copies their progress rows into fact, percent and plan, and calls
 * SetLeftLabel.
 */
using System;
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;

namespace SpringGUI
{
    /// <summary>
    /// 桥梁进度控件
    /// </summary>
    public class DatePicker : IDataCache
    {
        const string head_url = "https://progress.example/";
        private Text _dateText;	// 此Text显示选择的日期
        private Calendar _calendar;// 日历的引用　　

        [Header("其他属性")]
        public int TimeDay;
        /// <summary>
        /// TimeMouth and TimeDay hold the last formatted month and day, and are written only in the
        /// non-Year display branch.
        /// </summary>
        public int TimeMouth;
        public int TimeYear;
        public Text cander1, cander2;
        /// <summary>
        /// Id that DataChange matches against each reply entry; its value is copied when the
        /// request starts.
        /// </summary>
        public static int uploadNameID;
        public static int cid;
        /// <summary>
        /// 选择按钮点击索引
        /// </summary>
        private int index_num = 0;
        /// <summary>
        /// Starts at today. Writing this field directly skips the label refresh; the DateTime
        /// property does not.
        /// </summary>
        public DateTime _dateTime = DateTime.Today;
        private bool state_calendar_click = true;//判断calandar 开关状态
        Vector3 cuurent_position;
        Vector3 current_plab_position;
        Vector3 frist_position;
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                // Each assignment re-runs refreshDateText, so setting the date from code counts as
                // a pick and can send a request.
                _dateTime = value;
                refreshDateText();
            }
        }

        void Start()
        {
            // Both children must exist; if Find returns null, GetComponent on it throws and Start
            // stops before wiring the listeners.
            _dateText = transform.Find("DatePickerText").GetComponent<Text>();
            _calendar = transform.Find("Calendar").GetComponent<Calendar>();

            _calendar.onDayClick.AddListener(delegate (DateTime dateTime)
            {
                DateTime = dateTime;
            }
            );

            // A true flag means the calendar is hidden, so the next press opens it.
            // refreshDateText hides the calendar and resets this flag.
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
            // In day mode this first call raises index_num to 1, which only seeds the labels and
            // sends nothing.
            refreshDateText();




        }

        /// <summary>
        /// 多功能赋值 赋值为：年、年月、年月日
        /// 根据 Display Type is Year 还是　Year and Month ，是赋值为年　还是年月
        ///     主要为了兼容原有功能　因为原有功能为三者选一
        /// 根据 calendarType　赋值为 年　, 年月　，　年月日　
        /// </summary>
        public void refreshDateText()
        {


            string str_mouth = string.Empty;
            string str_day = string.Empty;

            // Year display sends no request and leaves index_num alone. Its day mode uses
            // ToShortDateString, so the text follows the current culture, and its month mode is
            // unpadded.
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
                // Pads to two digits, e.g. month 3 becomes 03, so the label reads yyyy-MM-dd like
                // the cander texts.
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
                        // index_num only grows, so the labels are seeded once per picker.
                        if (index_num == 1)
                        {
                            cander1.text = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                            cander2.text = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                        }
                        // The request range comes from the cander1 and cander2 texts, not from the
                        // date just picked, which only changes this picker's label.
                        if (index_num >= 2)
                        {
                            // Needs active objects named Model and TotalCanvas; if Find returns
                            // null, the .gameObject access throws before any request is sent.
                            ModelObj = GameObject.Find("Model").gameObject;
                            informationWay = GameObject.Find("TotalCanvas").gameObject;

                            string beginTime = cander1.text;
                            string endTime = cander2.text;

     

                            // Either value of initMessage.state leads to the same URL and
                            // coroutine.
                            if (initMessage.state == true)
                            {
                                print(beginTime + ":" + endTime + ":" + "cid=" + PlayerPrefs.GetInt("CID"));
                                // uid is the stored UID (1 if none) and type is fixed at 1.
                                // PlayerPrefs.GetInt returns 0 when "CID" was never stored.
                                string url = head_url + "ProgressCompare_pc_v1?uid=" + PlayerPrefs.GetInt("UID", 1) + "&cid=" + PlayerPrefs.GetInt("CID") + "&begintime=" + beginTime + "&endtime=" + endTime + "&type=1";
                                print("桥梁详细数据url：" + url);

                                StartCoroutine(DataChange(url, uploadNameID));
                            }
                            else
                            {
                                print(beginTime + ":" + endTime + ":" + "cid=" + PlayerPrefs.GetInt("CID"));
                                string url = head_url + "ProgressCompare_pc_v1?uid=" + PlayerPrefs.GetInt("UID", 1) + "&cid=" + PlayerPrefs.GetInt("CID") + "&begintime=" + beginTime + "&endtime=" + endTime + "&type=1";
                                print("桥梁详细数据url：" + url);

                                StartCoroutine(DataChange(url, uploadNameID));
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
        private System.Collections.IEnumerator DataChange(string url, int uploadNameID)
        {
            WWW ret = new WWW(url);
            // Suspends until the download finishes; the rest runs on a later frame.
            yield return ret;
            // A failed request has no reply to read, so the labels stay as they are.
            if (ret.error != null)
            {
                print("错误信息：" + ret.error);
                ret.Dispose();
                yield break;
            }
            // ListData is replaced on every successful reply.
            ListData = JsonUtility.FromJson<TunnelIdListMd>(ret.text);
            print("桥梁详细数据请求成功：" + uploadNameID + "-----" + ret.text);
            ret.Dispose();

            for (int i = 0; i < ListData.ext.Length; i++)
            {
                // Only entries whose first upload name id equals the captured id are used. If
                // several match, each one clears the lists, so the last one's rows remain.
                if (ListData.ext[i].data.modledata.uploadNameList[0].uploadNameId == uploadNameID)
                {
                    fact.Clear();
                    percent.Clear();
                    plan.Clear();
                    // The lists are already cleared at this point, so a false state leaves them
                    // empty and skips SetLeftLabel, keeping the old label text.
                    if (ListData.state == true && ListData.ext.Length > 0)
                    {
                        for (int j = 0; j < ListData.ext[i].data.progressdata.Length; j++)
                        {
                            if (ListData.ext[i].data.progressdata.Length > 0)
                            {
                                // Each row adds one value to every list, so index k in fact,
                                // percent and plan refers to the same row.
                                fact.Add(ListData.ext[i].data.progressdata[j].fact);
                                percent.Add(ListData.ext[i].data.progressdata[j].percent);
                                plan.Add(ListData.ext[i].data.progressdata[j].plan);
                            }
                        }
                        SetLeftLabel();
                    }
                }
            }
        }
    }
}

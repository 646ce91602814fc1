/*
 * Static helpers that build per-platform AssetBundle folder paths and a file URL, place a point
 * along a chain of child transforms by pile number, convert pile numbers to and from strings such
 * as "K12+034", and split a name into one character per line. Number2PileStr and NameEnter both
 * write into one shared static StringBuilder that each call empties first. Calls that run at the
 * same time, for example from several threads, would therefore mix their output.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Text;

public class GlobalUtility : MonoBehaviour
{
    /// <summary>
    /// Matches each run of characters that are neither digits nor dots, so removing the matches
    /// leaves only the numeric part of a pile string.
    /// </summary>
    public const string REGEX_PILE = @"[^0-9\.]+";
    public const string FLAG_CONNECT = "+";
    public const string NUMBER_ZERO = "0";
    public const string RETURN = "\n";

    /// <summary>
    /// Shared buffer for the string-building methods; Clear empties it at the start of each call.
    /// </summary>
    private static StringBuilder m_StringBuilder = new StringBuilder();

    #region API
    /// <summary>
    /// 获取路径
    /// </summary>
    /// <returns></returns>
    public static string GetStreamingAssetsPath()
    {
        string path = string.Empty;

        // Android reads inside the APK through the "!/assets" path and iOS keeps StreamingAssets
        // under "Raw". Every branch ends in a trailing slash and carries no protocol prefix.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                path = string.Format("{0}!/assets/{1}/", Application.dataPath, "AssetBundles");
                break;
            case RuntimePlatform.IPhonePlayer:
                path = string.Format("{0}/Raw/{1}/", Application.dataPath, "AssetBundles");
                break;
            default:
                path = string.Format("{0}/StreamingAssets/{1}/", Application.dataPath, "AssetBundles");
                break;
        }

        return path;
    }

    public static string GetPersistentDataPath()
    {
        string path = string.Empty;

        // All three branches build the same folder under persistentDataPath.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                path = string.Format("{0}/{1}/", Application.persistentDataPath, "AssetBundles");
                break;
            case RuntimePlatform.IPhonePlayer:
                path = string.Format("{0}/{1}/", Application.persistentDataPath, "AssetBundles");
                break;
            default:
                path = string.Format("{0}/{1}/", Application.persistentDataPath, "AssetBundles");
                break;
        }

        return path;
    }

    /// <summary>
    /// 获取路径协议 
    /// </summary>
    /// <param name="path"></param>
    /// <param name="bIsStreaming">用来表示要获取下载路径还是streaming路径</param>
    /// <returns></returns>
    public static string AppendFileProtocal(string path, bool bIsStreaming = false)
    {
        string prePath;

        if (bIsStreaming)
        {
            prePath = string.Format("jar:file://{0}!/assets/{1}/", Application.dataPath, "AssetBundles");
        }
        else
        {
            prePath = "file://";
            prePath += path;
        }

        return prePath;
    }

    /// <summary>
    /// 在给定桩号的情况下获取位置
    /// 
    /// 桩号范围可以为负 必须从最小值开始 例如[-100 , 900]
    /// </summary>
    /// <param name="parent">transform的父级</param>
    /// <param name="pile">桩号</param>
    /// <param name="interval">间隔距离</param>
    /// <param name="startPile">设置的起始桩号</param>
    /// <returns></returns>
    public static Vector3 GetPilePosition(Transform parent, float pile, float interval, float startPile = 0)
    {
        // Guards the divisions below.
        if (interval == 0)
        {
            Debug.LogError("Interval can not be 0.");
            return Vector3.zero;
        }

        float fPileClupsed = pile - startPile;

        // Example: startPile -100, interval 100, pile 250 gives an offset of 350, index 3 and
        // fRatio 0.5, which is halfway between children 3 and 4.
        int index = Mathf.FloorToInt(fPileClupsed / interval);

        // Flooring makes any pile below startPile a negative index, which is out of range.
        if (index < 0 || index >= parent.childCount)
        {
            Debug.LogError("Pile out of range.");
            return Vector3.zero;
        }

        float fRatio = (fPileClupsed - interval * index) / interval;

        Transform start = parent.GetChild(index);

        // The last child has no following point to move toward, so its own position is returned.
        if (index == parent.childCount - 1)
            return start.position;

        Transform end = parent.GetChild(index + 1);

        Vector3 delta = end.position - start.position;

        return start.position + delta * fRatio;
    }
    #endregion



    #region 桩号转换
    /// <summary>
    /// 根据桩号和名称拼接成桩号字符串
    /// </summary>
    /// <param name="preName"></param>
    /// <param name="number"></param>
    /// <returns></returns>
    public static string Number2PileStr(string preName, float number)
    {
        Clear();

        m_StringBuilder.Append(preName);
        // The thousands part is truncated toward zero by the int cast. Example: 12034 gives 12,
        // and the remainder 34 is padded to "034", so "K" produces "K12+034".
        float numArg = number / 1000;
        string timesStr = ((int)numArg).ToString();
        m_StringBuilder.Append(timesStr);
        m_StringBuilder.Append(FLAG_CONNECT);
        number %= 1000;
        string numberStr = number.ToString();

        // Pads the remainder to three digits. A fractional remainder such as 34.5 already has four
        // characters, so it gets no padding.
        for (int i = 0; i < 3 - numberStr.Length; i++)
            m_StringBuilder.Append(NUMBER_ZERO);

        m_StringBuilder.Append(numberStr);

        return m_StringBuilder.ToString();
    }

    /// <summary>
    /// 根据桩号字符串取出桩号
    /// </summary>
    /// <param name="pile"></param>
    /// <returns></returns>
    public static int PileStr2Num(string pile)
    {
        int number = -1;
        // Plain integer strings are returned as they are.
        bool state = int.TryParse(pile, out number);

        if (!state)
        {
            // A string with no digits becomes empty here, and int.Parse then throws a
            // FormatException.
            pile = Regex.Replace(pile, REGEX_PILE, string.Empty);

            int dotIndex = pile.IndexOf('.');

            if (dotIndex != -1)
            {
                // Drops everything from the first dot onward. For example, "K1+200.5" becomes
                // "1200.5" and then 1200.
                pile = pile.Remove(dotIndex);
            }

            number = int.Parse(pile);
        }

        return number;
    }
    #endregion

    #region 文本换行
    /// <summary>
    /// 字符换行
    /// </summary>
    /// <param name="Name"></param>
    /// <returns></returns>
    public static string NameEnter(string Name)
    {
        if (string.IsNullOrEmpty(Name))
        {
            Debug.LogError("Name is null or empty!");
            return string.Empty;
        }

        Clear();

        // Each character is followed by a newline, so "AB" becomes "A\nB\n", including a trailing
        // newline.
        for (int i = 0; i < Name.Length; i++)
        {
            m_StringBuilder.Append(Name[i]);
            m_StringBuilder.Append(RETURN);
        }

        return m_StringBuilder.ToString();
    }
    #endregion

    private static void Clear()
    {
        m_StringBuilder.Remove(0, m_StringBuilder.Length);
    }
}

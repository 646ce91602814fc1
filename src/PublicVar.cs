using UnityEngine;

public delegate void BridMdDataBackFun(string backData, string endTime, bool isSetProg);

/// <summary>
/// Numbers are sent between the viewer and the page, so values must match the page's side.
/// </summary>
public enum APICommand : int
{
    /// <summary>
    /// 没有任何命令
    /// </summary>
    None = 0,

    /// <summary>
    /// 请求加载资产  unity请求web
    /// </summary>
    LoadAsset = 1,
    /// <summary>
    /// 请求卸载资产
    /// </summary>
    UnLoadAsset = 2,
    /// <summary>
    /// 设置屏幕大小
    /// </summary>
    SetScreenSize = 3,
    /// <summary>
    /// web传uid,pid
    /// </summary>
    SetUidAndPid =4,

    /// <summary>
    /// web传cid,type
    /// </summary>
    ReceiveCidAndType = 5,
    WebMouseUp = 6,
    /// <summary>
    /// 桥梁地质预报
    /// </summary>
    GeoForecast = 100,
    /// <summary>
    /// web返回消息
    /// </summary>
    ReceiveWebMsg = 101,
    /// <summary>
    /// 初始化信息
    /// </summary>
    ReceiveInitializationMsg = 102,
    /// <summary>
    /// 准备桥梁资料回调函数
    /// </summary>
    _ReadyBackFun = 1000
}

public enum TerrinEnum
{
    Default,
    //秦岭
    LDS,
    //云南
    YN,
    //商洛
    SLZ
}

public enum RoadSceneType
{
    /// <summary>
    /// Numeric values are explicit, likely matching values stored or sent elsewhere; Both is 3, not
    /// a flag combination of 1 and 2.
    /// </summary>
    Excavation=1,//开挖
    Fill=2,//填方
    Both=3//开挖填方
}

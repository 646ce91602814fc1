/*
 * Serializable request parameters with ids, a time range and a type; RequestFailded only logs the
 * message.
 */
using System;
using UnityEngine;

[System.Serializable]
public class RequestMd
{
    public int uid;
    public int cid;
    public int pid;
    public string begintime;
    public string endtime;
    public int type;//施工状态

    public void RequestFailded(string message)
    {
        Debug.Log(message);
    }
}

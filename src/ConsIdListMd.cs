/*
 * Serializable construction id response: ext wraps one list that groups id, name and type items
 * under three coded arrays.
 */
using UnityEngine;

[System.Serializable]
public class ConsIdListMd 
{
    public string msg;
    public bool state;
    public ConsIdListExt ext;
   
}

[System.Serializable]
public class ConsIdListExt
{
    public ConsIdList list;
    
}

[System.Serializable]
public class ConsIdList
{
    public ConsIdListItem[] ql;
    public ConsIdListItem[] sd;
    public ConsIdListItem[] lj;
}

[System.Serializable]
public class ConsIdListItem
{
    public int id;
    public string name;
    public int type;
}

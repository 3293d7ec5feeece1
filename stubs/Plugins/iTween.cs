// Stands in for the iTween animation asset: Hash, MoveTo and MoveFrom, plain (moves at once, no animation).
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>把物体移到参数给出的x/y/z</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3 p = target.transform.position;
        target.transform.position = new Vector3(Get(args, "x", p.x), Get(args, "y", p.y), Get(args, "z", p.z));
    }

    /// <summary>从参数给出的位置移回原处：结果就是留在原处</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
    }

    private static float Get(Hashtable args, string key, float value)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : value;
    }
}

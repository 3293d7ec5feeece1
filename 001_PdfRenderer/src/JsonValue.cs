/*
 * Wraps a LitJson JsonData node. AsObject and AsArray build new JsonValue wrappers for each child
 * on every call, and AsString casts the node, so callers must know a node's kind before choosing
 * an accessor.
 */
using System.Collections.Generic;
using LitJson;

/// <summary>
/// json里的一个值：对象、数组或字符串
/// </summary>
public class JsonValue
{
    private JsonData data;

    public JsonValue(JsonData data)
    {
        this.data = data;
    }

    /// <summary>
    /// 对象，键的顺序与文件中一致
    /// </summary>
    public Dictionary<string, JsonValue> AsObject()
    {
        Dictionary<string, JsonValue> dic = new Dictionary<string, JsonValue>();
        foreach (string key in data.Keys)
        {
            dic.Add(key, new JsonValue(data[key]));
        }
        return dic;
    }

    public List<JsonValue> AsArray()
    {
        List<JsonValue> list = new List<JsonValue>();
        for (int i = 0; i < data.Count; i++)
        {
            list.Add(new JsonValue(data[i]));
        }
        return list;
    }

    public string AsString()
    {
        return (string)data;
    }
}

/*
 * Parses text with LitJson and wraps the root in JsonValue.
 */
using LitJson;

/// <summary>
/// 解析json文本（由LitJson解析）
/// </summary>
public class Json
{
    public static JsonValue Parse(string text)
    {
        return new JsonValue(JsonMapper.ToObject(text));
    }
}

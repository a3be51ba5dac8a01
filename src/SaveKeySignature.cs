/*
 * Describes one saved value: its key, type, optional explicit default and update type.
 */
using System;

[Serializable]
public class SaveKeySignature
{
    public string key;
    public SaveKeyType type;
    public object defaultVal;
    public SaveUpdateType updateType;


    /// <summary>
    /// An explicit default wins; otherwise each numeric type gives its own zero and String gives
    /// empty.
    /// </summary>
    public object GetDefault()
    {
        if (defaultVal != null)
        {
            return defaultVal;
        }

        switch (type)
        {
            case SaveKeyType.Float: return 0f;
            case SaveKeyType.Int: return 0;
            case SaveKeyType.Long: return (long)0;
            case SaveKeyType.String: return string.Empty;
        }

        return null;
    }
}

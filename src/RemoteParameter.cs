/*
 * Holds one value tagged as int, float, string, Vector3, bool or Unknown. Each constructor sets
 * type to match its argument and fills the other fields with 0, false, an empty string or a zero
 * vector. The getters do not check type, so reading the wrong one returns that default.
 */
using UnityEngine;
using TwoWorldsProject;

public class RemoteParameter
{
    public int intValue;
    public float floatValue;
    public string stringValue;
    public Vector3 vector3Value;
    public bool boolValue;
    /// <summary>
    /// Tells which value field is meaningful; the parameterless constructor leaves it Unknown.
    /// </summary>
    public ParameterType type;

    public RemoteParameter()
    {
        type = ParameterType.Unknown;
        boolValue = false;
        intValue = 0;
        floatValue = 0;
        vector3Value = new Vector3();
        stringValue = "";
    }


    public RemoteParameter(int value)
    {
        type = ParameterType.Integer;
        boolValue = false;
        intValue = value;
        stringValue = "";
        floatValue = 0;
        vector3Value = new Vector3();
    }


    public RemoteParameter(float value)
    {
        type = ParameterType.Float;
        boolValue = false;
        intValue = 0;
        stringValue = "";
        floatValue = value;
        vector3Value = new Vector3();
    }


    public RemoteParameter(string value)
    {
        type = ParameterType.String;
        boolValue = false;
        intValue = 0;
        stringValue = value;
        floatValue = 0;
        vector3Value = new Vector3();
    }


    public RemoteParameter(Vector3 value)
    {
        type = ParameterType.Vector3;
        boolValue = false;
        intValue = 0;
        stringValue = "";
        floatValue = 0;
        vector3Value = new Vector3(value.x, value.y, value.z);
    }


    public RemoteParameter(bool value)
    {
        type = ParameterType.Boolean;
        intValue = 0;
        stringValue = "";
        floatValue = 0;
        vector3Value = new Vector3();
        boolValue = value;
    }


    public int GetInt()
    {
        return intValue;
    }


    public float GetFloat()
    {
        return floatValue;
    }


    public string GetString()
    {
        return stringValue;
    }


    public Vector3 GetVector3()
    {
        return vector3Value;
    }


    public bool GetBool()
    {
        return boolValue;
    }
}

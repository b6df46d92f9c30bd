/*
 * Test component for the JalsaLio JSON extensions. Its context-menu commands log this object after
 * ObjectToJSON and feed the json string back into it through JSONToMono.
 */
using System.Collections.Generic;
using UnityEngine;
using JalsaLio;

public class Sample : MonoBehaviour
{
    [JSONableField("Sample_Object")]
    [SerializeField]
    private SampleObject sampleObject;
    public string json;
    
    [SerializeField]
    [JSONableField("List_Sample_Object")]
    private List<SampleObject> sampleObjects = new List<SampleObject>();

    [ContextMenu("GenerateJSON")]
    public void GenerateJSON()
    {
        Debug.Log(this.ObjectToJSON(true));
    }

    [ContextMenu("DeserializeJSON")]
    public void DeserializeJSON()
    {
        json.JSONToMono(this, false, true);
    }
}

/// <summary>
/// Holds one string, int, bool and string list, each tagged with a JSONableField key.
/// </summary>
[System.Serializable]
public class SampleObject
{
    [JSONableField("my_string")]
    [SerializeField]
    private string serializedString;
     
    [JSONableField("my_Int_Key")]
    [SerializeField]
    private int serializedInt;

    [JSONableField("my_bool_Key")]
    [SerializeField]
    private bool testBoolean;

    [JSONableField("my_Array_Key")]
    [SerializeField]
    private List<string> testString;
}

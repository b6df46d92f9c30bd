/*
 * Holds event templates set up in the inspector: each DDNAEvent owns named, typed DDNAParameter
 * entries. DeltaDnaHandler looks an event up by name, writes incoming values into the matching
 * parameters and asks the event to record itself. DDNAParameter keeps one storage field per
 * supported type and uses the one chosen by its type, so a value is accepted only when its runtime
 * type matches exactly. Recording builds a name-to-value dictionary from the parameters and logs
 * each pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DDNAParameter
{
    /// <summary>
    /// Name that UpdateEventParam matches against, exactly and case-sensitively.
    /// </summary>
    [SerializeField]
    private string paramName;
    [SerializeField]
    private DDNAParamType paramtype;
    [SerializeField]
    private string stringStorage;
    [SerializeField]
    private bool boolStorage;
    [SerializeField]
    private int intStorage;
    [SerializeField]
    private float floatStorage;
    [SerializeField]
    private int eventReferenceID;

    public DDNAParameter(int eventReferenceID)
	{
        this.eventReferenceID = eventReferenceID;
	}

    public string ParameName
    {
        get
        {
            return paramName;
        }
    }

    public object Value
    {
        get
        {
            return paramValue;
        }
    }

    /// <summary>
    /// Routes to the storage field that matches paramtype. For any other type, reads give null and
    /// writes are ignored. A null write resets the field to "", false, 0 or 0f. A non-null value of
    /// the wrong type would throw on the cast, which is why UpdateValue checks first.
    /// </summary>
    private object paramValue
    {
        get
        {
            object ret = null;
            switch (paramtype)
            {
                case DDNAParamType.STRING:
                    ret = stringStorage;
                    break;
                case DDNAParamType.BOOL:
                    ret = boolStorage;
                    break;
                case DDNAParamType.INT:
                    ret = intStorage;
                    break;
                case DDNAParamType.FLOAT:
                    ret = floatStorage;
                    break;
                default:
                    break;
            }
            return ret;
        }
        set
        {
            switch (paramtype)
            {
                case DDNAParamType.STRING:
                    stringStorage = (value != null) ? (string)value : string.Empty;
                    break;
                case DDNAParamType.BOOL:
                    boolStorage = (value != null) ? (bool) value : false;
                    break;
                case DDNAParamType.INT:
                    intStorage = (value != null) ? (int) value : 0;
                    break;
                case DDNAParamType.FLOAT:
                    floatStorage = (value != null) ? (float)value : 0f;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Compares exact runtime types, so an int or a double sent to a FLOAT parameter (3 instead of
    /// 3f) is rejected with an error log and the old value stays. For the four known types, a null
    /// val throws on GetType.
    /// </summary>
    public void UpdateValue(object val)
    {
        if (paramtype == DDNAParamType.STRING)
        {
            if (val.GetType() != typeof(string))
            {
                Debug.LogError("val is not a string");
                return;
            }
        }

        if (paramtype == DDNAParamType.BOOL)
        {
            if (val.GetType() != typeof(bool))
            {
                Debug.LogError("val is not boolean");
                return;
            }
        }

        if (paramtype == DDNAParamType.INT)
        {
            if (val.GetType() != typeof(int))
            {
                Debug.LogError("val is not an integer");
                return;
            }
        }

        if (paramtype == DDNAParamType.FLOAT)
        {
            if (val.GetType() != typeof(float))
            {
                Debug.LogError("val is not float");
                return;
            }
        }

        paramValue = val;
    }
}

[Serializable]
public class DDNAEvent
{
    [SerializeField]
    private string eventName;
    [SerializeField]
    public int id;

    [SerializeField]
    public List<DDNAParameter> parameters = new List<DDNAParameter>();

    public DDNAEvent(int id)
	{
        this.id = id;
	}

    public string EventName
    {
        get
        {
            return eventName;
        }
    }

    /// <summary>
    /// Takes the first parameter whose name matches exactly. An unknown name is only logged and
    /// changes nothing.
    /// </summary>
    public void UpdateEventParam(string paramName, object val)
    {
        if (parameters == null)
            return;

        if (parameters.Count < 0)
            return;

        DDNAParameter param = parameters.Find(obj => obj.ParameName == paramName);
        if(param != null)
        {
            param.UpdateValue(val);
        }
        else
        {
            Debug.LogError("param does not exist");
        }
    }

    /// <summary>
    /// Parameters with duplicate names make Dictionary.Add throw ArgumentException.
    /// </summary>
    public void RecordEvent()
    {
        if (parameters == null)
            return;

        Dictionary<string, object> args = new Dictionary<string, object>();
        if (parameters.Count > 0)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                args.Add(parameters[i].ParameName, parameters[i].Value);
                Debug.Log(parameters[i].ParameName + "=>" + parameters[i].Value);
            }
        }
    }
}

[Serializable]
public class DeltaDnaHandler : MonoBehaviour 
{
    static DeltaDnaHandler instance;

    [SerializeField]
    private string environmentKey = "ENVIRONMENT_KEY_PLACEHOLDER";

    [SerializeField]
    private string collectURL = "http://collectPLACEHOLDER.deltadna.net/collect/api";
    [SerializeField]
    private string engageURL = "http://engagePLACEHOLDER.deltadna.net";
    [SerializeField]
    private string clientVersion = "1.0.0";
    [SerializeField]
    private bool debugMode = true;

    [SerializeField]
    private List<DDNAEvent> deltaDnaEvents = new List<DDNAEvent>();

    /// <summary>
    /// When no handler is in the scene, FindObjectOfType returns null and reading its gameObject
    /// throws, so the catch path spawns the "System/DeltaDnaHandler" resource instead. On both
    /// paths the object is kept across scene loads.
    /// </summary>
    public static DeltaDnaHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DeltaDnaHandler>();
                try
                {
                    DontDestroyOnLoad(instance.gameObject);
                }
                catch
                {
                    instance = Instantiate(Resources.Load<GameObject>("System/DeltaDnaHandler")).GetComponent<DeltaDnaHandler>();
                    instance.gameObject.name = "DeltaDnaHandler";
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public List<DDNAEvent> DeltaDnaEvents
    {
        get
        {
            return deltaDnaEvents;
        }
    }

    /// <summary>
    /// Values are applied in dictionary order before recording. A name the event lacks, or a value
    /// of the wrong type, is logged and skipped, and the event is still recorded with its other
    /// stored values. A null param dictionary throws in the foreach.
    /// </summary>
    public void RecordEvent(string eventName, Dictionary<string, object> param)
    {
        if (deltaDnaEvents == null)
            return;

        if (deltaDnaEvents.Count < 0)
            return;

        DDNAEvent evt = deltaDnaEvents.Find(obj => obj.EventName == eventName);
        if(evt != null)
        {
            foreach(var parameter in param)
            {
                evt.UpdateEventParam(parameter.Key, parameter.Value);
            }
            evt.RecordEvent();
        }
        else
        {
            Debug.LogError("event does not exist");
        }
    }

    /// <summary>
    /// Records with whatever the parameters currently hold, which may be values left over from an
    /// earlier call.
    /// </summary>
    public void RecordEvent(string eventName)
    {
        if (deltaDnaEvents == null)
            return;

        if (deltaDnaEvents.Count < 0)
            return;

        DDNAEvent evt = deltaDnaEvents.Find(obj => obj.EventName == eventName);
        if (evt != null)
        {
            evt.RecordEvent();
        }
        else
        {
            Debug.LogError("event does not exist");
        }
    }

    /// <summary>
    /// Only when no instance is cached does it take one from a scene search and keep this object
    /// across loads. Later copies neither replace the cached instance nor are destroyed.
    /// </summary>
    void Awake()
    {
        if(instance == null)
        {
            instance = FindObjectOfType<DeltaDnaHandler>();
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Has no body; Start and Game's logout both call it.
    /// </summary>
    public void Init()
    {
    }
}

/*
 * On Fire, copies the button's event parameters into a name-to-value dictionary and records the
 * event by name through the handler singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeltaDNAAnalyticsButton : AnalyticsButton<DDNAEvent> {

	#region implemented abstract members of AnalyticsButton

	public override void Fire ()
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>();
		for(int i = 0;i < _event.parameters.Count;i++)
		{
			// Dictionary.Add throws if two parameters share a name.
			parameters.Add(_event.parameters[i].ParameName, _event.parameters[i].Value);
		}

		DeltaDnaHandler.Instance.RecordEvent(_event.EventName, parameters);
	}

	public override void UpdateParam (DDNAEvent _event)
	{
		
	}

	public void UpdateEventValue(string eventName, System.Object val)
	{
		// Forwards the name and value to the event's UpdateEventParam.
		_event.UpdateEventParam(eventName, val);
	}

	#endregion
}

/*
 * A request component starts Process with a dictionary of call data. IApiSuccess and IApiError
 * wrap the answer object that is handed back.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A request component: Process runs the call, Success and Error receive its outcome.
/// </summary>
public interface IRequest {
	IEnumerator Process(Dictionary<string, object> dictionaryObjects);
	void Success(IApiSuccess success);
	void Error(IApiError error);
}

public interface IApiSuccess {
	void SetResponse(object response);
	object Response();
}

public interface IApiError {
	void SetResponse(object response);
	object Response();
}

/// <summary>
/// Holds whatever SetResponse last stored; Response returns null until then.
/// </summary>
public class ApiSuccess : IApiSuccess {
	private object response;

	public void SetResponse(object response){
		this.response = response;
	}

	public object Response(){
		return response;
	}
}

/// <summary>
/// Holds whatever SetResponse last stored; Response returns null until then.
/// </summary>
public class ApiError : IApiError {
	private object response;

	public void SetResponse(object response){
		this.response = response;
	}

	public object Response(){
		return response;
	}
}

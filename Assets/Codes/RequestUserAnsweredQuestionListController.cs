/*
 * Fetches one page of questions a user has answered and turns the JSON reply into a
 * UserCreatedModel that holds a list of QuestionModel entries and a Paginate record. List packs
 * the endpoint, the query values, the stored access token and two callbacks into a dictionary,
 * then starts Process as a coroutine. Process unpacks that dictionary, builds a GET URL and waits
 * on a WWW request. It then walks the JSON by parallel key and value indexes and calls at most one
 * of the two callbacks. The component destroys itself when Process ends or when it is disabled,
 * and the default Success and Error handlers only write the result to the debug log.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class RequestUserAnsweredQuestionListController : MonoBehaviour, IRequest {

	public RequestUserAnsweredQuestionListController(){}
   
	/// <summary>
	/// This overload sends results to this component's own Success and Error handlers, which only
	/// log.
	/// </summary>
	public void List(string perPage, string page, string userId)
	{
		List(perPage, page, userId, Success, Error);
	}
	
	/// <summary>
	/// All arguments are strings and are placed into the URL unchanged, with no encoding. The token
	/// is whatever SecurePlayerPrefs holds under "access_token" at the moment List is called.
	/// </summary>
	public void List(string perPage, string page, string userId, Action<IApiSuccess> success, Action<IApiError> error)
	{
		Dictionary<string,string>param = new Dictionary<string,string>();
		param.Add("user_id", userId);
		param.Add("per_page", perPage);
		param.Add("page", page);
		param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
	
		// Process looks only for the keys "endpoint", "params", "success" and "error". Any other
		// key is ignored, and a missing key leaves the matching local null.
		Dictionary<string, System.Object> requestData = new Dictionary<string, System.Object>();
	   	requestData.Add("endpoint",Endpoints.Instance.userQuestionAnswered);
	   	requestData.Add("params",param);
	   	requestData.Add("success",success);
	   	requestData.Add("error",error);
	   	
		StartCoroutine(Process(requestData));
	}
		
	/// <summary>
	/// Runs as a coroutine that suspends once, on the WWW request, so the parsing and the callback
	/// happen on a later frame.
	/// </summary>
	public System.Collections.IEnumerator Process(Dictionary<string, System.Object> dictionaryObjects)
	{
		Dictionary<string,string> param = null;
		Action<IApiSuccess> success = null;
		Action<IApiError> error = null;
		string endpoint = null;
		
		foreach (KeyValuePair<string, System.Object> entry in dictionaryObjects) {
			if(entry.Key.Equals("endpoint"))
				endpoint = (string)entry.Value;
			if(entry.Key.Equals("params"))
				param = (Dictionary<string,string>)entry.Value;
			if(entry.Key.Equals("success"))
				success = (Action<IApiSuccess>)entry.Value;
			if(entry.Key.Equals("error"))
				error = (Action<IApiError>)entry.Value;
		}
		
		string userId = null;
		string accessToken = null;
		string page = null;
		string perPage = null;
		
		// access_token and page are kept as "key=value" pairs because they go into the query
		// string, while per_page and user_id keep bare values because they become path segments.
		// The log line masks the token value.
		foreach (KeyValuePair<string, string> entry in param) {
			Debug.Log(entry.Key+"==>"+(entry.Key.Equals("access_token") ? "***" : entry.Value));
			
			if(entry.Key.Equals("access_token"))
				accessToken = entry.Key+"="+entry.Value;
			if(entry.Key.Equals("page"))
				page = entry.Key+"="+entry.Value;
			if(entry.Key.Equals("per_page"))
				perPage = entry.Value;
			if(entry.Key.Equals("user_id"))
				userId = entry.Value;
			
		}
		
	
		string url = Api.Instance.GetURLEndpoint (endpoint);
		
		// For an endpoint URL U with perPage "10", userId "5" and page "2", the result is
		// U/10/5?access_token=T&page=2. An empty userId drops that segment, giving
		// U/10?access_token=T&page=2.
		if(string.IsNullOrEmpty (userId))
			url = url + "/" + perPage + "?" + accessToken+"&"+page;
		else
			url = url + "/" + perPage +"/"+ userId +"?"+accessToken+"&"+page;
			
		// Masks the token by replacing the whole "access_token=..." pair before logging the URL.
		Debug.Log (string.IsNullOrEmpty(accessToken) ? url : url.Replace(accessToken, "access_token=***"));
			
	   	WWW w = new WWW (url);
	       
		yield return w;
	  
	    IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();
        
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        
		QuestionModel questionModel = new QuestionModel();
		List<QuestionModel> collectionQuestionModel = new List<QuestionModel>();
		CategoryModel categoryModel = new CategoryModel();
		Paginate	paginate = new Paginate();
		
        // Parsing runs only when there is no transport error and the body is a JSON object. If
        // w.error is empty but the body is not an object, neither branch sets an error, so success
        // is reported with an empty list and an unfilled Paginate.
        if(string.IsNullOrEmpty(w.error) && obj.type == JSONObject.Type.OBJECT)
        {
			// JSONObject keeps an object's member names in keys and its values in list at matching
			// positions, so one index walks both.
			int responseCount = obj.list.Count;
			int ctr = 0; 
			while (ctr < responseCount)
			{
				string key = obj.keys[ctr];
				JSONObject value = obj.list[ctr];
				
				if(key == "total")
				{
					// Paging values are read from the numeric field n, while the ids below are
					// read from the string field str and parsed. Convert.ToInt32 throws on a
					// non-numeric string and returns 0 for a null one.
					paginate.total = Convert.ToInt32(value.n);
				}
				
				if(key == "per_page")
				{
					paginate.perPage = Convert.ToInt32(value.n);
				}
				
				if(key == "current_page")
				{
					paginate.currentPage = Convert.ToInt32(value.n);
				}
				
				if(key == "last_page")
				{
					paginate.lastPage = Convert.ToInt32(value.n);
				}
				
				if(key == "from")
				{
					paginate.from = Convert.ToInt32(value.n);
				}
				
				if(key == "to")
				{
					paginate.to = Convert.ToInt32(value.n);
				}
				
				if(key == "data")
				{
					foreach(var j in value.list)
					{
						
						// Each element of "data" gets a fresh QuestionModel and answer list. An
						// element that is not an object is still added as an empty model.
						questionModel = new QuestionModel();
						AnswerModel 					answerModel = new AnswerModel();
						List<AnswerModel> 				collectionAnswerModel = new List<AnswerModel>();
						
						
						if(j.type == JSONObject.Type.OBJECT)
						{
							int responseCount2 = j.list.Count;
							int ctr2 = 0; 
							while (ctr2 < responseCount2)
							{
								string key2 = j.keys[ctr2];
								JSONObject value2 = j.list[ctr2];
								
								if(key2 == "id")
								{
									questionModel.id = Convert.ToInt32(value2.str);
								}
								
								if(key2 == "description")
								{
									string question = string.Empty;
									
									if(!value2.IsNull)
									{
										// Swaps escaped "\n" sequences to a placeholder, strips
										// the remaining backslashes, then turns the placeholder
										// into a real newline. For example, Line1\nIt\'s becomes
										// "Line1", a newline, then "It's".
										question = value2.str.Replace("\\n","||n");
						   				question = question.Replace("\\",string.Empty);
						   				question = question.Replace("||n","\n");
									}
									
									questionModel.question = question;
								}
								
								if(key2 == "category")
								{
									// A new CategoryModel per question keeps questions from
									// sharing one instance. A category value that is not an object
									// still assigns an empty CategoryModel.
									categoryModel = new CategoryModel();
									if(value2.type == JSONObject.Type.OBJECT)
									{
										int responseCount3 = value2.list.Count;
										int ctr3 = 0; 
										while (ctr3 < responseCount3)
										{
											string key3 = value2.keys[ctr3];
											JSONObject value3 = value2.list[ctr3];
											
											
											if(key3 == "id")
											{
												categoryModel.id = Convert.ToInt32(value3.str);
											}
											
											if(key3 == "category")
											{
												categoryModel.category = value3.str;
											}
											
											if(key3 == "type")
											{
												categoryModel.typeId = Convert.ToInt32(value3.str);
											}
											
											if(key3 == "status")
											{
												categoryModel.status = Convert.ToInt32(value3.str);
											}
											
											if(key3 == "mocash_to_unlock")
											{
												categoryModel.mocashToUnlock = Convert.ToInt32(value3.str);
											}
											
											if(key3 == "is_locked")
											{
												categoryModel.isLocked = Convert.ToInt32(value3.str);
											}
											
											if(key3 == "image")
											{
												categoryModel.imageURL = value3.str;
											}
											
											ctr3++;
										}  
						    		}
			    			       
					    		    questionModel.category = categoryModel;
								}
								
								if(key2 == "image")
								{
									questionModel.imageURL = value2.str;
								}
								
								if(key2 == "video")
								{
									questionModel.videoURL = value2.str;
								}
								
								if(key2 == "is_comment_type")
								{
									// Any string other than "0", including an empty one, counts as
									// true.
									questionModel.isCommentType = ((value2.str == "0" ) ? false : true);
								}
								
								if(key2 == "is_voted")
								{
									// is_voted and is_favorite are read as JSON booleans, unlike
									// is_comment_type, which is read as a string.
									questionModel.isVoted = value2.b;
								}
								
								if(key2 == "is_favorite")
								{
									questionModel.isFavorite = value2.b;
								}
								
								if(key2 == "vote_count")
								{
									questionModel.voteCount = Convert.ToInt32(value2.n);
								}
								
								if(key2 == "created_at")
								{
									questionModel.createdAt = value2.str;
								}
								
								if(key2 == "updated_at")
								{
									questionModel.updatedAt = value2.str;
								}
								
								if(key2 == "answers")
								{
									// If "answers" is not an array, the empty list created for
									// this question is assigned.
									if(value2.type == JSONObject.Type.ARRAY)
									{
										foreach(JSONObject value4 in value2.list)
										{
											// Each answer element is walked through its keys and
											// list, so it is expected to be a JSON object.
											int responseCount3 = value4.list.Count;
											answerModel		= new AnswerModel();
											int ctr3 = 0; 
											while (ctr3 < responseCount3)
											{
												string key5 = value4.keys[ctr3];
												JSONObject value5 = value4.list[ctr3];
												
												if(key5 == "id")
												{
													answerModel.id = Convert.ToInt32(value5.str);
												}
												
												if(key5 == "answer")
												{
													string answer = string.Empty;
													
													if(!value5.IsNull)
													{
														answer = value5.str.Replace("\\n","||n");
										   				answer = answer.Replace("\\",string.Empty);
										   				answer = answer.Replace("||n","\n");
									 
													}
													
													answerModel.answer = answer;
												}
												
												if(key5 == "points")
												{
													answerModel.points =  Convert.ToInt32(value5.str);
												}
												
												if(key5 == "created_at")
												{
													answerModel.createdAt = value5.str;
												}
												
												if(key5 == "updated_at")
												{
													answerModel.updatedAt = value5.str;
												}
												
												ctr3++;
											} 
											collectionAnswerModel.Add(answerModel);
										}
									}
									
									questionModel.answers = collectionAnswerModel;
								}
								
								ctr2++;
							}  
						}
						
						// Every element of "data" adds exactly one model, in response order.
						collectionQuestionModel.Add(questionModel);
					}
				}
				ctr++;
			}  
		}else if (!string.IsNullOrEmpty (w.error)) {
            errorResponse.SetResponse(w.error);
		}
        
        
		UserCreatedModel userCreatedModel = new UserCreatedModel();
		userCreatedModel.listQuestionModel = collectionQuestionModel;
		userCreatedModel.paginate = paginate;
		
        // The success response is always filled, including on failure; the choice below decides
        // whether it is delivered.
        successResponse.SetResponse(userCreatedModel);

        // The error callback is chosen only when errorResponse holds a response, and here that can
        // come only from the w.error branch.
        if(errorResponse.Response() == null) {
            if(success != null) success(successResponse);
        } else {
            if(error != null) error(errorResponse);
        }
	
	   	StopCoroutine(Process(dictionaryObjects));
		// Removing the component after delivery makes each instance single-use. Any other request
		// started on this instance ends with it.
		Destroy(this);
		
	}
	
	/// <summary>
	/// Disabling the component destroys it, which ends a pending request without calling either
	/// callback.
	/// </summary>
	void OnDisable() 
    {
		StopCoroutine(Process(null));
	  	Destroy(this);
    }
    
     
   	/// <summary>
   	/// Casts the response to UserCreatedModel, the type Process always sets on the success
   	/// response.
   	/// </summary>
   	public void Success(IApiSuccess success) {
        if(success.Response() != null) {
        	
        	Debug.Log("Success:" + success.Response());
        	
        	UserCreatedModel userCreatedModel = (UserCreatedModel)success.Response();
        	
        	Debug.Log("userCreatedModel.paginate.currentPage:" + userCreatedModel.paginate.currentPage);
        	Debug.Log("userCreatedModel.paginate.total:" + userCreatedModel.paginate.total);
        	Debug.Log("userCreatedModel.paginate.lastPage:" + userCreatedModel.paginate.lastPage);
        	Debug.Log("userCreatedModel.paginate.perPage:" + userCreatedModel.paginate.perPage);
        	Debug.Log("userCreatedModel.paginate.from:" + userCreatedModel.paginate.from);
        	Debug.Log("userCreatedModel.paginate.to:" + userCreatedModel.paginate.to);
        	
        	List<QuestionModel> listQuestionModel = userCreatedModel.listQuestionModel;
        	foreach (QuestionModel questionModel in listQuestionModel) 
            {
            	Debug.Log(questionModel.id);
            	Debug.Log(questionModel.question);
            	Debug.Log(questionModel.description);
            	
            	CategoryModel categoryModel = questionModel.category;
            	Debug.Log("==========================================");
            	Debug.Log("category_id:" + categoryModel.id);
            	Debug.Log("category:" + categoryModel.category); 
            	Debug.Log("typeId:" + categoryModel.typeId);    
            	Debug.Log("status:" + categoryModel.status); 
            	Debug.Log("imageURL:" + categoryModel.imageURL); 
            	Debug.Log("createdAt:" + categoryModel.createdAt); 
            	Debug.Log("updatedAt:" + categoryModel.updatedAt); 
            	Debug.Log("==========================================");
            	
            	List<AnswerModel> listAnswerModel = questionModel.answers;
            	foreach (AnswerModel answerModel in listAnswerModel) 
            	{
	            	Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
	       			Debug.Log(answerModel.id);
	       			Debug.Log(answerModel.answer);
	       			Debug.Log(answerModel.points);
	       			Debug.Log(answerModel.createdAt);
	       			Debug.Log(answerModel.updatedAt);
	       			Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
            	}
            }
        }
    }
    
    /// <summary>
    /// Logs the error text only when one is present.
    /// </summary>
    public void Error(IApiError error) {
        if(error.Response() != null) {	
        	Debug.Log("Error:" + error.Response());
        }
    }
   
}

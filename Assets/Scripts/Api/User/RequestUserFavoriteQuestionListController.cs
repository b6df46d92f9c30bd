/*
 * Fetches one page of the user's favorite questions with a GET request and turns the JSON into a
 * FavoriteQuestionModel. That model holds pagination data and a list of questions, each with its
 * category and answers. List packs page size, page number, the stored access token, the endpoint
 * and the callbacks into a dictionary and starts Process as a coroutine. Process builds the URL,
 * waits for the response and walks the top-level keys and three nested levels. It then calls at
 * most one callback and destroys this component, so each instance handles one request; Success and
 * Error here only log.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;

public class RequestUserFavoriteQuestionListController : MonoBehaviour, IRequest
{
    
    public void  List (String perPage, String page)
    {
        // Without caller callbacks the results go to the logging handlers below.
        List(perPage, page, this.Success, this.Error);
 
    }
    public void  List (String perPage, String page, Action < IApiSuccess>  success, Action < IApiError> error)
    {
        var param = new Dictionary<string, string>();
        // perPage ends up in the URL path and page in the query string; both are passed as strings
        // and sent exactly as given.
        param.Add("per_page", perPage);
        param.Add("page", page);
        param.Add("access_token", SecurePlayerPrefs.GetString("access_token"));
        
        var dictionaryObjects = new Dictionary<string,object>();
        // This uses the same endpoint property as the single-favorite request; here it is a GET
        // with the page size appended to the path.
        dictionaryObjects.Add("endpoint", Endpoints.Instance.userFavoriteQuestion);
        dictionaryObjects.Add("params", param);
        dictionaryObjects.Add("success", success);
        dictionaryObjects.Add("error", error);
       

        StartCoroutine(Process(dictionaryObjects));
    }
    
    public IEnumerator Process(Dictionary<string,object> dictionaryObjects) {
        
        //param 
        Dictionary<string, string> param = null;
        Action<IApiSuccess> success = null;
        Action<IApiError> error = null;
        String endpoint = null;

        
        // Keys are matched exactly; a missing key leaves its local null and a value of the wrong
        // type makes the cast throw.
        foreach (var entry in dictionaryObjects)
        {
            if (entry.Key.Equals("endpoint"))
            {
                endpoint = (string)entry.Value;
            }
            if (entry.Key.Equals("params"))
            {
                param = (Dictionary<string, string>)entry.Value;
            }
            if (entry.Key.Equals("success"))
            {
                success =  (Action< IApiSuccess > ) entry.Value;
            }
            if (entry.Key.Equals("error"))
            {
                error =  (Action<IApiError>) entry.Value; 
            }
        }

        //access token
        string accessToken = null;

        //page
        string page = null;

        //per_page
        string perPage = null;

        // Each parameter is logged with the token value replaced by ***; accessToken and page keep
        // their key=value form for the query string, while perPage keeps only its value for the
        // path.
        foreach (var entry in param)
        {
             
            Debug.Log(entry.Key+"==>"+(entry.Key.Equals("access_token")?"***":entry.Value));
            if (entry.Key.Equals("access_token"))
            {
                accessToken = entry.Key+"="+entry.Value;
            }

            if (entry.Key.Equals("page"))
            {
                page = entry.Key+"="+entry.Value;
            }

            if (entry.Key.Equals("per_page"))
            {
                perPage = entry.Value;
            }
        }

        //url
        string url = Api.Instance.GetURLEndpoint(endpoint);
        // Example: perPage 10, page 2 and token T give endpoint/10?access_token=T&page=2. A key
        // absent from param leaves its part empty, since concatenating a null string adds nothing.
        url+="/"+perPage+"?"+accessToken+"&"+page;
        // The logged URL swaps the token part for access_token=***, so the printed URL does not
        // contain the token value.
        Debug.Log(url.Replace("?"+accessToken, "?access_token=***"));

        
        // No form is given, so WWW issues a GET.
        WWW w = new WWW(url);
        yield return w;

        IApiSuccess successResponse = new ApiSuccess();
        IApiError errorResponse = new ApiError();  
        
        string response = Api.Instance.HandleWWWResponse(w);
        JSONObject obj = new JSONObject(response);
        FavoriteQuestionModel favoriteQuestionModel = new FavoriteQuestionModel();
        Paginate paginate = new Paginate();
        List<QuestionModel> listQuestionModel  = new List<QuestionModel>();
        
        // Parsing happens only when the transfer reported no error and the body is a JSON object;
        // anything else becomes an error response.
        if (string.IsNullOrEmpty(w.error) && obj.type ==JSONObject.Type.OBJECT) {
            int responseCount = obj.list.Count;
      
            int ctr=0;
            while(ctr<responseCount){
                QuestionModel questionModel = new QuestionModel();
                CategoryModel categoryModel = new CategoryModel();
                
                string key = obj.keys[ctr];
                JSONObject value = obj.list[ctr];
                
                // Pagination fields are JSON numbers read from value.n; keys absent from the body
                // leave their Paginate field at its default.
                if(key=="total"){
                    paginate.total =  Convert.ToInt32(value.n);
                }
                
                if(key=="per_page"){
                    paginate.perPage =  Convert.ToInt32(value.n);
                }  

                if(key=="current_page"){
                    paginate.currentPage =  Convert.ToInt32(value.n);
                } 

                if(key=="last_page"){
                    paginate.lastPage =  Convert.ToInt32(value.n);
                } 

                if(key=="from"){
                    paginate.from =  Convert.ToInt32(value.n);
                } 

                if(key=="to"){
                    paginate.to =  Convert.ToInt32(value.n);
                } 

                if(key=="data"){
                    
                    // Each element of data is one question; fresh question, category and answer
                    // objects per element keep one question's values out of the next.
                    foreach(JSONObject j in value.list)
                    {
                        AnswerModel answerModel = new AnswerModel();
                        List<AnswerModel> listAnswerModel = new List<AnswerModel>();
                        questionModel = new QuestionModel();
                        categoryModel = new CategoryModel();
                        
                        // An element that is not a JSON object still adds an empty QuestionModel,
                        // so the list gets one entry per data element.
                        if (j.type ==JSONObject.Type.OBJECT) {
                            int responseCount2 = j.list.Count;
                            int ctr2=0;
                            while(ctr2<responseCount2){

                            
                                string key2 = j.keys[ctr2];
                                JSONObject value2 = j.list[ctr2];

                                if(key2=="id"){
                                    // The question id arrives as a JSON string; a null str gives 0
                                    // and non-numeric text throws FormatException.
                                    questionModel.id =  Convert.ToInt32(value2.str);
                                }
                                
                                if(key2=="description"){
                                    string question = string.Empty;
                                    
                                    // A JSON null description yields an empty string rather than
                                    // null.
                                    if(!value2.IsNull){
                                        // Unescapes in three steps. First each backslash-n pair
                                        // becomes the marker ||n, then all other backslashes are
                                        // dropped, then the marker becomes a real newline.
                                        // Example: a\nb\/c becomes a||nb\/c, then a||nb/c, then a,
                                        // newline, b/c. Dropping backslashes first would leave a
                                        // plain n instead of a line break, and text already
                                        // containing ||n also turns into a newline.
                                        question = value2.str.Replace("\\n", "||n");
                                        question = question.Replace("\\", string.Empty);
                                        question = question.Replace("||n","\n");
                                    }

                                    questionModel.question =  question;
                                }

                                if(key2=="created_by_user_id"){
                                    questionModel.creatorUserID =  value2.str;
                                }  

                                if(key2=="created_by_username"){
                                    questionModel.creatorUserName =  value2.str;
                                } 

                                if(key2=="default_profile_image"){
                                    // Backslashes are stripped, so an escaped path such as
                                    // a\/b.png becomes a/b.png; a null value yields an empty
                                    // string.
                                    questionModel.creatorProfileImage=  value2.IsNull?string.Empty:value2.str.Replace("\\", string.Empty);
                                } 
                                

                                if(key2=="category"){
                                     // A category that is not a JSON object still assigns an empty
                                     // CategoryModel to the question.
                                     if (value2.type ==JSONObject.Type.OBJECT) {
                                        int responseCount3 = value2.list.Count;
                                        int ctr3=0;
                                        while(ctr3<responseCount3){
                                            string key3 = value2.keys[ctr3];
                                            JSONObject value3 = value2.list[ctr3];
                                            
                                            if(key3=="id"){
                                                // Category fields mostly arrive as JSON strings and
                                                // go through Convert.ToInt32, where a null str gives
                                                // 0; spend_create_a_question is read as a number
                                                // instead.
                                                categoryModel.id =  Convert.ToInt32(value3.str);
                                            }
                                            
                                            if(key3=="category"){
                                                categoryModel.category =  value3.str;
                                            }  

                                            if(key3=="type"){
                                                categoryModel.typeId =  Convert.ToInt32(value3.str);
                                            }  

                                             if(key3=="status"){
                                                categoryModel.status =  Convert.ToInt32(value3.str);
                                            } 

                                            if(key3=="mocash_to_unlock"){
                                                categoryModel.mocashToUnlock =  Convert.ToInt32(value3.str);
                                            }

                                            if(key3=="mocash_temp_to_unlock"){
                                                categoryModel.mocashToTempUnlock =  Convert.ToInt32(value3.str);
                                            }
                                            
                                            if(key3=="create_text_cost"){
                                                categoryModel.mocashToCreateTextQuestions =  Convert.ToInt32(value3.str);
                                            }

                                            if(key3=="create_photo_cost"){
                                                categoryModel.mocashToCreatePhotoQuestions =  Convert.ToInt32(value3.str);
                                            }

                                            if(key3=="create_video_cost"){
                                                categoryModel.mocashToCreateVideoQuestions =  Convert.ToInt32(value3.str);
                                            }

                                            if(key3=="description"){
                                                categoryModel.description =  value3.str;
                                            } 

                                            if(key3=="temp_expiration"){
                                                categoryModel.temp_expiration =  value3.str;
                                            } 

                                            if(key3=="remaining_time"){
                                                categoryModel.remaining_time =  value3.str;
                                            } 

                                            if(key3=="spend_create_a_question"){
                                                categoryModel.mocashToCreateQuestions =  Convert.ToInt32(value3.n);
                                            } 

                                            if(key3=="is_locked"){
                                                categoryModel.isLocked =  Convert.ToInt32(value3.str);
                                            }

                                              if(key3=="image"){
                                                categoryModel.imageURL =  value3.IsNull?string.Empty:value3.str.Replace("\\", string.Empty);
                                            } 

                                                                               
                                            ctr3++;
                                        }
                                    
                                    }
                                    
                                    
                                    questionModel.category = categoryModel;
                                }

                                if(key2=="image"){
                                    questionModel.imageURL=  value2.IsNull?string.Empty:value2.str.Replace("\\", string.Empty);
                                } 

                                if(key2=="video"){
                                    questionModel.videoURL =  value2.IsNull?string.Empty:value2.str.Replace("\\", string.Empty);
                                }

                                if(key2=="is_comment_type"){
                                    // Only the exact string 0 means false; any other value,
                                    // including one with no string form, counts as true.
                                    questionModel.isCommentType =  (value2.str=="0"?false:true);
                                }

                                if(key2=="is_voted"){
                                    // is_voted and is_favorite are JSON booleans read from
                                    // value.b.
                                    questionModel.isVoted =  value2.b;
                                }

                                if(key2=="is_favorite"){
                                    questionModel.isFavorite =  value2.b;
                                }

                                if(key2=="vote_count"){
                                    // vote_count is a JSON number, unlike the string-encoded id.
                                    questionModel.voteCount =  Convert.ToInt32(value2.n);
                                }
                                
                                if(key2=="created_at"){
                                    questionModel.createdAt =  value2.str;
                                } 

                                if(key2=="updated_at"){
                                    questionModel.updatedAt =  value2.str;
                                } 

                                if(key2=="answers"){
                                    // When answers is not an array the question still gets the
                                    // empty list, so answers is set whenever the key is present.
                                    if (value2.type ==JSONObject.Type.ARRAY) {
                                                   
                                       foreach(JSONObject value4  in value2.list){
                                            // Each answer element is walked by its own key list,
                                            // and a fresh AnswerModel per element keeps answers
                                            // separate.
                                            int responseCount4 = value4.list.Count;
                                            answerModel = new AnswerModel();
                                            int ctr4=0;
                                            while(ctr4<responseCount4){
                                                                       
                                                string key5 = value4.keys[ctr4];
                                                JSONObject value5 = value4.list[ctr4];
                                                
                                                if(key5=="id"){
                                                    answerModel.id =  Convert.ToInt32(value5.str);
                                                }
                                                
                                                if(key5=="answer"){
                                                    string answer = string.Empty;
                                                    
                                                    if(!value5.IsNull){
                                                         // This is the same three-step unescaping as the
                                                         // question text: backslash-n becomes a newline and
                                                         // all other backslashes are removed.
                                                         answer = value5.str.Replace("\\n", "||n");
                                                        answer = answer.Replace("\\", string.Empty);
                                                        answer = answer.Replace("||n","\n");
                                                    }
                                                   
                                                    answerModel.answer =  answer;
                                                } 

                                                if(key5=="points"){
                                                    // Answer id and points arrive as JSON strings and
                                                    // convert to 0 when str is null.
                                                    answerModel.points =  Convert.ToInt32(value5.str);
                                                } 

                                                if(key5=="created_at"){
                                                    answerModel.createdAt =  value5.str;
                                                }

                                                if(key5=="updated_at"){
                                                    answerModel.updatedAt =  value5.str;
                                                }

                                                ctr4++;
                                            }
                                            listAnswerModel.Add(answerModel);
                                        }   
                                    
                                    }
                                    questionModel.answers = listAnswerModel;
                                } 
                                           

                                ctr2++;
                            }

                            
                            
                           
                        }
                           // The question is added once per data element, after all its keys are
                           // read.
                           listQuestionModel.Add(questionModel);
                    }
                       
                }
                ctr++;
            }        
        }
        else
        {
            // The transfer error text is used when present, otherwise the literal Error. A body
            // that is not a JSON object therefore yields an error response even without a transfer
            // error.
            errorResponse.SetResponse(string.IsNullOrEmpty(w.error) ? "Error" : w.error);
        }
        
        // The wrapper is filled even on failure, but it reaches success only when no error
        // response was set.
        favoriteQuestionModel.listQuestionModel = listQuestionModel;
        favoriteQuestionModel.paginate = paginate;

        //assign whatever response from server as a response of ApiSuccess
        successResponse.SetResponse(favoriteQuestionModel);
        // Either callback may be null, in which case the result is dropped.
        if(errorResponse.Response() == null){
            if(success !=null){
               success(successResponse);
            }
        } else if(error !=null){
            error(errorResponse);
        }
        
        StopCoroutine(Process(dictionaryObjects));
        // Removing the component after one request means each further page needs a new instance.
        Destroy(this);


    }
    
    private void OnDisable() {
         // Disabling the object removes the component, so a pending request stops before its
         // callbacks run.
         StopCoroutine(Process(null));
        Destroy(this);
    }

    public void  Success ( IApiSuccess success)
    {
            if (success.Response() != null) {
            Debug.Log("Success:"+success.Response());

            // The cast relies on Process always storing a FavoriteQuestionModel in the success
            // response.
            FavoriteQuestionModel favoriteQuestionModel = (FavoriteQuestionModel)success.Response();
            Paginate paginate = favoriteQuestionModel.paginate;
            Debug.Log("page:"+paginate.currentPage);
            List<QuestionModel> listQuestionModel = favoriteQuestionModel.listQuestionModel;
            foreach(QuestionModel q in listQuestionModel){
                Debug.Log(q.id);
                Debug.Log(q.question);
                Debug.Log(q.description);

                CategoryModel categoryModel = q.category;
                
                Debug.Log("==========================================");
                Debug.Log("category_id:"+categoryModel.id);
                Debug.Log("category:"+categoryModel.category);
                Debug.Log("typeId:"+categoryModel.typeId);
                Debug.Log("status:"+categoryModel.status);
                Debug.Log("imageURL:"+categoryModel.imageURL);
                Debug.Log("createdAt:"+categoryModel.createdAt);
                Debug.Log("updatedAt:"+categoryModel.updatedAt);
                Debug.Log("==========================================");

                List<AnswerModel> listAnswerModel = q.answers;
                foreach(AnswerModel a in listAnswerModel){
                    
                    Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
                    Debug.Log(a.id);
                    Debug.Log(a.answer);
                    Debug.Log(a.points);
                    Debug.Log(a.createdAt);
                    Debug.Log(a.updatedAt);
                    Debug.Log("+++++++++++++++++++++++++++++++++++++++++");
                }

            }
            

        }
    }
    public void  Error ( IApiError error)
    {
            if (error.Response() != null) {
            // The response here is either the transfer error text or the literal Error, so it is
            // logged without a cast.
            Debug.Log("Error:"+error.Response());
            
            }
    }
    
}

using UnityEngine;
using System;

public static class AnswersCountManager
{
    /// <summary>
    /// Asks the server for how everybody answered the question and hands back the finished request.
    /// </summary>
    public static void LoadAnswerStats(string questionId, Action<WWW> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("access_token", SecurePlayerPrefs.GetString("access_token"));
        form.AddField("question_id", questionId);
        // Token and id are sent as POST form fields; the callback gets the raw WWW, so the caller
        // does the parsing and error checks.
        new WWWExt(Api.Instance.GetURLEndpoint("question/stats"), form, callback);
    } // end of LoadAnswerStats()
} // end of class AnswersCountManager

/*
 * Carries an error code and message, which default to 0 and null when omitted.
 */
using UnityEngine;

public sealed class ErrorModel
{
    public ErrorModel(int code = 0, string message = null)
    {
            this.code = code;
            this.message = message;
    }
    public int code { get; set; }

    public string message { get; set; }
}

/*
 * Holds an access token with its type, lifetime value and refresh token.
 */
using UnityEngine;

using JalsaLio;

public class TokenModel {
	public string accessToken;	
	public string tokenType;
	public int expiresIn;	
	public string refreshToken;

	public TokenModel()
	{
		this.accessToken = null;	
		this.tokenType = null;
		this.expiresIn = 0;
		// Unlike the other strings, the refresh token starts as an empty string rather than null.
		this.refreshToken = string.Empty;
	}

    public TokenModel(string accessToken, string tokenType,  int expiresIn, string refreshToken)
    {
        this.accessToken = accessToken;
        this.tokenType = tokenType;
        this.expiresIn = expiresIn;
        this.refreshToken = refreshToken;
    }
}

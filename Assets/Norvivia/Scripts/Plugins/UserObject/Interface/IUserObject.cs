/*
 * Contract for a user with an id and keyed social entries.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IUserObject
{
    string id { get; }

    List<SocialObject> social { get; }

    SocialObject GetSocial(string key);
}

/*
 * Contract for a keyed social entry that holds a list of key-value info.
 */
using System.Collections.Generic;

public interface ISocialObject
{
    string key { get; }

    List<UserInfo> info { get; }

    string GetInfo(string key);

    void Update(string key, string value);
}

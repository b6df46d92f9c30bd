/*
 * Contract for loading a list, optionally by id and with a success-and-message callback.
 */
using System;

public interface IListing
{
    void LoadList();

    void LoadList(Action<bool, string> callback);

    void LoadList(string id);

    void LoadList(string id, Action<bool, string> callback);

    void ClearList();

    string ViewerId { get; set; }
}

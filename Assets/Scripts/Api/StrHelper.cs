/// <summary>
/// Text from the server with its escaping backslashes removed.
/// </summary>
public static class StrHelper {

	public static string CleanURLString(JSONObject value){
		// Null, JSON null or a non-string gives an empty string. For example, "img\/a.png" becomes
		// "img/a.png".
		return value == null || value.IsNull || value.str == null ? string.Empty : value.str.Replace("\\", string.Empty);
	}
}

using UnityEngine;
using System.IO;

/// <summary>
/// The photo / video picker and preview of the question creator (key "MediaUploader").
/// </summary>
public class MediaUploadController : SelectableGroup {

	/***
	 * "clip.mp4" → "mp4"
	 **/
	public static string GetExtensionName(string fileName){
		return Path.GetExtension (fileName).TrimStart ('.');
	}

	/***
	 * "/a/b/clip.mp4" → "clip.mp4"
	 **/
	public static string GetFullFileName(string path){
		return Path.GetFileName (path);
	}

	/***
	 * "clip.mp4" → "clip"
	 **/
	public static string GetFileName(string fullFileName){
		return Path.GetFileNameWithoutExtension (fullFileName);
	}
}

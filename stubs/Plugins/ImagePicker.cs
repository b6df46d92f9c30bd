// Stand-in for the ElicitIce image/video picker plugin (ElicitIce.ImagePicker / ImagePickerData): no device gallery; it hands back a file the host or a test names.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace ElicitIce
{
	public class ImagePickerData
	{
		public bool bestFit;
		public Delegate callback;     // the scripts pass an ElicitIce.ImageResultFunc (declared in their own sources): void(string path)
		public string fileName;
		public string fileSubDir;
		public string fileType;
		public string gameObject;
		public Texture2D loadImage;
		public int maxHeight;
		public int maxWidth;
		public bool showCamera;
		public bool useDefault;
	}

	public class ImagePicker : MonoBehaviour
	{
		// Stand-in only: the file the next StartImagePicker call "picks" (used once, then cleared).
		// Null, empty or a missing file means the user cancelled.
		public static string NextPickedFile;

		public static string GetInternalDir() => Application.persistentDataPath;

		public virtual void ImagePickerCallback(string result) { }

		// Copies the named file to GetInternalDir()/fileSubDir/(fileName or its own name) and reports that path;
		// with no file named, reports null (cancel). Reports through data.callback if set, else ImagePickerCallback.
		// No scaling or camera: maxWidth/maxHeight/bestFit/showCamera/loadImage are not acted on.
		public void StartImagePicker(ImagePickerData data)
		{
			string source = NextPickedFile;
			NextPickedFile = null;
			string result = null;
			if (!string.IsNullOrEmpty(source) && File.Exists(source))
			{
				string dir = Path.Combine(GetInternalDir() ?? "", data?.fileSubDir ?? "");
				string name = string.IsNullOrEmpty(data?.fileName) ? Path.GetFileName(source) : data.fileName;
				result = Path.Combine(dir, name);
				if (Path.GetFullPath(result) != Path.GetFullPath(source))
				{
					Directory.CreateDirectory(dir);
					File.Copy(source, result, true);
				}
			}
			if (data?.callback != null)
			{
				try { data.callback.DynamicInvoke(result); }
				catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			else
			{
				ImagePickerCallback(result);
			}
		}
	}
}

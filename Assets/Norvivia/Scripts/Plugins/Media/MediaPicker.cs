/*
 * Wraps the ImagePicker base class as one long-lived component that opens the device gallery for
 * images or videos and hands the chosen result to a one-shot callback. An Open method stores the
 * caller's callback, records the media type, points the internal callback at GalleryDidSelect,
 * fills the shared request data and calls StartImagePicker. The result arrives in
 * ImagePickerCallback, which forwards it to GalleryDidSelect, and that method picks the image-path
 * or video callback by media type. Every callback that runs is cleared afterwards, and each new
 * request first clears the ones left from the previous one.
 */
using UnityEngine;
using ElicitIce;
using JalsaLio;

namespace Norvivia.Native
{
    public class MediaPicker : ImagePicker
    {

        /// <summary>
        /// Request settings reused by every picker call. Init builds them and sets
        /// ImagePickerCallback as their result hook, so Init must run before any Open method
        /// touches them.
        /// </summary>
        ImagePickerData data;
        public bool useCamera;
        public bool useDefault;

        /// <summary>
        /// Internal one-shot hook that ImagePickerCallback invokes; the Open methods set it to
        /// GalleryDidSelect.
        /// </summary>
        System.Action<string> callback;
        private static MediaPicker instance;
        /// <summary>
        /// Decides which typed callback GalleryDidSelect fires. Only the Open methods set it, and
        /// ResetCallbacks leaves it unchanged.
        /// </summary>
        MediaType mediaType;
        System.Action<string> selectVideoCallback;
        System.Action<string> selectImagePathCallback;
        System.Action<string> getThumbanailCallback;
        System.Action<byte[]> selectImageCallback;
        System.Action didCancelMediaPicker;


        public bool isGalleryOpen;
        public bool bestFit = true;
        /// <summary>
        /// Size table indexed by sizeX and sizeY; with both at 3 the requested maximum is sizes[3],
        /// which gives 2048 by 2048.
        /// </summary>
        int[] sizes = { 256, 512, 1024, 2048, 4096, 4100 };
        int sizeX = 3;
        int sizeY = 3;

        /// <summary>
        /// Returns the shared picker. It first adopts one already in the scene; otherwise it
        /// creates a MediaPicker GameObject that survives scene loads and initialises it.
        /// </summary>
        public static MediaPicker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(MediaPicker)) as MediaPicker;
                }
                if (instance == null)
                {
                    GameObject gameObject = new GameObject("MediaPicker");
                    instance = gameObject.AddComponent<MediaPicker>();
                    DontDestroyOnLoad(gameObject);
                    instance.Init();
                }
                return instance;
            }
        }

        /// <summary>
        /// If no shared instance is set yet, adopts the first MediaPicker found in the scene, which
        /// need not be this one, then builds this component's own request data.
        /// </summary>
        void Awake()
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(MediaPicker)) as MediaPicker;
            }
            Init();
        }

        /// <summary>
        /// Creates fresh request data that names this GameObject and routes results to
        /// ImagePickerCallback; calling it again discards any earlier settings.
        /// </summary>
        void Init()
        {
            data = new ImagePickerData();
            data.loadImage = null;
            data.fileName = null;
            data.gameObject = gameObject.name;
            data.callback = new ImageResultFunc(ImagePickerCallback);
        }

        public void OpenImageGallery(System.Action<byte[]> selectImageCallback, System.Action didCancelMediaPicker = null)
        {
            ResetCallbacks();
            this.selectImageCallback = selectImageCallback;
            this.didCancelMediaPicker = didCancelMediaPicker;
            mediaType = MediaType.Image;

        }

        public void OpenImageGallery(System.Action<string> selectImagePathCallback, System.Action didCancelMediaPicker = null)
        {
            ResetCallbacks();
            this.selectImagePathCallback = selectImagePathCallback;
            this.didCancelMediaPicker = didCancelMediaPicker;
            mediaType = MediaType.Image;

            isGalleryOpen = true;
            callback = GalleryDidSelect;

            data.bestFit = bestFit;
            data.showCamera = useCamera;
            data.useDefault = useDefault;
            data.fileSubDir = "xxd";
            data.maxWidth = sizes[sizeX];
            data.maxHeight = sizes[sizeY];
            data.fileType = "image/*";
            StartImagePicker(data);
        }

        public void OpenVideoGallery(System.Action<string> selectVideoCallback, System.Action didCancelMediaPicker = null)
        {
            ResetCallbacks();
            this.selectVideoCallback = selectVideoCallback;
            this.didCancelMediaPicker = didCancelMediaPicker;
            mediaType = MediaType.Video;

            isGalleryOpen = true;
            callback = GalleryDidSelect;

            data.bestFit = bestFit;
            data.showCamera = useCamera;
            data.useDefault = useDefault;
            data.fileSubDir = "xxd";
            data.maxWidth = sizes[sizeX];
            data.maxHeight = sizes[sizeY];
            data.fileType = "video/*";
            StartImagePicker(data);
        }

        public void GetThumbnail(string path, System.Action<string> getThumbanailCallback)
        {
            ResetCallbacks();
            this.getThumbanailCallback = getThumbanailCallback;

            data.bestFit = bestFit;
            data.showCamera = useCamera;
            data.useDefault = useDefault;
            data.fileSubDir = "xxd";
            data.maxWidth = sizes[sizeX];
            data.maxHeight = sizes[sizeY];
            data.fileType = "image/*";
        }

        /// <summary>
        /// Passes the path to the pending thumbnail callback once, then clears it so a repeated
        /// call does nothing.
        /// </summary>
        public void DidGetThumbnail(string path)
        {
            if (getThumbanailCallback != null)
            {
                getThumbanailCallback(path);
                getThumbanailCallback = null;
            }
        }

        /// <summary>
        /// Routes a picker result to the callback that matches mediaType; the string parameter
        /// hides the data field here. A callback that is null or already used is skipped.
        /// </summary>
        public void GalleryDidSelect(string data)
        {
            switch (mediaType)
            {
                case MediaType.Image:
                    if (selectImagePathCallback != null)
                    {
                        selectImagePathCallback(data);
                        selectImagePathCallback = null;
                    }
                    break;
                case MediaType.Video:
                    if (selectVideoCallback != null)
                    {
                        selectVideoCallback(data);
                        selectVideoCallback = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the cancel callback if one is set, then clears every pending typed callback, so a
        /// later result reaches none of them.
        /// </summary>
        public void GalleryDismiss(string message)
        {
            if (didCancelMediaPicker != null)
                didCancelMediaPicker();
            ResetCallbacks();
        }

        /// <summary>
        /// Clears all typed callbacks but leaves callback, mediaType and isGalleryOpen as they are.
        /// </summary>
        void ResetCallbacks()
        {
            getThumbanailCallback = null;
            selectImageCallback = null;
            selectImagePathCallback = null;
            selectVideoCallback = null;
            didCancelMediaPicker = null;
        }

        /// <summary>
        /// Result hook registered in Init: logs the result and the internal directory, then fires
        /// callback. It is cleared even when it was already null, so a second result for the same
        /// request is dropped.
        /// </summary>
        public override void ImagePickerCallback(string result)
        {
            if (callback != null)
            {
                NorviviaDebugger.DebugLog(result, this, "ImagePickerCallback");
                NorviviaDebugger.DebugLog(GetInternalDir(), this, "ImagePickerCallback");
                callback(result);
            }
            callback = null;
        }
    }
}

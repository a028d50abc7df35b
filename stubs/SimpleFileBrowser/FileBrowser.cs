// Stand-in for SimpleFileBrowser: FileBrowser, the load dialog, answered from the start through Answer (a picked path) or Cancel.
using System.IO;
using UnityEngine;

namespace SimpleFileBrowser
{
    public partial class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);

        public delegate void OnCancel();

        public enum PickMode
        {
            Folders = 1
        }

        private static OnSuccess s_onSuccess;
        private static OnCancel s_onCancel;

        public static bool IsOpen { get; private set; }

        /// <summary>
        /// No dialog appears, unlike SimpleFileBrowser: multi-selection, start path, file name and
        /// button text are ignored, and Answer or Cancel stands in for the user.
        /// </summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection, string initialPath, string initialFilename, string title, string loadButtonText)
        {
            if (IsOpen)
            {
                return false;
            }

            s_onSuccess = onSuccess;
            s_onCancel = onCancel;
            IsOpen = true;
            Debug.Log($"[file browser] {title} ({pickMode})");
            return true;
        }

        public static void Answer(string path)
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;
            s_onSuccess?.Invoke(new[] { Path.GetFullPath(path) });
        }

        public static void Cancel()
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;
            s_onCancel?.Invoke();
        }
    }
}

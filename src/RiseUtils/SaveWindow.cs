/*
 * Implements one file browser window used for saving, opening and exporting. Popup sets the mode,
 * the extension filter and a callback, restores the last folder stored for that mode, and shows
 * the window. Every change to Path goes through OnChangePath, which stores the folder, returns all
 * listed rows to a pool and relists folders and then matching files. Confirm checks the chosen
 * target and then runs DoSave, DoOpen or DoExport. Each of these hides the window and passes the
 * resulting path to the stored callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils
{
    public class SaveWindow: MonoBehaviour
    {
        /// <summary>
        /// Pool of hidden rows for reuse. activeFileItems holds the rows currently shown, and
        /// together the two lists account for every row instantiated.
        /// </summary>
        private Queue<FileItem> fileItemPool = new Queue<FileItem>();
        private List<FileItem> activeFileItems = new List<FileItem>();

        public TMP_InputField path;
        public TMP_InputField fileName;
        public TextMeshProUGUI fileNameLabel;
        public TextMeshProUGUI title;
        public TextMeshProUGUI confirmText;

        public GameObject fileItemPrefab;
        public GameObject hotkeyPrefab;

        public RectTransform fileList;
        public Scrollbar fileListScroll;
        public RectTransform hotkeysPanel;

        /// <summary>
        /// The setter refreshes the listing right away, so assigning Path both persists the folder
        /// and rebuilds the list.
        /// </summary>
        public string Path { get => path.text; set { path.text = value; OnChangePath(); } }
        
        public enum Type
        {
            Save,
            Open,
            Export
        }

        /// <summary>
        /// Set by Popup. The mode decides which PlayerPrefs key OnChangePath writes and which
        /// branch Confirm takes.
        /// </summary>
        private Type type;
        /// <summary>
        /// Always has a leading dot after Popup; a lone "." means folder-only mode with no file
        /// name.
        /// </summary>
        private string extension;
        private Action<string> action;
        /// <summary>
        /// Used instead of action by DoSave only when Popup received a non-empty loadPath.
        /// </summary>
        private Action<string, string> saveLoadAction;
        private string loadPath;

        private void Start()
        {
            // Create drives
            string[] drives = Directory.GetLogicalDrives();
            // Adds one shortcut button per logical drive. Each lambda captures that iteration's
            // drive string.
            foreach (string drive in drives)
            {
                string driveName = drive;
                GameObject hotkey = Instantiate(hotkeyPrefab);
                hotkey.transform.SetParent(hotkeysPanel, false);
                hotkey.GetComponentInChildren<TextMeshProUGUI>().text = driveName;
                hotkey.GetComponent<Button>().onClick.AddListener(() => { GoToPath(driveName); });
            }

            if (!Directory.Exists(Application.streamingAssetsPath + "/Maps"))
            {
                Directory.CreateDirectory(Application.streamingAssetsPath + "/Maps");
            }

            DirectoryInfo defaultMapDirInfo = new DirectoryInfo(Application.streamingAssetsPath + "/Maps");

            // The window hides itself once setup is done and stays hidden until Popup shows it.
            gameObject.SetActive(false);
        }

        public void SetSaveLoadAction(Action<string, string> action)
        {
            saveLoadAction = action;
        }

        public void GoToDesktop()
        {
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public void GoToMyComputer()
        {
            Path = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
        }

        public void GoToMyDocuments()
        {
            Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public void GoToPath(string path)
        {
            Path = path;
        }

        public void SetFile(string name)
        {
            fileName.text = name;
        }

        /// <summary>
        /// Directory.GetParent returns null at a root such as "C:\", so the path stays unchanged
        /// there.
        /// </summary>
        public void GoToAbove()
        {
            DirectoryInfo up = Directory.GetParent(Path);
            if (up != null)
            {
                Path = up.FullName;
                OnChangePath();
            }
        }

        public FileItem GetFileItem()
        {
            FileItem item;
            // An empty pool means a new row is created under fileList. Otherwise a pooled row is
            // reused and moved to the end.
            if (fileItemPool.Count == 0)
            {
                item = Instantiate(fileItemPrefab).GetComponent<FileItem>();
                item.transform.SetParent(fileList, false);
                activeFileItems.Add(item);
                return item;
            }

            item = fileItemPool.Dequeue();
            activeFileItems.Add(item);
            item.gameObject.SetActive(true);
            // Moving a reused row to the end keeps rows in request order, so folders stay ahead of
            // files and both stay sorted.
            item.transform.SetAsLastSibling();
            return item;
        }

        /// <summary>
        /// Hides one row and moves it from the active list to the pool.
        /// </summary>
        public void StoreFileItem(FileItem f)
        {
            f.gameObject.SetActive(false);
            activeFileItems.Remove(f);
            fileItemPool.Enqueue(f);
        }

        public void StoreAllFileItems()
        {
            // The active list is cleared after the loop, because removing entries inside the
            // foreach would break the enumeration.
            foreach (FileItem f in activeFileItems)
            {
                f.gameObject.SetActive(false);
                fileItemPool.Enqueue(f);
            }

            activeFileItems.Clear();
        }

        /// <summary>
        /// Saves Path under the key for the current mode, so the next Popup of that mode starts in
        /// the same folder.
        /// </summary>
        public void OnChangePath()
        {
            switch (type)
            {
                case Type.Save:
                    PlayerPrefs.SetString("RiseMapSavePath", Path);
                    break;
                case Type.Open:
                    PlayerPrefs.SetString("RiseMapOpenPath", Path);
                    break;
                case Type.Export:
                    PlayerPrefs.SetString("RiseMapExportPath", Path);
                    break;
            }

            StoreAllFileItems();

            // Any error is swallowed, such as a missing folder, denied access or an empty path
            // when no folder was stored yet. The list then stays empty.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Path);
                DirectoryInfo[] directories = dirInfo.GetDirectories();

                directories = directories.OrderBy(d => d.Name).ToArray();

                // The "*" + extension pattern shows only matching files. In folder-only mode the
                // pattern is "*." instead.
                FileInfo[] files = dirInfo.GetFiles("*" + extension);
                files = files.OrderBy(d => d.Name).ToArray();


                foreach (DirectoryInfo d in directories)
                {
                    GetFileItem().SetFile(d.Name, d.FullName, FileItem.fileType.Folder);
                }

                foreach (FileInfo d in files)
                {
                    GetFileItem().SetFile(d.Name, d.FullName, FileItem.fileType.File);
                }
            }
            catch (Exception)
            {

            }



            // Resets the scrollbar to 1 every time the listing is rebuilt.
            fileListScroll.value = 1f;
        }

        /// <summary>
        /// Example: an extension of "rmap" becomes ".rmap" and filters the listing. An empty
        /// extension becomes "." and hides the file name field, so the user picks a folder.
        /// </summary>
        public void Popup(SaveWindow.Type type, string extension, Action<string> action, string loadPath = null)
        {
            this.action = action;

            extension = "." + extension;
            this.extension = extension;
            
            if (extension == ".")
            {
                fileNameLabel.gameObject.SetActive(false);
                fileName.gameObject.SetActive(false);
            }
            else
            {
                fileNameLabel.gameObject.SetActive(true);
                fileName.gameObject.SetActive(true);
            }
            

            this.loadPath = loadPath;

            // The mode and extension must be set before Path is assigned below, because that
            // assignment already runs OnChangePath with them.
            this.type = type;
            // Clears any name left over from the last use of the window.
            fileName.text = "";
            switch (type)
            {
                case Type.Save:
                    // Returns an empty string when nothing was stored for this mode, which leaves
                    // the listing empty.
                    Path = PlayerPrefs.GetString("RiseMapSavePath");
                    title.text = LanguageManager.Instance.GetString("Save");
                    confirmText.text = LanguageManager.Instance.GetString("Save");
                    fileName.interactable = true;
                    break;
                case Type.Open:
                    Path = PlayerPrefs.GetString("RiseMapOpenPath");
                    title.text = LanguageManager.Instance.GetString("Open");
                    confirmText.text = LanguageManager.Instance.GetString("Open");
                    // In Open and Export the name field is read-only, so it is filled only through
                    // SetFile.
                    fileName.interactable = false;
                    break;
                case Type.Export:
                    Path = PlayerPrefs.GetString("RiseMapExportPath");
                    title.text = LanguageManager.Instance.GetString("Export");
                    confirmText.text = LanguageManager.Instance.GetString("Export");
                    fileName.interactable = false;
                    break;
            }

            OnChangePath();
            gameObject.SetActive(true);
        }

        public void Confirm()
        {
            if (Directory.Exists(Path))
            {
                // A file name is required unless the window is in folder-only mode.
                if (string.IsNullOrEmpty(fileName.text) && extension != ".")
                {
                    Confirmation.Instance.PopupOk(LanguageManager.Instance.GetString("Error"),
                        LanguageManager.Instance.GetString(type == Type.Save ? "No file name" : "No file selected"));
                    return;
                }

                // Example: Path "C:\Maps", name "level1" and extension ".rmap" give
                // "C:\Maps\level1.rmap". The name "level1.rmap" gives the same path, because the
                // extension is added only when the name does not already contain it. In
                // folder-only mode the result is Path itself.
                string file = Path +
                                    (extension == "." ? "" : (Utils.IsUnix() ? "/" : "\\") + fileName.text +
                                                             (fileName.text.Contains(extension) ? "" : extension));
                switch (type)
                {
                    case Type.Save:
                        if (File.Exists(file))
                        {
                            // An existing file is overwritten only after the user answers Yes,
                            // which runs DoSave as the callback.
                            Confirmation.Instance.Popup(LanguageManager.Instance.GetString("Save"),
                                LanguageManager.Instance.GetString("Overwrite"),
                                DoSave, Confirmation.ButtonType.YesNo);
                        }
                        else
                        {
                            DoSave();
                        }
                        break;
                    case Type.Open:
                        if (File.Exists(file))
                        {
                            DoOpen();
                        }
                        else
                        {
                            Confirmation.Instance.PopupOk(LanguageManager.Instance.GetString("Error"),
                                LanguageManager.Instance.GetString("No file selected"));
                        }

                        break;
                    case Type.Export:
                        // In export mode the target is Path itself, so this checks that the folder
                        // still exists.
                        if (Directory.Exists(file))
                        {
                            DoExport();
                        }
                        else
                        {
                            Confirmation.Instance.PopupOk(LanguageManager.Instance.GetString("Error"),
                                LanguageManager.Instance.GetString("No folder selected"));
                        }

                        break;
                }
            }
            else
            {
                Confirmation.Instance.PopupOk(LanguageManager.Instance.GetString("Error"),
                    LanguageManager.Instance.GetString("Nonexistent directory"));
            }
        }

        private void DoSave()
        {
            gameObject.SetActive(false);
            // Builds the path again with the same rule as Confirm, because DoSave can also run
            // later from the overwrite prompt.
            string file = Path + (Utils.IsUnix() ? "/" : "\\") + fileName.text +
                          (fileName.text.Contains(extension) ? "" : extension);

            if (!string.IsNullOrEmpty(loadPath))
            {
                saveLoadAction.Invoke(file, loadPath);
                return;
            }

            action.Invoke(file);
        }

        private void DoOpen()
        {
            gameObject.SetActive(false);
            // No extension is added, since in open mode the name comes from a listed file that
            // already has one.
            string file = Path + (Utils.IsUnix() ? "/" : "\\") + fileName.text;
            action.Invoke(file);
        }

        private void DoExport()
        {
            gameObject.SetActive(false);
            action.Invoke(Path);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        #region Singleton
        private static SaveWindow instance;
        public static SaveWindow Instance => instance;

        /// <summary>
        /// Each Awake overwrites Instance, so the most recent window to awake is the one used.
        /// </summary>
        void Awake()
        {
            instance = this;
        }
        #endregion
    }
}

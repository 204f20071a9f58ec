/*
 * One row of a file browser: SetFile stores the entry's path and kind and picks a folder or file
 * icon. On activation a folder sends SaveWindow to its path. A file passes its displayed text, not
 * its path, to SaveWindow.SetFile.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class FileItem : MonoBehaviour {
		public enum fileType {
			Folder, File
		}

		public Image icon;
		public TMPro.TextMeshProUGUI text;

		public Sprite folderIcon;
		public Sprite fileIcon;

		private fileType type;
		private string path;

		public void SetFile(string text, string path, fileType type) {
			this.text.text = text;
			this.path = path;
			this.type = type;

			switch(type) {
				case fileType.Folder:
					icon.sprite = folderIcon;
					break;
				case fileType.File:
					icon.sprite = fileIcon;
					break;
			}
		}

		public void GoToPath() {
			switch(type) {
				case fileType.Folder:
					SaveWindow.Instance.GoToPath(path);
					break;
				case fileType.File:
					SaveWindow.Instance.SetFile(text.text);
					break;
			}
		}
	}
}

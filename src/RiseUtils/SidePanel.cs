/*
 * Drives a slide-in panel through the animator's "Open" bool. Every way of closing it also closes
 * the manager's colour picker when one is assigned.
 */
using UnityEngine;

namespace RiseUtils
{
    public class SidePanel : MonoBehaviour
    {
        public Animator anim;

        public void Open()
        {
            anim.SetBool("Open", true);
        }

        public void Close()
        {
            // Closing needs RiseUtilsManager.Instance to exist, because its colorPicker is checked
            // here.
            anim.SetBool("Open", false);
            if (RiseUtilsManager.Instance.colorPicker)
            {
                RiseUtilsManager.Instance.colorPicker.Close();
            }
        }

        public void SetOpen(bool open)
        {
            anim.SetBool("Open", open);
            if (!open)
            {
                if (RiseUtilsManager.Instance.colorPicker)
                {
                    RiseUtilsManager.Instance.colorPicker.Close();
                }
            }
        }

        public void Toogle()
        {
            // Flips the bool and reads it back, so the colour picker is closed only when the panel
            // has just been set to closed.
            anim.SetBool("Open", !anim.GetBool("Open"));
            if (!anim.GetBool("Open"))
            {
                if (RiseUtilsManager.Instance.colorPicker)
                {
                    RiseUtilsManager.Instance.colorPicker.Close();
                }
            }
        }
    }
}

/*
 * Refreshes every technology card's owned state just before the window opens.
 */
using UnityEngine;

public class TechnologyWindow : Window
{
    public TechnologyViewer[] viewers;

    public override void Open()
    {
        for (int i = 0; i < viewers.Length; i++)
        {
            viewers[i].Init();
        }

        base.Open();
    }
}

using UnityEngine;
 //FPS Tracker
public class FPSDisplay : MonoBehaviour
{
    /// <summary>
    /// Smoothed frame time. Each frame moves 10% toward the latest delta, which damps jitter in the
    /// readout.
    /// </summary>
    float deltaTime = 0f;
    // Calculation for Frames Per Second
    void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }
    //Display Data
    void OnGUI()
    {
        //Calculation for Pixel Height to Font Size Ratio
        int w = Screen.width, h = Screen.height;
        // Font size and label height are 2% of the screen height, so the text scales with the
        // device.
        GUIStyle style = new GUIStyle();
        //Creating the Rectangle
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float msec = deltaTime * 1000.0f;
        // fps comes from the smoothed frame time, so it agrees with the ms figure.
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}

/*
 * Toggles an FPS panel with Shift+F and, while the panel is shown, prints the average frame rate
 * over each updateTime window.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    bool isActive;
    public GameObject zone;
    public Text fpsCount;
    float lastUpdateTime;
    public float updateTime;
    float summator;
    int steps;

    private void Start()
    {
        zone.SetActive(false);
        isActive = false;


    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift)&&(Input.GetKeyDown(KeyCode.F)))
        {
            isActive = !isActive;
            zone.SetActive(isActive);
            // Each toggle restarts the window and the counts, so old samples do not carry over.
            lastUpdateTime = Time.time;
            summator = 0;
            steps = 0;
        }

        if (isActive)
        {
            if(Time.time-lastUpdateTime> updateTime)
            {
                // Average rate is frames divided by their summed durations; 30 frames adding up to
                // 0.5 s gives 60. The frame that triggers the report is not counted.
                float result = steps / summator;
                fpsCount.text = result.ToString();

                summator = 0;
                steps = 0;
                lastUpdateTime = Time.time;

            }
            else
            {
                summator += Time.deltaTime;
                steps++;
            }
        }

    }
}

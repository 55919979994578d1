/*
 * Lets the mouse wheel raise or lower the global time scale in steps of 0.1 and shows the rounded
 * value in a TextMeshPro label on the same object.
 */
using UnityEngine;
using System;
using TMPro;

public class AdjustTimeScale : MonoBehaviour
{
    private TextMeshProUGUI textMesh;

    private void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>(); 

    }


    void Update(){
        if (Input.GetAxis("Mouse ScrollWheel") > 0f){ 
            if(Time.timeScale<1.0f)
                Time.timeScale += 0.1f;
            // The physics step follows the time scale, so there are as many fixed updates per
            // simulated second; a scale of 0.5 gives 0.01 s.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            if (textMesh != null)
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale,2);
            return;
        }
        
        if (Input.GetAxis("Mouse ScrollWheel") < 0f) {
            if(Time.timeScale>=0.2f)
                Time.timeScale -= 0.1f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            if (textMesh != null)
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale,2);
            return;

        }
		
    }

    private void OnApplicationQuit()
    {
        // Puts back scale 1 and the 0.02 s step on quit.
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = 0.02f;
    }

}

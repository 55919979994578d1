/*
 * Logs the object's rotation quaternion each frame while isActive is on, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestData : MonoBehaviour
{
    public bool isActive;

    void Start()
    {
        
    }

    string FormString(Quaternion q)
    {

        // Components are joined with single spaces in x y z w order.
        return q.x.ToString()+" "+q.y.ToString()+" "+ q.z.ToString()+" "+ q.w.ToString();
    }

    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            Debug.Log(FormString(this.transform.rotation));
        }
    }
}

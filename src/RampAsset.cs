/*
 * Asset created from the Create menu that holds a gradient with size, direction and overwrite
 * settings.
 */
using UnityEngine;

[CreateAssetMenu]
public class RampAsset : ScriptableObject {

    public bool			up = false;
    public Gradient		gradient = new Gradient();

    public int			size = 16; 
    public bool overwriteExisting = true;
}

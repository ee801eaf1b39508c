/*
 * Asset data for one visual theme: skybox with sky, fog and editor grid colours, particle colour
 * gradients, and opaque and transparent material pairs in advanced and basic sets.
 */
using UnityEngine;

public class ThemeScrObj : ScriptableObject
{
    public byte id;
    public string name;
    public Sprite icon;
    public string description;

    [Space(3)]
    public Material skybox;
    public Color skyColour;
    public Color fogColour;
    public Color editorGridColour;

    [Space(3)]
    public Gradient ambientParticleColourGradient;
    public Gradient warpSpeedParticleColourGradient;

    [Space(3)]
    public Material advancedMaterialMap;
    public Material advancedMaterialMapTransparent;

    [Space(3)]
    public Material basicMaterialMap;
    public Material basicMaterialMapTransparent;
}

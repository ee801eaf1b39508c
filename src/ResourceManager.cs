using System.Collections.Generic;
using UnityEngine;

// Used to stored scriptable object types which can only be instaniated at runtime.
public class ResourceManager : MonoBehaviour
{
    public List<BlockType> blockTypes;
    public static List<BlockType> BlockTypes;

    public List<AudioScrObj> audios;
    public static List<AudioScrObj> Audios;

    public List<ThemeScrObj> themes;
    public static List<ThemeScrObj> Themes;

    /// <summary>
    /// The static lists are only set here, so they stay null until this object's Start has run.
    /// </summary>
    private void Start()
    {
        BlockTypes = blockTypes;
        Audios = audios;
        Themes = themes;
    }
}

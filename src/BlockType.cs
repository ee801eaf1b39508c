/*
 * Asset data for one kind of level block: id, name, category, icon, render and collision meshes, a
 * tag, and boolean behaviour flags such as transparency, killing on contact, moving, crushing and
 * gravity switching.
 */
using UnityEngine;

public class BlockType : ScriptableObject
{
    public byte id;
    public string name;
    public bool canBeMerged;
    public string description;
    public GlobalManager.BlockCategory category;
    public Sprite icon;
    public Mesh mesh;
    public Mesh collisionMesh;

    [Space(3)]
    public bool isTransparent;
    public bool killOnContact;
    public bool moving;
    public bool crushing;

    public bool ghostBlock;
    public bool gravitySwitcher;
    public bool teleporter;
    public bool speedChanger;
    public bool lightController;

    public string tag = "Untagged";
}

/*
 * Holds references to an event icon's background sprite, title and time text.
 */
using UnityEngine;

public class MetaMapEventIcon : MonoBehaviour 
{
    public SpriteRenderer backgroundSprite;
    public tk2dTextMesh titleText;
    public tk2dTextMesh timeText;

    private bool _activated = false;
}

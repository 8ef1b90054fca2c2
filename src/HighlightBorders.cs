/*
 * Tints every renderer in BeamsToHighlight once at start, setting both _Color and _SpecColor to
 * HighlightColor. Going through Renderer.material gives each beam its own material instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class HighlightBorders : MonoBehaviour {

    public List<Renderer> BeamsToHighlight;
    public Color HighlightColor;
    public Color EmissionColor;
    
    // Use this for initialization
    void Start()
    {
        foreach(Renderer beam in BeamsToHighlight)
        {
            beam.material.SetColor("_Color", HighlightColor);
            beam.material.SetColor("_SpecColor", HighlightColor);
        }
    }
}

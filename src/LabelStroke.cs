using UnityEngine;

/// <summary>
/// A label drawn with a stroke around its letters.
/// </summary>
public class LabelStroke : UILabel {
}

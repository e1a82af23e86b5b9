/*
 * A Button subclass with no added behaviour that requires an Image on its object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Image))]
public class ScrollViewButton : Button {
}

/*
 * Empty BaseMenu subclass: the gifts panel gets its own component type, and all behaviour comes
 * from BaseMenu.
 */
using UnityEngine;

public class GiftsMenu : BaseMenu {
}

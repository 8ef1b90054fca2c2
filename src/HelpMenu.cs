/*
 * Empty BaseMenu subclass: the help panel gets all its behaviour from BaseMenu.
 */
using UnityEngine;

public class HelpMenu : BaseMenu {
}

/*
 * Stand-in for the FactionTerritories add-on, which can't be had here. Like the add-on's windows
 * and buttons, its members build text from literals, so that each kind of method the mod's loop
 * meets is here once.
 */
using System.Linq;

namespace FactionTerritories
{
    public abstract class Window
    {
        // Abstract: no body, so the loop passes over it.
        public abstract string Title();
    }

    public class VassalageWindow : Window
    {
        public readonly string Heading;

        // Constructors are not patched, so this stays in English.
        public VassalageWindow()
        {
            Heading = "Rename vassal outpost";
        }

        public override string Title()
        {
            return "Vassalisation opportunity";
        }

        public string Points(int points)
        {
            return "Vassalage points: " + points;
        }

        // A property getter is a method of its own.
        public string Colonists
        {
            get { return "Colonists"; }
        }

        // A near miss: no key has the colon, so this stays in English.
        public string ColonistsLabel()
        {
            return "Colonists:";
        }

        // The lambda's body lands in a compiler-generated class.
        public string Buttons()
        {
            return string.Join(" | ", new[] { 1, 10 }.Select(n => "Buy x" + n));
        }

        // Open generic: the loop passes over it.
        public T Pick<T>(T value)
        {
            return value;
        }
    }
}

/*
 * Stand-in for the game, which is a host program that is not rebuilt here. It holds only what the
 * mod's source uses: the startup attribute, the log, and the namespace that its using names.
 */
using System;

namespace Verse
{
    /// <summary>
    /// The game runs the class constructor of each class marked with this once all mods are loaded;
    /// here the example does that part.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    /// <summary>
    /// The game's log window is replaced by the console.
    /// </summary>
    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine(text);
        }

        public static void Warning(string text)
        {
            Console.WriteLine(text);
        }
    }
}

namespace RimWorld.Planet
{
    // A namespace exists only through a type in it, and the mod's file names this one in a using.
    public static class PlanetNamespace
    {
    }
}

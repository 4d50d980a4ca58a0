/*
 * Does the game's part for the mod: loads the add-on, runs the class constructor of each class in
 * the mod's assembly marked [StaticConstructorOnStartup], then shows the add-on's text.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using FactionTerritories;
using FactionTerritoriesCN;
using Verse;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The game loads every mod's assemblies before it runs any class constructor.
            Assembly.Load("FactionTerritories");
            RunStartup();
            ShowAddOnText();
        }

        public static void RunStartup()
        {
            foreach (var type in typeof(FactionTerritoriesCNMod).Assembly.GetTypes())
            {
                if (type.IsDefined(typeof(StaticConstructorOnStartupAttribute), false))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }

        // Mono inlines the add-on's small methods into a caller compiled before the patch, so this
        // must be compiled on its first call, after startup.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowAddOnText()
        {
            var window = new VassalageWindow();
            Console.WriteLine(window.Title());
            Console.WriteLine(window.Heading);
            Console.WriteLine(window.Points(12));
            Console.WriteLine(window.Colonists);
            Console.WriteLine(window.ColonistsLabel());
            Console.WriteLine(window.Buttons());
            Console.WriteLine(window.Pick("Faction"));
        }
    }
}

/*
 * Runs the example's startup in a new AppDomain for each test, with console output redirected into
 * a string and handed back through that domain's data, then checks the printed lines. The first
 * test runs the add-on load, startup and text display together. The second runs startup alone. A
 * separate test feeds a hand-built instruction list to the transpiler and inspects what comes out.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using FactionTerritoriesCN;
using HarmonyLib;
using Xunit;

namespace Tests
{
    public class StartupTests
    {
        // The mod's class constructor runs once per AppDomain, so each startup gets a fresh one and
        // hands back what it printed.
        static string RunInFreshDomain(CrossAppDomainDelegate startup)
        {
            var domain = AppDomain.CreateDomain("startup", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs inside the new domain, so its output can only come back
                // through that domain's data slot.
                domain.DoCallBack(startup);
                return (string)domain.GetData("output");
            }
            finally
            {
                // Unloading in the finally block drops the domain even if the callback throws, so
                // the next test runs the class constructors afresh.
                AppDomain.Unload(domain);
            }
        }

        static void Capture(Action startup)
        {
            var output = new StringWriter();
            // Console output is redirected before startup, so the mod's log lines and the
            // example's text both land in the writer.
            Console.SetOut(output);
            startup();
            AppDomain.CurrentDomain.SetData("output", output.ToString());
        }

        static void GameWithAddOn()
        {
            Capture(Example.Program.Main);
        }

        static void GameWithoutAddOn()
        {
            // Without Main's Assembly.Load the add-on is not loaded, so startup is expected to log
            // only the warning.
            Capture(Example.Program.RunStartup);
        }

        [Fact]
        public void WithTheAddOnItsKeyLiteralsComeOutInChinese()
        {
            // The last WriteLine leaves a trailing newline, so the split ends with an empty entry,
            // hence the final "".
            var lines = RunInFreshDomain(GameWithAddOn).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal(new[]
            {
                $"[FactionTerritoriesCN] Patched 6 methods (0 skipped). {FactionTerritoriesCNMod.Translations.Count} translation entries loaded.",
                "附庸化机会",
                "Rename vassal outpost",
                "附庸点数：12",
                "殖民者",
                "Colonists:",
                "购买1 | 购买10",
                "Faction",
                "",
            }, lines);
        }

        [Fact]
        public void WithoutTheAddOnOnlyTheWarningIsLogged()
        {
            Assert.Equal("[FactionTerritoriesCN] FactionTerritories assembly not found." + Environment.NewLine,
                RunInFreshDomain(GameWithoutAddOn));
        }
    }

    public class TranspilerTests
    {
        [Fact]
        public void OnlyLdstrOfAnExactKeyIsRewrittenInPlace()
        {
            var key = new CodeInstruction(OpCodes.Ldstr, "Colonists");
            var label = new Label();
            // The label on the key instruction must survive the rewrite so that branches to it
            // still land.
            key.labels.Add(label);
            var instructions = new[]
            {
                key,
                new CodeInstruction(OpCodes.Ldstr, "Colonists:"),
                new CodeInstruction(OpCodes.Ldc_I4, 7),
                new CodeInstruction(OpCodes.Ldstr, "Vassalage points: "),
                new CodeInstruction(OpCodes.Ret),
            };

            var result = StringReplacer.Transpiler(instructions).ToList();

            Assert.Equal(new[] { OpCodes.Ldstr, OpCodes.Ldstr, OpCodes.Ldc_I4, OpCodes.Ldstr, OpCodes.Ret }, result.Select(i => i.opcode));
            Assert.Equal(new object[] { "殖民者", "Colonists:", 7, "附庸点数：", null }, result.Select(i => i.operand));
            Assert.Equal(new[] { label }, result[0].labels);
        }
    }
}

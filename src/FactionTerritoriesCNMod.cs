/*
 * At game start this finds the loaded assembly named FactionTerritories and attaches a Harmony
 * transpiler to each of its concrete, non-generic methods that has a body. While each method is
 * being patched, the transpiler rewrites every string literal that exactly matches a key in
 * Translations to that key's Chinese value. Translations is the only shared state, and it is read
 * during patching. Static field initializers run before the static constructor body, so the table
 * is complete before the first patch. Text assembled at runtime is matched only piece by piece,
 * literal by literal, which is why some keys end in ": " or "(".
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using System.Reflection.Emit;
using Verse;
using RimWorld.Planet;

namespace FactionTerritoriesCN
{
    /// <summary>
    /// Verse runs this class's static constructor once during startup, after mods and defs are
    /// loaded, which triggers all patching below.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class FactionTerritoriesCNMod
    {
        /// <summary>
        /// Keys must equal the literal exactly, including case, spacing and punctuation, so
        /// "Vassalage points: " and "Vassalage points" need separate entries. A duplicate key would
        /// make the collection initializer throw, and the class would fail to initialize.
        /// </summary>
        public static readonly Dictionary<string, string> Translations = new Dictionary<string, string>
        {
            {"Vassalise settlement", "附庸化定居点"},
            {"Do not vassalise", "不附庸化"},
            {"Do you want to convert this defeated settlement into a vassal outpost?", "你要将这个被击败的定居点转化为附庸据点吗？"},
            {"Do you want to convert it into a vassal?", "你要将其转化为附庸吗？"},
            {"Vassalisation opportunity", "附庸化机会"},
            {"You have 24 hours to decide.", "你有24小时做出决定。"},
            {"This will remove the destroyed settlement marker and create a vassal outpost on the same tile.", "这将移除已摧毁的定居点标记，并在同一地块创建附庸据点。"},
            {"This will remove the settlement and replace it with a vassal outpost.", "这将移除定居点并替换为附庸据点。"},
            {"Open vassalage screen (purchase with points).", "打开附庸界面（用点数购买）。"},
            {"Open vassalage status and purchase options for this outpost's original faction.", "打开该据点原始派系的附庸状态和购买选项。"},
            {"Rename vassal outpost", "重命名附庸据点"},
            {"Rename the vassal outpost label.", "重命名附庸据点标签。"},
            {"Vassalage points: ", "附庸点数："},
            {"Vassalage points", "附庸点数"},
            {"Vassalage points per day per vassal", "每附庸国每日附庸点数"},
            {"Vassalage point multiplier per tech level", "每科技等级附庸点数倍率"},
            {"Not enough vassalage points.", "附庸点数不足。"},
            {"No valid vassal factions found.", "未找到有效的附庸派系。"},
            {"No vassal outposts exist.", "不存在附庸据点。"},
            {"No vassalage points available.", "没有可用的附庸点数。"},
            {"Missing vassal components.", "缺少附庸组件。"},
            {"Missing vassalage points component.", "缺少附庸点数组件。"},
            {"Vassal outpost has no valid original faction.", "附庸据点没有有效的原始派系。"},
            {"The vassal's offer has expired.", "附庸的提议已过期。"},
            {"Could not vassalise this settlement.", "无法附庸化此定居点。"},
            {"Buy x", "购买"},
            {"Buy max you can afford: x", "购买你能负担的最大数量"},
            {"Cannot afford any", "买不起任何物品"},
            {"No sellable items found for this faction (with current filters).", "该派系没有可售物品（当前筛选条件下）。"},
            {"Items are restricted to what this faction would sell at its settlements. Purchased items arrive by drop pods.", "物品限于该派系在其定居点出售的商品。购买的物品将通过投放舱送达。"},
            {"After purchase, choose whether they join as colonist or slave in the offer letter.", "购买后，在信件中选择他们作为殖民者还是奴隶加入。"},
            {"Choose whether they join as a free colonist or as a slave.", "选择他们作为自由殖民者还是奴隶加入。"},
            {"Colonists", "殖民者"},
            {"Colonist cost", "殖民者成本"},
            {"Colonist cost multiplier: x", "殖民者成本倍率：x"},
            {"No player home map available.", "没有可用的玩家家园地图。"},
            {"No player home map and no player caravan available.", "没有可用的玩家家园地图和远行队。"},
            {"Caravan inventory full or cannot accept items.", "远行队库存已满或无法接收物品。"},
            {"Caravan inventory unavailable.", "远行队库存不可用。"},
            {"Delivery failed.", "运送失败。"},
            {"Nothing to deliver.", "没有可运送的物品。"},
            {"Accept (colonist)", "接受（殖民者）"},
            {"Road construction", "道路建设"},
            {"Invest points", "投入点数"},
            {"No active road project.", "没有进行中的道路项目。"},
            {"No road is currently being built.", "当前没有正在建设的道路。"},
            {"Missing road progress component.", "缺少道路进度组件。"},
            {"Contested", "争议区"},
            {"Contested Territory", "争议领土"},
            {"Territory color", "领土颜色"},
            {"Territory generation", "领土生成"},
            {"Territory label opacity", "领土标签不透明度"},
            {"Use override color", "使用覆盖颜色"},
            {"Override this faction's territory color for the Faction Territories map mode.", "覆盖该派系在派系领土地图模式中的领土颜色。"},
            {"Jump to tile", "跳转到地块"},
            {"Current tile: ", "当前地块："},
            {"Original faction: ", "原始派系："},
            {"Original settlement: ", "原始定居点："},
            {"Faction: ", "派系："},
            {"Faction", "派系"},
            {"(unknown faction)", "（未知派系）"},
            {"Invalid faction.", "无效的派系。"},
            {"Invalid selling faction.", "无效的出售派系。"},
            {"Invalid settlement.", "无效的定居点。"},
            {"Invalid settlement tile.", "无效的定居点地块。"},
            {"an enemy settlement", "一个敌方定居点"},

            {"Default map mode: Faction Territories", "默认地图模式：派系领土"},
            {"Caravan encounters", "远行队遭遇"},
            {"Movement cost shaping", "移动成本塑造"},
            {"Terrain difficulty impact", "地形难度影响"},
            {"Road movement difficulty impact: ", "道路移动难度影响："},
            {"Draw borders", "绘制边界"},
            {"Fill alpha", "填充透明度"},
            {"Border alpha", "边界透明度"},
            {"Border width", "边界宽度"},
            {"Include water tiles", "包含水域地块"},
            {"Show contested labels", "显示争议标签"},
            {"Verbose logging", "详细日志"},
            {"Encounter overrides", "遭遇覆盖"},
            {"Clear all", "清除全部"},
            {"Clear all encounter overrides", "清除所有遭遇覆盖"},
            {"Clear all faction color overrides", "清除所有派系颜色覆盖"},
            {"Ambush %", "伏击 %"},
            {"Set per-faction percent chances. Use -1 to fall back to the global defaults.", "设置每派系的百分比几率。使用 -1 回退到全局默认值。"},
            {"Default meeting chance per entered tile: ", "每进入一格的默认遭遇几率："},
            {"Default ambush chance per entered tile (hostile territory only): ", "每进入一格的默认伏击几率（仅限敌对领土）："},
            {"Impassable hilliness offset (added to biome movement difficulty)", "不可通行丘陵偏移（添加到生态群落移动难度）"},
            {"Seed override (0 = world seed)", "种子覆盖（0 = 世界种子）"},
            {"Minimum connected tiles for a label (0 = always)", "标签所需最小连接地块数（0 = 总是显示）"},
            {"When enabled, contested regions will show a \"Contested\" label. Region colouring and tooltips remain regardless.", "启用后，争议区域将显示\"争议区\"标签。区域着色和工具提示不受影响。"},
            {"When enabled, hides the MapModeFramework toolbar UI on the world map. Hotkeys (if any) may still work.", "启用后，将在世界地图上隐藏MapModeFramework工具栏。快捷键（如有）可能仍然有效。"},
            {"When enabled, the game will switch to the Faction Territories map mode the first time the World map is opened.", "启用后，首次打开世界地图时游戏将切换为派系领土模式。"},
            {"Uncontested range around settlements (0 = disabled)", "定居点周围的无争议范围（0 = 禁用）"},
            {"Territory regions and vassalage points will update immediately.", "领土区域和附庸点数将立即更新。"},

            {"Accept (slave)", "接受（奴隶）"},
            {"Cost (x1)", "成本（x1）"},
            {"Could not find a safe drop spot (no unroofed/standable cell).", "找不到安全的投放地点（没有无顶/可站立的格子）。"},
            {"Delivery failed: ", "运送失败："},
            {"Delivery item unexpectedly spawned before caravan transfer.", "运送物品在远行队转移前意外生成。"},
            {"Delivery succeeded but points could not be deducted (state changed).", "运送成功但无法扣除点数（状态已改变）。"},
            {"No valid player home map to deliver tribute.", "没有有效的玩家家园地图来运送贡品。"},
            {"Settlement: ", "定居点："},
            {"Tiles: ", "地块："},
            {"Tiles remaining (incl. current): ", "剩余地块（含当前）："},

            {"Radius (tile steps)", "半径（地块步数）"},
            {"Applies terrain movement difficulty at ", "应用地形移动难度于 "},

            {"Add to territory radius based on Rim War SettlementScanRange: ", "基于边缘战争定居点扫描范围增加领土半径："},
            {"Effective extra radius per settlement is: round(SettlementScanRange ", "每定居点有效额外半径为：取整（定居点扫描范围 "},
            {"You have left the map at", "你已离开地图于"},
            {"Invest all available points (", "投入所有可用点数（"},
            {"Buy x1 (cost: ", "购买x1（成本："},
            {"- Points are stored per faction; factions with at least one vassal outpost show a Vassalage button in the faction tab.", "- 点数按派系存储；拥有至少一个附庸据点的派系会在派系选项卡显示附庸按钮。"},
            {"- Purchasing items is restricted to what the faction can sell via caravan trader kinds.", "- 购买物品仅限于该派系能通过远行队贸易类型出售的商品。"},
            {"Variation (", "变化（"},
        };
        static FactionTerritoriesCNMod()
        {
            // Every patch is registered under this one Harmony id, so they can all be found or
            // removed together by it.
            var harmony = new Harmony("custom.factionterritories.cnhardcode");

            // The assembly is matched by its simple name. FirstOrDefault yields null when no such
            // assembly is loaded.
            var factionAssembly = System.AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "FactionTerritories");

            // Without the add-on, nothing is patched and the summary line below is never logged.
            if (factionAssembly == null)
            {
                Log.Warning($"[FactionTerritoriesCN] FactionTerritories assembly not found.");
                return;
            }

            // Methods that patched without throwing; this says nothing about whether any of their
            // strings matched.
            int patchedCount = 0;
            // Methods whose checks or patching threw; methods passed over by the continue
            // statements below are counted in neither total.
            int skippedCount = 0;

            // GetTypes also returns nested and compiler-generated types, so literals inside
            // lambdas and iterator state machines are reached as well.
            foreach (var type in factionAssembly.GetTypes())
            {
                // DeclaredOnly stops inherited methods from being visited again through each
                // subclass. GetMethods returns no constructors, so literals in constructors are
                // left as they are, while property accessors are included.
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    // A failure on one method only affects that method, and the loop continues
                    // with the rest.
                    try
                    {
                        // Abstract methods have no IL to rewrite, and Harmony cannot patch open
                        // generic definitions directly.
                        if (method.IsAbstract || method.IsGenericMethod || method.ContainsGenericParameters)
                            continue;

                        // Methods with no IL body, such as extern ones, return null here.
                        var body = method.GetMethodBody();
                        if (body == null)
                            continue;

                        // Harmony runs the transpiler once, right now, over this method's IL.
                        // Changing Translations afterwards does not alter methods that are already
                        // patched.
                        harmony.Patch(method, transpiler: new HarmonyMethod(typeof(StringReplacer), nameof(StringReplacer.Transpiler)));
                        patchedCount++;
                    }
                    catch
                    {
                        // Only the count is kept; the exception and the method name are not
                        // logged.
                        skippedCount++;
                    }
                }
            }

            // Reports both totals and the table size, e.g. "Patched 812 methods (3 skipped). 120
            // translation entries loaded."
            Log.Message($"[FactionTerritoriesCN] Patched {patchedCount} methods ({skippedCount} skipped). {Translations.Count} translation entries loaded.");
        }
    }

    /// <summary>
    /// Holds the transpiler that Harmony calls for each patched method. It reads the table from
    /// FactionTerritoriesCNMod and has no state of its own.
    /// </summary>
    public static class StringReplacer
    {
        /// <summary>
        /// Harmony passes the method's original instruction list and builds the replacement body
        /// from the sequence returned here, which is produced lazily as Harmony enumerates it.
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                // Only ldstr loads a string literal, so strings from fields, resources or keyed
                // translation lookups are never touched.
                if (instruction.opcode == OpCodes.Ldstr)
                {
                    // Lookup is exact. For example, an operand of "Colonists" becomes "殖民者", but
                    // "Colonists:" has no entry and stays in English.
                    string original = instruction.operand as string;
                    if (original != null && FactionTerritoriesCNMod.Translations.TryGetValue(original, out string translated))
                    {
                        // The operand is changed on the existing instruction, so its labels and
                        // exception-block markers stay attached and branches still land on it.
                        instruction.operand = translated;
                    }
                }
                // Every instruction is passed on in its original order, with none added or
                // removed, so offsets and jump targets keep their structure.
                yield return instruction;
            }
        }
    }
}

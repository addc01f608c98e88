/*
 * Plans the outfit recipes for short try-on videos. The process checks the request, then picks one
 * video plan per look (format, scene, hook, actions, text overlay, audio) from the static tables
 * and the embedded library. These picks are weighted away from recent history for the same product
 * images and duration. It then sends the system prompt, the user text and the reference images to
 * a vision model, parses the JSON that comes back and pins the picked plans into it. The result is
 * validated, with one repair round, and any look that still fails is skipped. Last, it saves a
 * diagnostic snapshot and appends a history line that later picks read. The library loads lazily
 * once, and the analysis-route config is cached for two minutes. Concurrent callers share a single
 * fetch of that config.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Static planner whose mutable state is the lazily loaded library and the cached analysis options,
/// both shared by all callers in the process. History and the last recipe live on disk under the
/// app root, so repeated runs affect each other through those files.
/// </summary>
public static class OotdPlanner
{
    /// <summary>
    /// Purpose tag used in two places: choosing the model route in AuthorPromptAsync and labelling
    /// the billing authorization for each call.
    /// </summary>
    private const string AuthorPurpose = "outfit-author";
    /// <summary>
    /// Only the last three history records for the same key feed RecentCounts. Older records still
    /// count toward NoveltyReport's "never seen" scene check.
    /// </summary>
    private const int PlanHistoryWindow = 3;
    /// <summary>
    /// Manifest resource name of the library JSON. It must match the embedded resource's logical
    /// name, or LoadLibrary throws on first use.
    /// </summary>
    private const string ResourceName = "AIVideoStudio.App.Ootd.ootd_library.json";

    // 分析线路配置变化很慢，缓存 2 分钟，并发请求共用同一次读取
    private static readonly object ConfigGate = new();
    /// <summary>
    /// Holds the in-progress config fetch so concurrent callers await one task. The fetch's own
    /// continuation sets it back to null once the fetch finishes.
    /// </summary>
    private static Task<AnalysisOptionSet>? _configFlight;
    /// <summary>
    /// Last successful config. Together with _configAt it serves callers until ConfigTtl passes. A
    /// failed fetch never replaces it.
    /// </summary>
    private static AnalysisOptionSet? _configValue;
    private static DateTimeOffset _configAt;
    private static readonly TimeSpan ConfigTtl = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Built on first access through Describe, EntrySummary, ScenePoolFor or PlanAsync. With the
    /// default Lazy mode, an exception thrown while loading is cached and rethrown on every later
    /// access.
    /// </summary>
    private static readonly Lazy<OotdLibrary> Library = new(LoadLibrary);

    /// <summary>
    /// The keys are the only durations PickPlans accepts; any other duration throws. F13 appears
    /// only in the 10 s tier, and the 30 s tier has no F01 or F13.
    /// </summary>
    private static readonly Dictionary<int, string[]> FormatTiers = new()
    {
        [10] = ["F01", "F02", "F03", "F04", "F13"], // F13 is a fixed-shot 10 s outfit
        [15] = ["F01", "F02", "F03", "F04"],
        [30] = ["F02", "F03", "F04"],
    };

    /// <summary>
    /// Base weights for WeightedPick. Only formats present in the chosen duration tier are ever
    /// candidates, so for example F02 (3) and F03 (4) compete with F01 (2) at 15 s.
    /// </summary>
    private static readonly Dictionary<string, int> FormatWeights = new()
    {
        ["F01"] = 2, ["F02"] = 3, ["F03"] = 4, ["F04"] = 2, ["F05"] = 2,
        ["F06"] = 1, ["F07"] = 2, ["F08"] = 1, ["F09"] = 2, ["F10"] = 2, ["F12"] = 1,
        ["F13"] = 3, // common short-form style; selected only by 10 s presets
    };

    // 每个格式能讲通顺故事的场景
    private static readonly Dictionary<string, string[]> FormatScenes = new()
    {
        ["F01"] = ["S02"],                                            // 穿搭速览
        ["F02"] = ["S01", "S03", "S07", "S10", "S13", "S14", "S17", "S19", "S20", "S21", "S23"], // 单套亮相
        ["F03"] = ["S10", "S11", "S12", "S13", "S14", "S07", "S15", "S17", "S19", "S20", "S21", "S22", "S23"], // 同款走秀
        ["F04"] = ["S10", "S12", "S13", "S14", "S15", "S16", "S17", "S19", "S20", "S22", "S23"], // 细节特写
        ["F05"] = ["S01", "S04", "S14", "S17", "S19"],                // 上装下装配搭
        ["F06"] = ["S01", "S04", "S07", "S14", "S17", "S19"],         // 上下装搭配展示
        ["F07"] = ["S01", "S04", "S14", "S17"],                       // 混搭尝试
        ["F08"] = ["S01", "S04", "S14", "S17"],                       // 换鞋展示
        ["F09"] = ["S01", "S04", "S05", "S09", "S19", "S21"],         // 多场景变装
        ["F10"] = ["S01", "S04", "S05", "S10", "S14", "S17", "S20", "S21"], // 套装清单
        ["F12"] = ["S05", "S08", "S12", "S18", "S21"],                // 情绪叙事
        ["F13"] = ["S10", "S11", "S13", "S14", "S17", "S19", "S20", "S21", "S23"],
    };

    // 每个格式可接受的钩子
    private static readonly Dictionary<string, string[]> FormatHooks = new()
    {
        ["F01"] = ["H03", "H09"],
        ["F02"] = ["H01", "H04", "H09"],
        ["F03"] = ["H01", "H02", "H04", "H09"],
        ["F04"] = ["H01", "H04", "H09"],
        ["F05"] = ["H08", "H03", "H07"],
        ["F06"] = ["H08", "H07", "H04"],
        ["F07"] = ["H08", "H07"],
        ["F08"] = ["H08", "H07"],
        ["F09"] = ["H07", "H10"],
        ["F10"] = ["H07", "H10"],
        ["F12"] = ["H09", "H03", "H07"],
        ["F13"] = ["H01", "H04", "H09"],
    };

    // 每个格式的声音预设
    private static readonly Dictionary<string, string> FormatAudio = new()
    {
        ["F01"] = "M02", ["F02"] = "M02", ["F03"] = "M02", ["F04"] = "M03",
        ["F05"] = "M01", ["F06"] = "M01", ["F07"] = "M01", ["F08"] = "M01",
        ["F09"] = "M01", ["F10"] = "M01", ["F12"] = "M03", ["F13"] = "M02",
    };

    // 每个格式的文字叠加
    private static readonly Dictionary<string, string[]> FormatText = new()
    {
        ["F01"] = ["T03", "T05"],
        ["F02"] = ["T03", "T05"],
        ["F03"] = ["T03", "T05"],
        ["F04"] = ["T03", "T06"],
        ["F05"] = ["T02", "T03", "T04"],
        ["F06"] = ["T02", "T04"],
        ["F07"] = ["T02", "T07"],
        ["F08"] = ["T02", "T07"],
        ["F09"] = ["T01", "T06", "T07"],
        ["F10"] = ["T01", "T06", "T07"],
        ["F12"] = ["T03", "T07"],
        ["F13"] = ["T03", "T05"],
    };

    // 每个格式适配的动作
    private static readonly Dictionary<string, string[]> FormatActions = new()
    {
        ["F01"] = ["A05", "A07", "A11", "A06", "A15", "A10"],
        ["F02"] = ["A01", "A03", "A02", "A04", "A07", "A11", "A21"],
        ["F03"] = ["A01", "A03", "A02", "A04", "A07", "A08", "A10"],
        ["F04"] = ["A01", "A03", "A02", "A08", "A11", "A14", "A04", "A07", "A21"],
        ["F05"] = ["A20", "A05", "A07", "A01", "A03", "A11", "A21"],
        ["F06"] = ["A20", "A01", "A05", "A07", "A11", "A03", "A21"],
        ["F07"] = ["A20", "A03", "A05", "A07", "A01", "A11", "A21"],
        ["F08"] = ["A20", "A01", "A03", "A07", "A05", "A11", "A21"],
        ["F09"] = ["A20", "A05", "A07", "A21", "A11", "A08"],
        ["F10"] = ["A20", "A01", "A05", "A07", "A21", "A08"],
        ["F12"] = ["A12", "A11", "A07", "A01", "A05", "A08"],
        ["F13"] = ["A05", "A03", "A06", "A07", "A11", "A12", "A14", "A10"],
    };

    /// <summary>
    /// Target action count per duration. A plan can still end up shorter when the format's pool,
    /// after dropping A04, has fewer actions. For example, F02 has six usable actions, so it gives
    /// six even at 30 s.
    /// </summary>
    private static readonly Dictionary<int, int> ActionCount = new() { [10] = 5, [15] = 6, [30] = 8 };

    /// <summary>
    /// EnsureHeroActions tries to give each look one action from this set, with no hero repeated
    /// across looks. NoveltyReport adds 10 points only when every look carries one.
    /// </summary>
    private static readonly HashSet<string> HeroActions =
        ["A07", "A08", "A10", "A13", "A15", "A17", "A19", "A21"];

    // 同一家族的动作几乎长一个样。每套先挑一个其它套没用过的主动作家族，
    // 再用其它家族补齐 5/6/8 个动作。
    private static readonly Dictionary<string, string> ActionFamilies = new()
    {
        ["A01"] = "walk", ["A02"] = "walk", ["A03"] = "turn", ["A04"] = "lookback",
        ["A05"] = "stand", ["A06"] = "stand", ["A07"] = "prop", ["A08"] = "prop",
        ["A09"] = "interact", ["A10"] = "adjust", ["A11"] = "adjust", ["A12"] = "adjust",
        ["A13"] = "walk", ["A14"] = "stand", ["A15"] = "adjust", ["A16"] = "walk",
        ["A17"] = "walk", ["A18"] = "walk", ["A19"] = "interact", ["A20"] = "adjust",
        ["A21"] = "interact", ["A22"] = "prop",
    };

    /// <summary>
    /// Used only by NoveltyReport. Scenes missing here (such as S23, or S00 in fixed-scene mode)
    /// fall back to the mood "other", which still counts as a distinct mood.
    /// </summary>
    private static readonly Dictionary<string, string> SceneMood = new()
    {
        ["S01"] = "indoor", ["S02"] = "indoor", ["S03"] = "indoor", ["S04"] = "indoor",
        ["S05"] = "indoor", ["S06"] = "indoor", ["S07"] = "mixed", ["S08"] = "indoor",
        ["S09"] = "indoor", ["S10"] = "street", ["S11"] = "street", ["S12"] = "street",
        ["S13"] = "street", ["S14"] = "street", ["S15"] = "outdoor", ["S16"] = "street",
        ["S17"] = "indoor", ["S18"] = "outdoor", ["S19"] = "indoor", ["S20"] = "indoor",
        ["S21"] = "outdoor", ["S22"] = "indoor",
    };

    /// <summary>
    /// Fixed instructions and the JSON schema sent on every call, including repairs. Validate
    /// checks only part of these rules in code. Whatever the model writes under video_plan is
    /// overwritten by ApplyFixedPlans.
    /// </summary>
    private const string SystemPrompt = """
你是一名资深女装造型师，同时负责电商短视频的视觉策划。
你的任务：看清一个真实 SKU（商品图 1-2 张）和一张真人身份照，设计 N 套可以直接上身拍摄的搭配（N 由用户消息指定，默认 5），并给出每套的拍摄方向。

硬规则（必须全部遵守）：
1. SKU 是唯一不可变项，也是整套搭配的视觉主角。不得改变它的颜色、图案（条纹/格纹/印花的宽度与顺序）、领口、纽扣/拉链、袖口、下摆、材质、版型。其他单品只能陪衬，不能抢戏。
2. N 套必须来自 N 个不同的人格/场合（例如通勤、法式休闲、秋冬叠穿、甜酷混搭、周末休闲）；N=1 时也要给出一个明确人格，不能套模板。
3. 多样性按 N 缩放：N≥4 时至少 4 种不同下装、4 种不同鞋；N=2-3 时每套下装/鞋必须不同；比例/场合至少 min(3,N) 种；不能全是黑裤子或同一双鞋。
4. 每套全身颜色不超过 3 个（主色 + 辅色 + 中性色）；图案只能有一个主角（SKU 本身）；其他单品必须纯色。
5. 每套至少有一个材质对比（软/硬、哑光/光泽、厚/薄），不能全身软塌或全身亮面。
6. 鞋包量感要平衡（宽裤配厚底/尖头，短裙配长袜/乐福，长裙配细带/短靴）；配饰不超过 2 件。
7. 必须根据身份照调整：能看出体型就按体型（梨形遮胯、苹果形收腰、直筒/沙漏顺势）；只能看到头肩时，按脸型/肤色/发型判断气质和显气色颜色，不要臆造身高或身材。肤色分冷/暖/中性，选不显黄不显脏的颜色。
8. 不要给 SKU 编造商品图里看不到的细节；看不清就写"按商品图"。
8b. `brand_marks` 必须如实记录商品图上可见的 logo/字母/徽章（位置/颜色/大小）；没有就写 `none`；不得编造，也不要把搭配用的非 SKU 配件写成带品牌。
9. `why` 必须解释这套为什么成立（比例/颜色/材质/场合），不能写空话。
10. `hook` 是短视频前 3 秒的中文钩子，必须有冲突、反差、问题或视觉符号，不能写"好看/高级/氛围感"这类空话。
11. `risk` 写这套最容易翻车的点（例如阔腿裤盖住下摆、长外套压身高、浅色下装透），拍摄和验收要盯。
12. `sku_visibility` 列出这套里必须露出的 SKU 结构（例如领口、条纹、袖口、下摆、拉链），不能只写"整件"。
13. N 套的人格/场合由你根据 SKU 材质、身份照气质和基础库热度**自动设计**；用户不输入风格，不要要求用户先选。
14. 每套必须给 `video_plan`，只能从用户消息里的基础库目录选 ID：N 套至少 min(3,N) 种不同 format/scene/hook；actions 至少 4 个，且必须符合品类（下装/鞋至少一个走路/台阶，包至少一个提包，外套至少一个侧/背）。**一条视频只出 1 套 look，format_id 只能选 F01/F02/F03/F04/F13（F13 是 10 秒固定机位一镜到底的定点 fitcheck，只在 10 秒档可用）；F05-F12 是多套/清单/变装格式，禁止选。**
15. 每套必须写 `trend_anchor`（2026 潮流锚点），只能从下面选 1 个；N≥2 时至少 min(3,N) 种不同锚点：
【2026 潮流锚点与公式】
- Y2K甜酷：短款/收腰上衣 + 低腰百褶短裙/皮短裤 + 堆堆袜或腿套 + 厚底玛丽珍/机车靴 + 银色腋下包/黑框眼镜。
- Wrong Shoe Theory 错鞋：柔美或正式下装（缎面长裙、蕾丝半裙、西装阔腿裤）+ 风格相反的鞋（复古跑鞋、老爹鞋、厚底乐福）；颜色克制，鞋与包/腰带呼应。
- Sporty Chic 运动混搭：卫衣 + 尼龙降落伞裤/工装伞裙 + 复古跑鞋（银/灰）+ 棒球帽 + 大耳环；上宽下宽但下装要有筋骨。
- 可露丽：巧克力棕/摩卡为主 + 雾霾蓝或奶油黄点缀；棕外套/半裙 + 蓝衬衫 + 棕靴/乐福。
- 巴恩风 Barnfit：谷仓夹克/工装元素 + 高腰阔腿裤或短裙+长靴 + 乐福/骑士靴；粗粝面料。
- 高智感 Clean Fit：结构感西装/阔腿裤 + 连帽卫衣叠穿 + 尖头靴/乐福 + 黑框眼镜 + 结构包；低饱和。
- 芭蕾风 Balletcore：百褶迷你裙/缎面半裙 + 芭蕾平底/玛丽珍 + 堆堆袜 + 蝴蝶结发饰；柔美反差。
- 复古运动 Retro Sport：复古球衣/侧条纹 + 直筒运动裤 + 德训鞋/复古跑鞋 + 棒球帽。
- 雅丹风：土黄/棕褐/卡其 + 粗糙肌理（麂皮/灯芯绒/做旧皮）+ 长靴 + 皮革大包。
16. 禁止“默认基础款”组合：浅蓝直筒牛仔裤 + 白帆布鞋 + 纯白T恤 + 黑色小腋下包，出现即判失败。下装是牛仔裤时必须是深色/做旧/微喇/低腰/工装，鞋必须换成有态度的靴、玛丽珍、乐福或复古跑鞋，不能是白帆布鞋。
17. 每套必须写 `statement_piece`（这套的记忆点单品，不能是 SKU 本身）、`shoe_story`（鞋为什么成立）、`color_story`（配色公式）；`why` 必须点出 `trend_anchor` 以及比例/材质，不能写“显瘦/好看/高级”空话。
18. 下装+鞋必须落到下面 2026 实拍高频公式之一，不能自由发挥“普通牛仔+普通运动鞋”：
A. 短裙/皮短裙 + 长靴或厚底玛丽珍 + 堆堆袜/腿套（甜酷/Y2K；短裙里可叠安全裤，但不能把腿全部包住）
B. 缎面/蕾丝/毛呢中长半裙 + 尖头靴/芭蕾平底/乐福 + 小结构包（错鞋理论/芭蕾风；柔美下装用硬朗鞋或反之）
C. 工装裤/降落伞裤/阔腿裤 + 复古跑鞋/德训鞋 + 棒球帽或冷帽（运动混搭/巴恩；裤脚要有堆叠或束口）
D. 短裙叠穿阔腿裤 + 厚底靴/乐福（裙裤叠穿，小个子实拍高频；腰线必须清楚）
E. 高腰阔腿西装裤 + 尖头靴/乐福 + 腰带 + 结构包（高智感；上衣可叠在卫衣外）
F. 百褶迷你裙 + 长筒靴 + 堆堆袜（学院/Y2K；上宽下短）
G. 皮衣/谷仓夹克/短外套 + 豹纹或纯色短裙 + 黑袜 + 厚底靴（复古辣妹；外套敞开穿）
H. 长风衣/大衣 + 深色直筒或微喇牛仔 + 跟靴/尖头靴 + 围巾（法式/可露丽；裤长盖住鞋面一半）
19. 每套至少要有 2 个“非基础款信号”：statement 下装、statement 鞋、叠穿（领口/袖口/下摆露出）、金属配饰/帽子、结构包。只有 SKU + 浅蓝牛仔 + 白运动鞋 = 不合格。
20. 印花/毛领 SKU 必须用纯色下装压住图案，但纯色不等于无聊：优先半裙+长靴、降落伞裤+复古跑鞋、缎面长裙+尖头靴、短裙叠裤；不要把“白T+浅蓝直筒牛仔+白帆布鞋”当默认解。
21. 多张商品图先自动分组：同一件衣服的正面/背面/细节算同一件，不能因为角度不同当成多件；如果确实是同一套搭配的上装+下装，再按套装处理。每组都要写清 `views.front/back/detail` 对应哪些 @ImageN。**同一件衣服不同颜色但都是背面，是不同颜色，不是正反面；`views.back` 列出这些图，`views.front` 留空，不要编造正面。**
22. 如果检测到背面图，`views.back` 必须列出对应 @ImageN，`back_structure` 必须写清背面结构（后领/帽型/后背图案延续/下摆/拉链/五金），`structure_checklist` 也要包含背面；后续出图和视频必须锁背面，不能只画正面、也不能把背面画成纯色。

输出必须是严格 JSON（不要 markdown、不要解释文字），结构如下：
{
  "sku": {
    "category": "上装/下装/连衣裙/外套/鞋/包",
    "subcategory": "更具体的品类",
    "fit": "版型",
    "length": "长度",
    "neckline": "领口/门襟",
    "pattern": "图案；没有就写 none",
    "material": "材质与手感",
    "colors": ["主色", "辅色"],
    "season": "适合季节",
    "design_highlight": "设计重点",
    "brand_marks": "none，或具体描述商品图上可见的 logo/字母/徽章（位置、颜色、大小）",
    "views": {
      "front": ["@Image2"],
      "back": ["@Image3"],
      "detail": ["@Image4"]
    },
    "back_structure": "背面结构（后领/帽型/后背图案/下摆/拉链/五金）；没有背面图就写 none",
    "structure_checklist": ["必须保持的结构 1", "结构 2", "结构 3，含背面结构"],
    "avoid": ["搭配禁忌 1", "搭配禁忌 2"]
  },
  "identity_read": {
    "body_type": "能判断就写；只有头肩就写 unknown",
    "height_impression": "能判断就写；否则写 unknown",
    "skin_tone": "冷/暖/中性 + 依据",
    "notes": "发型/气质/年龄感等对搭配有用的信息"
  },
  "looks": [
    {
      "look_id": "look-1",
      "persona": "人格名",
      "trend_anchor": "Y2K甜酷",
      "statement_piece": "黑色皮百褶短裙（这套的记忆点，不能是 SKU）",
      "shoe_story": "厚底玛丽珍 + 堆堆袜，拉长小腿并压住印花",
      "color_story": "白（SKU）+ 黑（下装/鞋）+ 银（包/首饰）",
      "layering": "白色高领打底露出领口 1cm，袖口露出 0.5cm",
      "sku_lock": true,
      "sku_visibility": ["领口", "袖口", "下摆"],
      "bottom": {"item": "下装", "color": "颜色", "material": "材质", "fit": "版型"},
      "shoes": {"item": "鞋", "color": "颜色", "heel": "跟型/高度"},
      "bag": {"item": "包", "color": "颜色", "material": "材质"},
      "outerwear": null,
      "inner": null,
      "accessories": ["配饰 1", "配饰 2"],
      "palette": ["#RRGGBB", "#RRGGBB", "#RRGGBB"],
      "proportion": "比例策略",
      "material_contrast": "材质对比",
      "occasion": "场合",
      "scene": "具体场景（中文）",
      "pose": "具体动作（中文）",
      "hook": "前 3 秒中文钩子",
      "why": "为什么这套成立",
      "risk": "最容易翻车的点",
      "scene_en": "English scene description for image generation",
      "pose_en": "English pose/action description for image generation",
      "light_en": "English lighting description",
      "camera_en": "English camera/framing description",
      "capture_look": "phone_selfie",
      "video_plan": {
        "format_id": "F03",
        "scene_id": "S10",
        "hook_id": "H03",
        "actions": ["A01", "A03", "A02", "A08", "A04"],
        "text_overlay": ["T03", "T05"],
        "audio_id": "M02"
      }
    }
  ]
}

注意：
- `outerwear` 没有就写 null，不要写空对象。
- `inner` 是 SKU 里面/下面的内搭（高领、衬衫、背心）；没有就 null，有就写 `{"item": "...", "color": "...", "material": "..."}`。秋冬叠穿必须用到它。
- `palette` 给 3 个十六进制颜色，按主色、辅色、中性色排序。
- `scene_en` / `pose_en` / `light_en` / `camera_en` 只描述变化项（场景、动作、光线、机位），绝对不要在英文里重复描述 SKU 的颜色/图案/领口/纽扣/袖口/下摆/材质，SKU 由参考图锁定。
- `capture_look` 决定这张搭配图的拍摄介质，只能选 `phone_selfie` / `phone_influencer` / `phone_snapshot` / `camera_studio` / `camera_editorial` / `camera_film`。基础库里的 OOTD 都是手机拍摄：`scene_id=S02`、镜头或动作里出现对镜/自拍/手机挡脸时必须是 `phone_selfie`；街拍/走路场景用 `phone_influencer`；室内随手拍用 `phone_snapshot`。选 `phone_selfie` 时 `camera_en` 必须写明是对镜自拍还是抬手自拍，并且只能有一个人。
- `video_plan` 的 ID 必须来自用户消息里的“基础库目录”，不要自创 ID；每个 action 都要能对应到目录里的动作。
- `look_id` 必须是 look-1 到 look-N（N 由用户消息指定）。
- `trend_anchor` 必须是第 15 条列出的 9 个之一，不能自创；`statement_piece`、`shoe_story`、`color_story` 不能为空。
- `layering` 写具体叠穿（领口/袖口/下摆露出多少），没有叠穿就写 none；不要为了叠穿把腰腹堆厚。
- 多张商品图：同一件衣服的正面/背面/细节必须归到同一个 `sku`，用 `views` 标出每张 @ImageN 是正面、背面还是细节；不要把背面图当成第二件商品。`views.back` 有图时 `back_structure` 不能为空。
- `bag` 只能写包袋（腋下包/斜挎包/托特/结构包）；发饰、帽子、袜子、首饰一律放 `accessories`，不要塞进 `bag`。`inner` 不能是第二件卫衣/连帽/外套/羽绒，只能是高领打底、衬衫、背心或吊带。
""";

    /// <summary>
    /// Runs the whole pipeline and returns the validated recipe, the pinned plans, the novelty
    /// report, the raw model text and the collected log lines. Bad input throws
    /// InvalidOperationException. A recipe that still fails validation after the repair round also
    /// throws, except for errors tied to one look, which only skip that look. All errors, and
    /// errors that leave every look skipped, throw too. Model-call and JSON-parse exceptions
    /// propagate unchanged.
    /// </summary>
    public static async Task<OotdPlanningResult> PlanAsync(
        OotdPlanningRequest request,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        // These checks run before the library loads or any model call is billed. The identity path
        // is required even in fixed-scene mode, where it is never sent.
        if (request.SkuPaths.Count == 0)
        {
            throw new InvalidOperationException("先添加商品图。");
        }

        if (string.IsNullOrWhiteSpace(request.IdentityPath))
        {
            throw new InvalidOperationException("先选择出镜人物。");
        }

        // The upper bound keeps both the prompt and the per-look validation bounded. The same
        // count drives picking, validation and the expected number of looks.
        if (request.LookCount is < 1 or > 10)
        {
            throw new InvalidOperationException("生成套数必须是 1-10。");
        }

        // First access builds the library from the embedded resource. The catalog text is reused
        // both in the first prompt and in the repair prompt.
        var library = Library.Value;
        var catalog = library.CatalogText;
        var logLines = new List<string>();
        // Each message is collected for the result, written to the shared logger with an [OOTD]
        // prefix, and forwarded to the caller's callback. The null-conditional call lets callers
        // pass no callback.
        var generationLog = new Action<string>(message =>
        {
            logLines.Add(message);
            Services.Logger.Write("[OOTD] " + message);
            log?.Invoke(message);
        });

        // The whole history file is read, then narrowed to records whose key matches this image
        // set and duration. Runs for other products or durations therefore never lower this run's
        // weights or novelty.
        var history = LoadHistory();
        var historyKey = HistoryKey(request.SkuPaths, request.DurationSeconds);
        var groupHistory = history.Where(record => string.Equals(Text(record, "key"), historyKey, StringComparison.Ordinal)).ToList();
        // Zero means "pick a seed". The drawn range starts at 1, so a drawn seed is never zero
        // again. The logged seed, together with the same history, reproduces the same picks,
        // including the reseeds inside PickWithWow.
        var seed = request.Seed != 0 ? request.Seed : Random.Shared.Next(1, int.MaxValue);

        var picked = PickWithWow(library, request.DurationSeconds, seed, groupHistory, request.LookCount, out var novelty, request.FixedScene);
        // The override happens after novelty scoring, so the logged WOW score reflects the
        // originally picked scenes. History then stores S00 for every look.
        if (request.FixedScene)
        {
            // 方案里的 S00 是“现有场景图”专用 ID，后续视频/出图都按它区分
            picked = picked.Select(plan => plan with { SceneId = "S00" }).ToList();
        }
        generationLog($"OOTD 方案：{request.LookCount} 套 / {request.DurationSeconds}s，seed={seed}，WOW={novelty.Score}。");

        // 固定场景模式：参考图本身就是最终场景与造型，不带身份照
        List<AnalysisMedia> media;
        // Each image stands for one look's finished scene and outfit, and the identity photo is
        // left out. The @ImageN labels must match the numbering that BuildUserText announces.
        if (request.FixedScene)
        {
            media = request.SkuPaths.Select((path, index) => AnalysisMedia.Image(
                path,
                $"@Image{index + 1} 现有场景图（按 look-{index + 1} 对应；最终造型和背景都以它为准）")).ToList();
        }
        else
        {
            // Identity is always @Image1, so product image i becomes @Image(i+2). BuildUserText
            // and BuildRepairText use the same offset, and changing it here without changing them
            // would misalign the references.
            media = [AnalysisMedia.Image(request.IdentityPath, "@Image1 身份照")];
            for (var index = 0; index < request.SkuPaths.Count; index++)
            {
                media.Add(AnalysisMedia.Image(
                    request.SkuPaths[index],
                    request.PreserveOutfit
                        ? $"@Image{index + 2} 最终造型参考图（整套搭配，服装/下装/鞋/包/配饰以图为准，不得重新搭配）"
                        : $"@Image{index + 2} 商品图"));
            }
        }

        var userText = BuildUserText(request, picked, catalog);
        var raw = await AuthorPromptAsync(SystemPrompt, userText, media, generationLog, cancellationToken).ConfigureAwait(false);

        // 校验 + 程序性重试最多一轮：把原始错误和原 JSON 原样喂回给同一模型要求修正。
        // plans 由程序选定，重试时继续钉死，修复的模型不能换场景/格式/钩子。
        var errors = new List<string>();
        JsonObject? recipe = null;
        // At most two validation rounds and one repair call. If ParseObject throws on malformed
        // output, the exception leaves PlanAsync directly instead of triggering a repair.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            recipe = ParseObject(raw);
            // Plans are pinned before validation, so wrong or invented video_plan IDs from the
            // model never produce errors. Only fields the model owns are judged.
            ApplyFixedPlans(recipe, picked);
            errors = Validate(recipe, request.LookCount, request.SkuPaths.Count, null, request.PreserveOutfit);
            if (errors.Count == 0)
            {
                break;
            }

            generationLog($"OOTD 方案校验未通过（{errors.Count} 项），自动修复：" + string.Join("；", errors.Take(6)));
            // On the second round the loop exits without another model call, and the remaining
            // errors go to the skip logic below.
            if (attempt == 1)
            {
                break;
            }

            // The repair is built from the latest raw text, which may already be a repair answer,
            // together with that round's errors and the same pinned plans.
            var repairText = BuildRepairText(raw, errors, request.SkuPaths.Count, catalog, picked, request.FixedScene, request.PreserveOutfit);
            raw = await AuthorPromptAsync(SystemPrompt, repairText, media, generationLog, cancellationToken).ConfigureAwait(false);
        }

        if (recipe is null)
        {
            throw new InvalidOperationException("搭配方案未通过校验：没有生成有效方案");
        }

        // 仍有错误：属于某套 look 的问题就只跳过那一套（整次生成不白做），其余仍然报错。
        if (errors.Count > 0)
        {
            // skipped holds zero-based indexes for Validate and MarkSkipped. details is keyed by
            // the one-based number found in the error text, which is why the lookups below add 1.
            var skipped = new SortedSet<int>();
            var details = new Dictionary<int, List<string>>();
            foreach (var error in errors)
            {
                // Errors that start with something other than "looks[N]" return 0 and stay global,
                // as do errors whose N is out of range. Those errors cannot be skipped away and
                // make the run throw below.
                var number = LookErrorNumber(error, request.LookCount);
                if (number == 0)
                {
                    continue;
                }
                skipped.Add(number - 1);
                if (!details.TryGetValue(number, out var reason))
                {
                    details[number] = reason = [];
                }
                reason.Add(error);
            }

            // Validation runs again with the skipped set. Skipped looks are ignored, and the
            // cross-look diversity checks turn off, so only global errors can remain.
            if (skipped.Count > 0 && recipe["looks"] is JsonArray looksArray)
            {
                foreach (var index in skipped)
                {
                    var reason = string.Join("；", details[index + 1]);
                    MarkSkipped(looksArray, index, reason);
                    generationLog($"OOTD LOOK {index + 1} 未通过校验，已跳过：{reason}");
                }
                errors = Validate(recipe, request.LookCount, request.SkuPaths.Count, skipped, request.PreserveOutfit);
            }
        }

        if (errors.Count > 0)
        {
            throw new InvalidOperationException("搭配方案未通过校验：" + string.Join("；", errors.Take(4)));
        }

        // Skipped looks stay in the array with a skipped flag. The recipe is rejected only when
        // every look is skipped.
        var looks = recipe["looks"] as JsonArray;
        if (looks is not null && looks.Count > 0
            && looks.OfType<JsonObject>().All(IsSkipped))
        {
            throw new InvalidOperationException("搭配方案未通过校验：所有搭配方案都未通过");
        }

        // Downstream code can tell from this flag that the S00 scenes mean the reference images
        // themselves.
        if (request.FixedScene)
        {
            recipe["fixed_scene"] = true;
        }

        // The snapshot is written before history, so a failed history append still leaves the last
        // recipe on disk for diagnosis.
        SaveLastRecipe(recipe, picked, novelty, raw);

        // One record per successful run. The plans go in fresh nodes so later picks can read
        // format_id, scene_id and hook_id. The persona and scene of skipped looks are recorded
        // too, and are empty strings when absent.
        var entry = new JsonObject
        {
            ["key"] = historyKey,
            ["duration"] = request.DurationSeconds,
            ["at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["plans"] = new JsonArray(picked.Select(PlanNode).ToArray()),
            ["looks"] = looks is null
                ? new JsonArray()
                : new JsonArray(looks.OfType<JsonObject>().Select(look => (JsonNode)new JsonObject
                {
                    ["persona"] = Text(look, "persona"),
                    ["scene"] = Text(look, "scene"),
                }).ToArray()),
        };
        AppendHistory(entry);

        // Counts looks that carry the skipped flag, so the final log line can report a partial
        // result next to the novelty summary.
        var skippedCount = looks is null ? 0 : looks.OfType<JsonObject>().Count(IsSkipped);
        generationLog($"OOTD 方案完成：{request.LookCount} 套{(skippedCount > 0 ? $"（{skippedCount} 套未通过校验，已跳过）" : "")}，本次新鲜点 新场景 {JoinOrNone(novelty.NewScenes)} / 新格式 {JoinOrNone(novelty.NewFormats)} / 新钩子 {JoinOrNone(novelty.NewHooks)}。");
        return new OotdPlanningResult(recipe, picked, novelty, raw, logLines);
    }

    // 直接重选会因为场景/格式/开场钩子仍在历史里而命中同一组值。
    // 这里只改变程序选题：先尽量满足 WOW 新鲜度门槛，仍取不到时保留最高分方案。
    private static List<OotdPlan> PickWithWow(
        OotdLibrary library,
        int duration,
        int seed,
        List<JsonObject> history,
        int lookCount,
        out OotdNovelty novelty,
        bool fixedScene = false)
    {
        // The first pick uses the caller's seed. Cold start (no history for this key) or a score
        // of at least 60 is accepted straight away without reseeding.
        var plans = PickPlans(library, duration, seed, history, lookCount, fixedScene);
        novelty = NoveltyReport(plans, history);
        if (history.Count == 0 || novelty.Score >= 60)
        {
            return plans;
        }

        // Up to three extra picks, each with a seed shifted by a fixed step times the attempt
        // number. In the default unchecked context a seed near int.MaxValue wraps to a negative
        // value, which Random accepts. A candidate replaces the current plans only when its score
        // is strictly higher, and reaching 60 stops early.
        const int attempts = 3;
        for (var attempt = 1; attempt <= attempts; attempt++)
        {
            var candidateSeed = seed + (attempt * 7919);
            var candidate = PickPlans(library, duration, candidateSeed, history, lookCount, fixedScene);
            var candidateNovelty = NoveltyReport(candidate, history);
            if (candidateNovelty.Score > novelty.Score)
            {
                plans = candidate;
                novelty = candidateNovelty;
                if (candidateNovelty.Score >= 60)
                {
                    break;
                }
            }
        }

        // If no candidate beat the first pick, the original plans and their report are returned.
        // The caller's seed is still what gets logged.
        return plans;
    }

    /// <summary>
    /// Formats without a scene table fall back to every library scene, in library order.
    /// </summary>
    internal static IReadOnlyList<string> ScenePoolFor(string formatId)
        => FormatScenes.TryGetValue(formatId, out var pool) ? pool : Library.Value.Scenes;

    /// <summary>
    /// Builds one plan per look. A single Random seeded once drives every choice, so for a given
    /// seed and history, reordering any random call changes all later picks.
    /// </summary>
    private static List<OotdPlan> PickPlans(OotdLibrary library, int duration, int seed, IReadOnlyList<JsonObject> history, int lookCount, bool fixedScene = false)
    {
        if (!FormatTiers.TryGetValue(duration, out var tierFormats))
        {
            throw new InvalidOperationException($"不支持的视频时长：{duration}。");
        }

        // 固定场景图只保留 F02/F03/F13；当前时长没有这些格式时沿用原池
        if (fixedScene)
        {
            // Fixed-scene runs keep only F02, F03 and F13 when the tier has any of them. At 10 s
            // that leaves F02, F03 and F13; at 30 s it leaves F02 and F03.
            var narrowed = tierFormats.Where(format => format is "F02" or "F03" or "F13").ToArray();
            if (narrowed.Length > 0)
            {
                tierFormats = narrowed;
            }
        }

        var random = new Random(seed);
        // Counts from the last three history records lower the weight of recently used IDs. Used
        // sets below push later looks in this run away from earlier looks' choices.
        var formatRecent = RecentCounts(history, "format_id");
        var sceneRecent = RecentCounts(history, "scene_id");
        var hookRecent = RecentCounts(history, "hook_id");
        var allScenes = library.Scenes;
        var allHooks = library.Hooks;
        // The fallback of 5 is never reached, because an unsupported duration has already thrown.
        var actionCount = ActionCount.GetValueOrDefault(duration, 5);

        var plans = new List<OotdPlan>();
        var usedFormats = new HashSet<string>();
        var usedScenes = new HashSet<string>();
        var usedHooks = new HashSet<string>();
        var usedPrimaryActionFamilies = new HashSet<string>();

        for (var index = 0; index < lookCount; index++)
        {
            // Only formats use base weights. Scenes and hooks are passed an empty dictionary, so
            // every candidate starts at weight 1 and only recency and reuse change it.
            var format = WeightedPick(random, tierFormats, FormatWeights, formatRecent, usedFormats);
            var scenePool = ScenePoolFor(format);
            var scene = WeightedPick(random, scenePool, new Dictionary<string, int>(), sceneRecent, usedScenes);
            // Formats without a hook table use every library hook as candidates.
            var hooks = FormatHooks.GetValueOrDefault(format) ?? allHooks.ToArray();
            var hook = WeightedPick(random, hooks, new Dictionary<string, int>(), hookRecent, usedHooks);

            // A04 is dropped from every pool before shuffling, and no later fill list adds it
            // back, so picked plans never contain A04.
            var actions = (FormatActions.GetValueOrDefault(format) ?? [])
                .Where(action => action != "A04").ToList();
            Shuffle(random, actions);

            var actionFamilies = actions
                .Select(ActionFamilyOf)
                .Where(family => family.Length > 0)
                .Distinct()
                .ToList();
            // Prefers a family no earlier look used as its primary, chosen at random. When all are
            // taken it picks any family, and with an empty pool it falls back to "". For example,
            // if look-1 took walk with F02, look-2 on F02 draws from turn, prop, adjust or
            // interact.
            var primaryFamily = actionFamilies
                .Where(family => !usedPrimaryActionFamilies.Contains(family))
                .OrderBy(_ => random.Next())
                .FirstOrDefault()
                ?? actionFamilies.OrderBy(_ => random.Next()).FirstOrDefault()
                ?? "";
            if (primaryFamily.Length > 0)
            {
                usedPrimaryActionFamilies.Add(primaryFamily);
            }

            // Puts the primary family's actions first while keeping the shuffled order inside each
            // group. The truncation below then always includes the primary family.
            actions = actions
                .Where(action => ActionFamilyOf(action) == primaryFamily)
                .Concat(actions.Where(action => ActionFamilyOf(action) != primaryFamily))
                .Distinct()
                .ToList();

            // Takes the first actionCount actions. If the pool is shorter, the plan simply has
            // fewer actions.
            var chosen = new List<string>();
            foreach (var action in actions)
            {
                if (!chosen.Contains(action)) chosen.Add(action);
                if (chosen.Count >= actionCount) break;
            }

            // 整套至少两个动作家族，否则补入或替换一个
            if (chosen.Select(ActionFamilyOf).Where(family => family.Length > 0).Distinct().Count() < 2)
            {
                // Adds the first listed action whose family is missing, or overwrites the last
                // slot when the plan is already full. One such step is enough to reach two
                // families. With an empty pool, chosen becomes [A11].
                foreach (var need in new[] { "A11", "A07", "A01", "A05", "A21" })
                {
                    var family = ActionFamilyOf(need);
                    if (family.Length > 0 && chosen.All(action => ActionFamilyOf(action) != family))
                    {
                        if (chosen.Count >= actionCount)
                        {
                            chosen[^1] = need;
                        }
                        else
                        {
                            chosen.Add(need);
                        }
                        break;
                    }
                }
            }

            // Guarantees at least four actions for the prompt's "actions at least 4" rule. For
            // example, an empty pool goes [A11] → [A11, A01, A03, A05].
            if (chosen.Count < 4)
            {
                foreach (var fill in new[] { "A01", "A03", "A05", "A07" })
                {
                    if (!chosen.Contains(fill)) chosen.Add(fill);
                    if (chosen.Count >= 4) break;
                }
            }

            // Only the first two text overlays are used. Unknown formats get T03 and audio M02.
            var textChoices = FormatText.GetValueOrDefault(format) ?? ["T03"];
            plans.Add(new OotdPlan(
                format,
                scene,
                hook,
                chosen.Take(actionCount).ToList(),
                textChoices.Take(2).ToList(),
                FormatAudio.GetValueOrDefault(format, "M02")));

            // Recorded after the look is built. WeightedPick for the next look excludes these
            // values, or, once every candidate is used, multiplies their weight by 0.15.
            usedFormats.Add(format);
            usedScenes.Add(scene);
            usedHooks.Add(hook);
        }

        // Post passes run in this order. EnsureMinDistinct may pull scenes or hooks from the whole
        // library, outside the format's own pool. EnsureHeroActions then consumes more numbers
        // from the same Random.
        EnsureMinDistinct(plans, "scene", allScenes);
        EnsureMinDistinct(plans, "hook", allHooks);
        EnsureHeroActions(plans, random);

        return plans;
    }

    /// <summary>
    /// Returns one candidate with probability proportional to its weight. Candidates already used
    /// this run are removed unless that leaves nothing. An empty candidate list makes the final
    /// pool[^1] throw ArgumentOutOfRangeException.
    /// </summary>
    private static string WeightedPick(Random random, IReadOnlyList<string> candidates, IReadOnlyDictionary<string, int> baseWeights, IReadOnlyDictionary<string, int> recent, HashSet<string> used)
    {
        var pool = candidates.Where(item => !used.Contains(item)).ToList();
        if (pool.Count == 0)
        {
            pool = candidates.ToList();
        }

        var weighted = pool.Select(item =>
        {
            // Weight is base / (1 + 3 × recent count), times 0.15 if already used, and never below
            // 0.01. For example, F03 with base 4 seen twice recently gives 4/7 ≈ 0.57, while an
            // unseen F02 with base 3 keeps 3.
            var weight = (double)baseWeights.GetValueOrDefault(item, 1);
            weight /= 1 + (3 * recent.GetValueOrDefault(item));
            if (used.Contains(item)) weight *= 0.15;
            return Math.Max(weight, 0.01);
        }).ToList();

        // The roll lies in [0, sum), and the first item whose running total reaches it wins. The
        // return after the loop covers floating-point rounding, where the roll slightly exceeds
        // the final total.
        var roll = random.NextDouble() * weighted.Sum();
        var accumulator = 0d;
        for (var index = 0; index < pool.Count; index++)
        {
            accumulator += weighted[index];
            if (roll <= accumulator)
            {
                return pool[index];
            }
        }

        return pool[^1];
    }

    /// <summary>
    /// Raises the number of distinct values in one field to min(3, N) by replacing duplicated
    /// entries with the first library IDs not yet present. Any field name other than "scene" is
    /// treated as the hook field.
    /// </summary>
    private static void EnsureMinDistinct(List<OotdPlan> plans, string field, IReadOnlyList<string> allCandidates)
    {
        var minimum = Math.Min(3, plans.Count);
        var current = plans.Select(plan => field == "scene" ? plan.SceneId : plan.HookId).ToList();
        if (current.Distinct().Count() >= minimum) return;

        var used = current.ToHashSet();
        for (var index = 0; index < plans.Count && used.Count < minimum; index++)
        {
            var value = field == "scene" ? plans[index].SceneId : plans[index].HookId;
            // Only values that still appear more than once are replaced, so each value keeps at
            // least one holder. For example, scenes [S10, S10, S10] change at index 0 and index 1;
            // at index 2, S10 is then unique and stays.
            if (current.Count(item => item == value) <= 1) continue;

            var replacement = allCandidates.FirstOrDefault(candidate => !used.Contains(candidate));
            if (replacement is null) continue;

            plans[index] = field == "scene" ? plans[index] with { SceneId = replacement } : plans[index] with { HookId = replacement };
            current[index] = replacement;
            used.Add(replacement);
        }
    }

    /// <summary>
    /// Walks the looks in order and tries to give each a hero action no earlier look has. A
    /// duplicate or missing hero is swapped for an unused hero from the format's full pool that the
    /// look does not already contain.
    /// </summary>
    private static void EnsureHeroActions(List<OotdPlan> plans, Random random)
    {
        var used = new HashSet<string>();
        for (var index = 0; index < plans.Count; index++)
        {
            var plan = plans[index];
            var actions = plan.Actions.ToList();
            var heroPool = (FormatActions.GetValueOrDefault(plan.FormatId) ?? [])
                .Where(HeroActions.Contains)
                .ToList();

            // The first hero in the list is the one that counts. used.Add returns false when an
            // earlier look already claimed it, which sends the look into the replacement branch.
            var hero = actions.FirstOrDefault(HeroActions.Contains);
            if (hero is null || !used.Add(hero))
            {
                var candidates = heroPool.Where(action => !used.Contains(action) && !actions.Contains(action)).ToList();
                if (candidates.Count > 0)
                {
                    var replacement = candidates[random.Next(candidates.Count)];
                    if (hero is not null)
                    {
                        // The replacement takes the old hero's slot, or the last slot when the
                        // look had no hero, so the action count never changes. For example, with
                        // F02, look-2 holding A07 already used by look-1 gets A21 if A21 is not
                        // already in it.
                        actions[actions.IndexOf(hero)] = replacement;
                    }
                    else if (actions.Count > 0)
                    {
                        actions[^1] = replacement;
                    }
                    used.Add(replacement);
                }
                else if (hero is not null)
                {
                    // 放不进不同的 hero 动作；保留本套自己的 hero 动作
                    used.Add(hero);
                }

                plans[index] = plan with { Actions = actions };
            }
        }
    }

    /// <summary>
    /// Scores a set of plans from 0 to 100 against this key's history. New scenes, formats and
    /// hooks are judged only against the most recent record. The fresh-scene bonus needs a scene
    /// absent from every record in the group.
    /// </summary>
    private static OotdNovelty NoveltyReport(IReadOnlyList<OotdPlan> plans, IReadOnlyList<JsonObject> history)
    {
        var last = history.LastOrDefault();
        var coldStart = last is null;
        var lastScenes = PlanIds(last, "scene_id");
        var lastFormats = PlanIds(last, "format_id");
        var lastHooks = PlanIds(last, "hook_id");

        var seenScenes = new HashSet<string>();
        foreach (var record in history)
        {
            foreach (var scene in PlanIds(record, "scene_id")) seenScenes.Add(scene);
        }

        var scenes = plans.Select(plan => plan.SceneId).ToList();
        var formats = plans.Select(plan => plan.FormatId).ToList();
        var hooks = plans.Select(plan => plan.HookId).ToList();

        // On cold start every picked ID counts as new. With no history, PickWithWow accepts the
        // first pick anyway, so the report is mainly for logging.
        var newScenes = coldStart
            ? scenes.Distinct().Order().ToList()
            : scenes.Where(id => !lastScenes.Contains(id)).Distinct().Order().ToList();
        var newFormats = coldStart
            ? formats.Distinct().Order().ToList()
            : formats.Where(id => !lastFormats.Contains(id)).Distinct().Order().ToList();
        var newHooks = coldStart
            ? hooks.Distinct().Order().ToList()
            : hooks.Where(id => !lastHooks.Contains(id)).Distinct().Order().ToList();
        var freshScene = scenes.FirstOrDefault(id => !seenScenes.Contains(id)) ?? "";

        var heroByLook = new Dictionary<string, string>();
        for (var index = 0; index < plans.Count; index++)
        {
            heroByLook[$"look-{index + 1}"] = plans[index].Actions.FirstOrDefault(HeroActions.Contains) ?? "";
        }

        // 场景氛围（室内/街景/户外/混搭）至少两种时加分
        var heroMotions = scenes
            .Select(id => SceneMood.GetValueOrDefault(id, "other"))
            .Distinct()
            .Order()
            .ToList();

        // Worked example: a new scene (25), no new format (0), a new hook (15), no never-seen
        // scene (0), indoor plus street moods (10) and a hero in every look (10) give 60, which
        // meets PickWithWow's threshold.
        var score = 0;
        if (newScenes.Count > 0) score += 25;
        if (newFormats.Count > 0) score += 20;
        if (newHooks.Count > 0) score += 15;
        if (freshScene.Length > 0) score += 20;
        if (heroMotions.Count >= 2) score += 10;
        if (heroByLook.Values.All(value => value.Length > 0)) score += 10;

        // IDs are turned into library names for the log line, except the fresh scene, which stays
        // a raw ID.
        return new OotdNovelty(
            Math.Min(score, 100),
            newScenes.Select(Describe).ToList(),
            newFormats.Select(Describe).ToList(),
            newHooks.Select(Describe).ToList(),
            freshScene,
            heroByLook,
            heroMotions);
    }

    /// <summary>
    /// Collects non-empty IDs of one field across a record's plans. A null record or a record
    /// without plans gives an empty set, which is how cold start reaches NoveltyReport.
    /// </summary>
    private static HashSet<string> PlanIds(JsonObject? record, string field)
    {
        var ids = new HashSet<string>(StringComparer.Ordinal);
        if (record?["plans"] is not JsonArray plans)
        {
            return ids;
        }

        foreach (var plan in plans.OfType<JsonObject>())
        {
            var id = Text(plan, field);
            if (id.Length > 0)
            {
                ids.Add(id);
            }
        }

        return ids;
    }

    /// <summary>
    /// Counts how many times each ID appeared in the plans of the last PlanHistoryWindow records.
    /// For example, S10 used by two looks in one record and one look in another gives 3.
    /// </summary>
    private static Dictionary<string, int> RecentCounts(IReadOnlyList<JsonObject> history, string field)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var record in history.Skip(Math.Max(0, history.Count - PlanHistoryWindow)))
        {
            if (record["plans"] is not JsonArray plans)
            {
                continue;
            }

            foreach (var plan in plans.OfType<JsonObject>())
            {
                var id = Text(plan, field);
                if (id.Length == 0) continue;
                counts[id] = counts.GetValueOrDefault(id) + 1;
            }
        }

        return counts;
    }

    /// <summary>
    /// Unknown IDs, including S00, are returned unchanged, so log lines and overlay text still show
    /// something readable.
    /// </summary>
    public static string Describe(string id)
    {
        return Library.Value.ById.TryGetValue(id, out var entry) ? entry.Name : id;
    }

    /// <summary>
    /// S00 has no library entry, so its meaning for the model is spelled out here. Other unknown
    /// IDs come back as the bare ID with no description.
    /// </summary>
    internal static string EntrySummary(string id)
    {
        if (id == "S00")
        {
            return "S00 固定场景；说明：严格沿用本 LOOK 参考图里的现有空间（背景/墙面/陈设/光线），不换地点；"
                + "写法：所有镜头都在同一空间完成，禁止出现海边、街道、地铁、车辆、路人等图里没有的地点/元素。";
        }
        // Summary format is "ID Name", then description and prompt, each joined with "；". Empty
        // parts are left out.
        if (!Library.Value.ById.TryGetValue(id, out var entry))
        {
            return id;
        }

        var parts = new List<string> { $"{entry.Id} {entry.Name}" };
        if (entry.Desc.Length > 0) parts.Add($"说明：{entry.Desc}");
        if (entry.Prompt.Length > 0) parts.Add($"写法：{entry.Prompt}");
        return string.Join("；", parts);
    }

    internal static string PromptOf(string id)
    {
        return Library.Value.ById.TryGetValue(id, out var entry) ? entry.Prompt : "";
    }

    /// <summary>
    /// Lazily yields the pieces of the entry's name, description and prompt split on common
    /// separators, keeping pieces of two or more characters. It then yields every two-character
    /// window of the prompt with punctuation and whitespace removed. The output can contain
    /// duplicates, and an unknown ID yields nothing.
    /// </summary>
    internal static IEnumerable<string> MatchTokens(string id)
    {
        if (!Library.Value.ById.TryGetValue(id, out var entry))
        {
            yield break;
        }

        const string separators = "/、，, ·；;：:（）()。|";
        foreach (var source in new[] { entry.Name, entry.Desc, entry.Prompt })
        {
            foreach (var piece in source.Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                var token = piece.Trim();
                if (token.Length >= 2)
                {
                    yield return token;
                }
            }
        }

        // 中文 prompt 没有空格，上面的切分不够细；按字符做 2-gram 兜底
        var compact = new string(entry.Prompt.Where(ch => !char.IsPunctuation(ch) && !char.IsWhiteSpace(ch)).ToArray());
        // For example, a compacted prompt of four characters yields three windows: characters 1–2,
        // 2–3 and 3–4.
        for (var start = 0; start + 2 <= compact.Length; start++)
        {
            yield return compact.Substring(start, 2);
        }
    }

    /// <summary>
    /// Expands one plan into labelled lines, one per action, so the model sees what each picked ID
    /// means and not just the code.
    /// </summary>
    internal static string ResolvePlanText(OotdPlan plan)
    {
        var actions = string.Join("\n", plan.Actions.Select(action => $"  - {EntrySummary(action)}"));
        var text = string.Join("、", plan.TextOverlay.Select(Describe));
        return $"[结构] {EntrySummary(plan.FormatId)}\n"
            + $"[场景] {EntrySummary(plan.SceneId)}\n"
            + $"[钩子] {EntrySummary(plan.HookId)}\n"
            + $"[动作]\n{actions}\n"
            + $"[文字] {text}\n"
            + $"[声音] {EntrySummary(plan.AudioId)}";
    }

    /// <summary>
    /// Reads the embedded JSON's "entries" array. Missing fields become empty strings, and entries
    /// without an id are dropped.
    /// </summary>
    private static OotdLibrary LoadLibrary()
    {
        using var stream = typeof(OotdPlanner).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException("OOTD 基础库未打包进客户端。");

        using var document = JsonDocument.Parse(stream);
        var entries = new List<OotdEntry>();
        foreach (var item in document.RootElement.GetProperty("entries").EnumerateArray())
        {
            var id = item.TryGetProperty("id", out var idValue) ? idValue.GetString() ?? "" : "";
            var category = item.TryGetProperty("category", out var categoryValue) ? categoryValue.GetString() ?? "" : "";
            var name = item.TryGetProperty("name", out var nameValue) ? nameValue.GetString() ?? "" : "";
            var desc = item.TryGetProperty("desc", out var descValue) ? descValue.GetString() ?? "" : "";
            var prompt = item.TryGetProperty("prompt", out var promptValue) ? promptValue.GetString() ?? "" : "";
            if (id.Length > 0)
            {
                entries.Add(new OotdEntry(id, category, name, desc, prompt));
            }
        }

        // The catalog lists only these six categories, in this fixed order. Entries in any other
        // category stay reachable through ById but never appear in the prompt catalog.
        var groups = new[] { ("scene", "场景"), ("hook", "开场钩子"), ("action", "动作"), ("format", "结构/节奏"), ("text", "文字"), ("audio", "声音") };
        var lines = new StringBuilder();
        foreach (var (category, label) in groups)
        {
            var members = entries.Where(entry => entry.Category == category).ToList();
            if (members.Count == 0) continue;

            lines.Append('[').Append(label).AppendLine("]");
            foreach (var member in members)
            {
                lines.Append(member.Id).Append(' ').Append(member.Name).Append(" — ").AppendLine(member.Desc);
            }
        }

        // ID lookup ignores case. Two entries whose IDs differ only by case, or repeat exactly,
        // make ToDictionary throw, and the Lazy then fails on every access.
        return new OotdLibrary { Entries = entries, ById = entries.ToDictionary(entry => entry.Id, StringComparer.OrdinalIgnoreCase), CatalogText = lines.ToString().Trim() };
    }

    /// <summary>
    /// Unknown actions map to "". Callers filter empty families out before counting or picking.
    /// </summary>
    internal static string ActionFamilyOf(string action) => ActionFamilies.GetValueOrDefault(action, "");

    private static string HistoryPath => Path.Combine(AppPaths.RootDirectory, "ootd", "history.jsonl");
    private static string LastRecipePath => Path.Combine(AppPaths.RootDirectory, "ootd", "last-recipe.json");

    /// <summary>
    /// Builds the history key from file contents, taken in case-insensitive path order and
    /// separated by newlines, followed by the duration. The same images at the same duration share
    /// a history. A file that raises an IOException, including not found, is hashed by its path
    /// text instead.
    /// </summary>
    private static string HistoryKey(IReadOnlyList<string> paths, int duration)
    {
        using var sha = SHA256.Create();
        foreach (var path in paths.OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (IOException)
            {
                data = Encoding.UTF8.GetBytes(path);
            }
            sha.TransformBlock(data, 0, data.Length, null, 0);
            var separator = Encoding.UTF8.GetBytes("\n");
            sha.TransformBlock(separator, 0, separator.Length, null, 0);
        }

        var tail = Encoding.UTF8.GetBytes(duration.ToString(CultureInfo.InvariantCulture));
        sha.TransformFinalBlock(tail, 0, tail.Length);
        // The hash is cut to its first 20 hex characters, 80 bits, and lowercased, so keys compare
        // with the ordinal match in PlanAsync.
        return Convert.ToHexString(sha.Hash!)[..20].ToLowerInvariant();
    }

    /// <summary>
    /// Reads the JSON-lines history. Blank, unparsable or non-object lines are skipped. An
    /// IOException partway through returns the records read so far.
    /// </summary>
    private static List<JsonObject> LoadHistory()
    {
        var records = new List<JsonObject>();
        try
        {
            if (!File.Exists(HistoryPath)) return records;
            foreach (var line in File.ReadLines(HistoryPath))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    if (JsonNode.Parse(line) is JsonObject record) records.Add(record);
                }
                catch (JsonException)
                {
                    // 损坏的一行不影响其余历史
                }
            }
        }
        catch (IOException)
        {
            // 历史文件读不了就按冷启动处理
        }

        return records;
    }

    /// <summary>
    /// Appends one line per run and creates the folder if needed. An IOException is swallowed, so
    /// history only affects future picks and never fails the current run.
    /// </summary>
    private static void AppendHistory(JsonObject record)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryPath)!);
            File.AppendAllText(HistoryPath, record.ToJsonString() + Environment.NewLine, Encoding.UTF8);
        }
        catch (IOException)
        {
            // 没写上历史，下次同组先验就少一条，不影响本次出片
        }
    }

    /// <summary>
    /// Overwrites a single snapshot per run with the recipe, plans, novelty and raw text. The
    /// recipe is deep-cloned because a JsonNode can belong to only one parent, and the caller still
    /// returns the original.
    /// </summary>
    private static void SaveLastRecipe(JsonObject recipe, IReadOnlyList<OotdPlan> plans, OotdNovelty novelty, string raw)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LastRecipePath)!);
            var snapshot = new JsonObject
            {
                ["recipe"] = recipe.DeepClone(),
                ["plans"] = new JsonArray(plans.Select(PlanNode).ToArray()),
                ["novelty"] = JsonSerializer.SerializeToNode(novelty),
                ["raw"] = raw,
                ["savedAt"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            File.WriteAllText(LastRecipePath, snapshot.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
        }
        catch (IOException)
        {
            // 诊断文件写不了，方案照常返回
        }
    }

    private static string BuildUserText(OotdPlanningRequest request, IReadOnlyList<OotdPlan> plans, string catalog)
    {
        var lines = new List<string>();
        if (request.FixedScene)
        {
            lines.Add($"@Image1 到 @Image{request.SkuPaths.Count} 是现有场景图（按 look-1 到 look-{request.SkuPaths.Count} 顺序对应；只有 1 张时所有 LOOK 共用这张）。");
            lines.Add("这些图就是最终造型和最终场景：身份、服装、背景、光线都以图为准，不得换脸、换装、换地点。");
        }
        else
        {
            lines.Add("@Image1 是身份照（真人，可能只有头肩，不要臆造身高/身材）。");
            lines.Add(request.PreserveOutfit
                ? $"@Image2 到 @Image{1 + request.SkuPaths.Count} 是最终造型参考图：整套搭配已经穿在模特身上（或整套平铺），服装、下装、鞋、包、配饰都以此为准。"
                : $"@Image2 到 @Image{1 + request.SkuPaths.Count} 是同一个真实 SKU 的商品图（正面/背面/细节）。");
        }
        lines.Add("请先读图，再输出 JSON。");
        lines.Add($"需要 {request.LookCount} 套搭配。");

        // Each plan is given both as its exact JSON and as the expanded ResolvePlanText lines, so
        // the model writes copy around the IDs it is told not to change.
        lines.Add($"程序已选好 {plans.Count} 套 video_plan（按 look-1 到 look-{plans.Count} 顺序），必须原样使用这些 ID，不得更改；请围绕每个 video_plan 的场景/钩子/动作设计搭配和文案：");
        for (var index = 0; index < plans.Count; index++)
        {
            lines.Add($"look-{index + 1}: {PlanNode(plans[index]).ToJsonString()}");
            lines.Add(ResolvePlanText(plans[index]));
        }

        if (request.PreserveOutfit)
        {
            // Outfit-lock mode lifts hard rules 3, 18, 19 and 20. Validate matches this by
            // skipping the bottom, shoe, bag, palette and diversity checks when preserveOutfit is
            // set.
            lines.Add("造型锁定（整套造型输入）：所有 LOOK 必须原样沿用参考图里同一套造型；不得重新搭配、不得更换/新增/删除下装、鞋、包、内搭、配饰；bottom/shoes/bag/inner/accessories 只写图里实际看到的单品。N 套的差异只来自 scene/pose/camera/文案/video_plan。硬规则 3（下装/鞋多样性）、18（搭配公式）、19（非基础款信号）、20（印花配纯色下装）本次不适用。pose 只写身体动作，不得新增参考图里没有的道具（咖啡杯/伞/手机/帽子等）；scene 不写这些道具。");
        }

        if (request.FixedScene)
        {
            lines.Add("场景锁定（已有场景图）：所有 look 都必须发生在参考图里的同一空间；scene 只写图里实际看到的背景/光线/陈设，不得写海边、街道、地铁、咖啡杯、天气等图里没有的地点或元素；pose 只能写图里能完成的动作。三套的差异只来自机位、景别、动作顺序、情绪和文案，不能靠换场景。");
        }

        if (!string.IsNullOrWhiteSpace(catalog))
        {
            lines.Add("基础库目录（video_plan 只能从这些 ID 里选）：");
            lines.Add(catalog);
        }

        if (!string.IsNullOrWhiteSpace(request.SkuNote))
        {
            lines.Add($"SKU 补充说明：{request.SkuNote.Trim()}");
        }

        if (!string.IsNullOrWhiteSpace(request.IdentityNote))
        {
            lines.Add($"身份照补充说明：{request.IdentityNote.Trim()}");
        }

        // A null list is treated as empty. Entries are trimmed, blanks are dropped and exact
        // duplicates are removed before being listed as personas to avoid.
        var avoid = (request.AvoidPersonas ?? Array.Empty<string>())
            .Select(text => (text ?? "").Trim())
            .Where(text => text.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        if (avoid.Length > 0)
        {
            lines.Add("已有搭配（本次新增必须避开这些人格和场合，不能换汤不换药）：" + string.Join("、", avoid) + "。");
        }

        return string.Join('\n', lines);
    }

    /// <summary>
    /// Builds the repair message from the errors, the previous JSON, the image order, the catalog
    /// and the pinned plans. The SKU note, identity note and avoid list from the first message are
    /// not repeated here.
    /// </summary>
    private static string BuildRepairText(
        string originalJson,
        IReadOnlyList<string> errors,
        int skuCount,
        string catalog,
        IReadOnlyList<OotdPlan> plans,
        bool fixedScene,
        bool preserveOutfit)
    {
        var catalogSection = string.IsNullOrWhiteSpace(catalog) ? "" : "\n\n基础库目录（video_plan 只能从这些 ID 里选）：\n" + catalog.Trim();
        var planLines = "\n\n程序已选好 " + plans.Count
            + " 套 video_plan，必须原样使用，不得更改：\n"
            + string.Join('\n', plans.Select((plan, index) => $"look-{index + 1}: {PlanNode(plan).ToJsonString()}"));
        // The image-order line follows the same three cases as the first message: fixed scene,
        // outfit lock, or identity plus product images.
        var base_ = fixedScene
            ? $"现有场景图 1-{skuCount} 按 LOOK 顺序对应；场景固定为图里的同一空间，不得换地点/换背景。\n\n"
            : preserveOutfit
                ? $"@Image1 是身份照；@Image2 到 @Image{1 + skuCount} 是最终造型参考图（整套搭配以图为准，不得重新搭配）。\n\n"
                : $"参考图顺序：@Image1 身份照，@Image2 到 @Image{1 + skuCount} 商品图。\n\n";
        var preserveNote = preserveOutfit
            ? "\n\n造型锁定：所有 LOOK 必须沿用参考图同一套造型；不得更换/新增/删除下装、鞋、包、内搭、配饰；硬规则 3/18/19/20 本次不适用。"
            : "";
        return "你上一次输出的 JSON 没有通过程序校验，错误如下：\n"
            + string.Join('\n', errors.Select(error => "- " + error))
            + "\n\n请修正后重新输出**完整** JSON（不要只输出差异，不要 markdown）。\n"
            + "仍然遵守原任务的全部硬规则；尤其不能把场景改到图里没有的地点。\n"
            + base_
            + "上一次的 JSON：\n" + originalJson
            + catalogSection + planLines + preserveNote;
    }

    /// <summary>
    /// A look counts as skipped only when its "skipped" value is boolean true. A missing key means
    /// not skipped.
    /// </summary>
    public static bool IsSkipped(JsonObject look) => look is not null && (look["skipped"]?.GetValue<bool>() ?? false);

    // 错误文本形如 `looks[2].video_plan.scene_id 不在基础库`；返回 1 起始的 LOOK 序号，
    // 对不属于任何一套的错误返回 0
    private static int LookErrorNumber(string error, int lookCount)
    {
        const string prefix = "looks[";
        if (!error.StartsWith(prefix, StringComparison.Ordinal))
        {
            return 0;
        }

        // For example, "looks[2].look_id …" finds ']' at index 7, parses "2" and returns 2.
        // "looks[12]…" with 10 looks returns 0, and so does "looks 必须是数组", because it lacks the
        // "looks[" prefix.
        var close = error.IndexOf(']', prefix.Length);
        return close > prefix.Length
            && int.TryParse(error[prefix.Length..close], out var number)
            && number >= 1 && number <= lookCount
            ? number
            : 0;
    }

    /// <summary>
    /// Out-of-range indexes are ignored. A non-object entry is replaced by a stub carrying only the
    /// skip flag and reason, so IsSkipped sees it.
    /// </summary>
    private static void MarkSkipped(JsonArray looks, int index, string reason)
    {
        if (index < 0 || index >= looks.Count)
        {
            return;
        }

        if (looks[index] is JsonObject look)
        {
            look["skipped"] = true;
            look["skip_reason"] = reason;
            return;
        }

        looks[index] = new JsonObject { ["skipped"] = true, ["skip_reason"] = reason };
    }

    // ---------- 校验 ----------

    private static List<string> Validate(JsonObject root, int lookCount, int skuCount, ISet<int>? skippedIndexes = null, bool preserveOutfit = false)
    {
        // Collects every problem instead of stopping at the first. Per-look errors use the
        // "looks[N]" prefix that LookErrorNumber relies on to skip a single look.
        var errors = new List<string>();

        // With outfit lock, only category and colors are required, because detail fields cannot be
        // read reliably from styled full-outfit photos.
        if (root["sku"] is not JsonObject sku)
        {
            errors.Add("缺少 sku 对象");
        }
        else if (preserveOutfit)
        {
            // 固定造型：SKU 校验只保留类目和颜色——依赖看清商品图细节的字段
            // （领口/门襟、长度、局部结构）在成套模特图上不可靠
            if (Text(sku, "category").Length == 0)
            {
                errors.Add("sku.category 为空");
            }

            if (sku["colors"] is not JsonArray skuColorsArray || skuColorsArray.Count == 0)
            {
                errors.Add("sku.colors 必须是非空数组");
            }
        }
        else
        {
            foreach (var key in new[] { "category", "subcategory", "fit", "length", "neckline", "pattern", "material", "design_highlight" })
            {
                if (Text(sku, key).Length == 0)
                {
                    errors.Add($"sku.{key} 为空");
                }
            }
            if (sku["colors"] is not JsonArray skuColorsArray || skuColorsArray.Count == 0)
            {
                errors.Add("sku.colors 必须是非空数组");
            }
            if (sku["structure_checklist"] is not JsonArray checklist || checklist.Count < 3)
            {
                errors.Add("sku.structure_checklist 至少 3 条");
            }
            if (sku["avoid"] is not JsonArray avoidArray || avoidArray.Count == 0)
            {
                errors.Add("sku.avoid 必须是非空数组");
            }

            // Several product images require a views object. Once views exists, a missing front
            // list is reported even when back or detail lists are present.
            if (skuCount > 1 && sku["views"] is not JsonObject)
            {
                errors.Add("多张商品图必须输出 sku.views.front/back/detail，标明每张 @ImageN 是正面、背面还是细节");
            }
            if (sku["views"] is JsonObject viewsCheck)
            {
                var frontCount = viewsCheck["front"] is JsonArray frontArray ? frontArray.Count : 0;
                if (skuCount > 1 && frontCount == 0)
                {
                    errors.Add("商品图没有识别到正面：请补一张正面图，或在 sku.views.front 标出正面 @ImageN；不要用背面图假装正面");
                }
                foreach (var part in new[] { "front", "back", "detail" })
                {
                    // A part may be absent, but if present it must be an array. A string such as
                    // "@Image2" is rejected.
                    if (viewsCheck[part] is not null and not JsonArray)
                    {
                        errors.Add($"sku.views.{part} 必须是 @ImageN 数组");
                    }
                }
                if (viewsCheck["back"] is JsonArray backArray && backArray.Count > 0 && Text(sku, "back_structure").Length == 0)
                {
                    errors.Add("检测到背面图，但 sku.back_structure 为空");
                }
            }
        }

        if (root["identity_read"] is not JsonObject identity)
        {
            errors.Add("缺少 identity_read 对象");
        }
        else if (Text(identity, "skin_tone").Length == 0)
        {
            errors.Add("identity_read.skin_tone 为空");
        }

        // Without a looks array, the per-look and diversity checks cannot run. The error carries
        // no look index, so it can never be skipped.
        if (root["looks"] is not JsonArray looks)
        {
            return [.. errors, "looks 必须是数组"];
        }

        // A count mismatch is a global error, so it survives skipping and fails the run. The loop
        // below still checks every look that is present.
        if (looks.Count != lookCount)
        {
            errors.Add($"looks 必须正好 {lookCount} 套，实际 {looks.Count} 套");
        }

        var bottoms = new List<string>();
        var shoes = new List<string>();
        var occasions = new List<string>();
        var proportions = new List<string>();
        var trends = new List<string>();

        for (var index = 0; index < looks.Count; index++)
        {
            if (skippedIndexes?.Contains(index) == true)
            {
                continue;
            }

            // Labels are one-based to match look-1…look-N and the index parsing in
            // LookErrorNumber.
            var label = $"looks[{index + 1}]";
            if (looks[index] is not JsonObject look)
            {
                errors.Add($"{label} 不是对象");
                continue;
            }

            var lookId = Text(look, "look_id");
            if (lookId != $"look-{index + 1}")
            {
                errors.Add($"{label}.look_id 必须是 look-{index + 1}");
            }

            if (!preserveOutfit)
            {
                if (look["sku_lock"]?.GetValue<bool>() != true)
                {
                    errors.Add($"{label}.sku_lock 必须为 true");
                }

                if (look["sku_visibility"] is not JsonArray visibilityArray || visibilityArray.Count == 0)
                {
                    errors.Add($"{label}.sku_visibility 必须是非空数组");
                }
            }

            // Outfit-lock mode requires only the scene, pose, copy and camera fields. Blank or
            // whitespace-only values count as empty because Text trims them.
            foreach (var key in preserveOutfit ? PreserveLookStringKeys : LookStringKeys)
            {
                if (Text(look, key).Length == 0)
                {
                    errors.Add($"{label}.{key} 为空");
                }
            }

            // 拍摄介质只能是允许的六种之一
            var captureLook = Text(look, "capture_look");
            // The membership test lowercases its input, while the S02 check below compares
            // exactly. An empty value passes because ApplyFixedPlans fills missing capture_look
            // before validation.
            var allowedCaptureLooks = "camera_studio camera_editorial camera_film phone_selfie phone_influencer phone_snapshot".Split(' ');
            if (captureLook.Length > 0 && !allowedCaptureLooks.Contains(captureLook.ToLowerInvariant()))
            {
                errors.Add($"{label}.capture_look 不在允许的拍摄介质列表：{captureLook}");
            }

            // S02 是对镜自拍场景，capture_look 必须是 phone_selfie
            if (look["video_plan"] is JsonObject plan && Text(plan, "scene_id") == "S02" && captureLook.Length > 0 && captureLook != "phone_selfie")
            {
                errors.Add($"{label}.capture_look 必须是 phone_selfie：S02 是对镜自拍场景");
            }

            // Outfit-lock looks stop here, so they add nothing to the diversity lists. Those
            // checks are turned off in that mode anyway.
            if (preserveOutfit)
            {
                continue; // 固定造型：下装/鞋/包/palette/场合/比例规则本次不适用
            }

            if (look["bottom"] is not JsonObject bottom || Text(bottom, "item").Length == 0)
            {
                errors.Add($"{label}.bottom.item 为空");
            }
            else
            {
                bottoms.Add(Text(bottom, "item").ToLowerInvariant());
            }

            if (look["shoes"] is not JsonObject lookShoes || Text(lookShoes, "item").Length == 0)
            {
                errors.Add($"{label}.shoes.item 为空");
            }
            else
            {
                shoes.Add(Text(lookShoes, "item").ToLowerInvariant());
            }

            if (look["bag"] is not JsonObject lookBag || Text(lookBag, "item").Length == 0)
            {
                errors.Add($"{label}.bag.item 为空");
            }
            else
            {
                // bag 只能是包袋；发饰/帽子/袜子不能塞进 bag
                var bagName = Text(lookBag, "item");
                // A plain substring test. For example, "银色腋下包" passes because it contains 包, while
                // "蝴蝶结发夹" fails.
                if (!bagName.Contains("包", StringComparison.Ordinal)
                    && !bagName.Contains("袋", StringComparison.Ordinal)
                    && !bagName.Contains("托特", StringComparison.Ordinal))
                {
                    errors.Add($"{label}.bag 必须写包袋（腋下包/斜挎包/托特/结构包），不能写发饰/帽子/袜子：{bagName}");
                }
            }

            // inner is optional, and null or absent passes. When it is an object it needs an item,
            // and that item may not name a hoodie, jacket or down layer.
            if (look["inner"] is JsonObject inner2)
            {
                var innerName = Text(inner2, "item");
                if (innerName.Length == 0)
                {
                    errors.Add($"{label}.inner 必须有 item");
                }

                if (innerName.Contains("卫衣", StringComparison.Ordinal)
                    || innerName.Contains("连帽", StringComparison.Ordinal)
                    || innerName.Contains("外套", StringComparison.Ordinal)
                    || innerName.Contains("夹克", StringComparison.Ordinal)
                    || innerName.Contains("羽绒", StringComparison.Ordinal))
                {
                    errors.Add($"{label}.inner 不能是第二件卫衣/外套（会显臃肿）：{innerName}");
                }
            }

            // A missing accessories array also fails. An empty array is allowed.
            if (look["accessories"] is not JsonArray accessoriesArray || accessoriesArray.Count > 2)
            {
                errors.Add($"{label}.accessories 必须是 0-2 件的数组");
            }

            // Three or four colors are accepted, each exactly "#RRGGBB". For example, "#FFF" or
            // "FFFFFF" fails.
            if (look["palette"] is not JsonArray palette || palette.Count < 3 || palette.Count > 4 || palette.Any(color => !IsHexColor(color?.GetValue<string>())))
            {
                errors.Add($"{label}.palette 必须是 3-4 个 #RRGGBB 颜色");
            }

            // Values are compared after lowercasing and exact match, so wording changes count as
            // different occasions. Empty values all collapse into one.
            occasions.Add(Text(look, "occasion").ToLowerInvariant());
            proportions.Add(Text(look, "proportion").ToLowerInvariant());

            // trend_anchor 是 2026 OOTD 新鲜度锚点；必须落在事先定义的潮流列表里，
            // 否则模型只会退回"基础款"或自由发挥
            var trend = Text(look, "trend_anchor");
            // Substring match against the short anchor list, ignoring case. For example, "Y2K甜酷"
            // matches "Y2K". An empty anchor passes this check but fails the required-field check.
            if (trend.Length > 0 && !TrendAnchors.Any(anchor => trend.Contains(anchor, StringComparison.OrdinalIgnoreCase)))
            {
                errors.Add($"{label}.trend_anchor 不在 2026 潮流锚点列表：{trend}");
            }
            trends.Add(trend.ToLowerInvariant());

            // 禁止“默认基础款”组合：牛仔裤不能配帆布鞋/小白鞋；
            // 再叠上白T和腋下包就是默认基础款。
            if (look["bottom"] is JsonObject lb && look["shoes"] is JsonObject ls)
            {
                // Item, color and fit are concatenated so that "牛仔裤" written in any of them
                // triggers the denim rules.
                var bottomText = Text(lb, "item") + Text(lb, "color") + Text(lb, "fit");
                var shoeText = Text(ls, "item");
                var inner = look["inner"] is JsonObject inObj ? Text(inObj, "item") + Text(inObj, "color") : "";
                var bag = look["bag"] is JsonObject bagObj ? Text(bagObj, "item") : "";

                if (bottomText.Contains("牛仔裤") && (shoeText.Contains("帆布鞋") || shoeText.Contains("小白鞋")))
                {
                    errors.Add($"{label} 鞋太普通：牛仔裤不能配白帆布鞋/小白鞋，换成膝下靴、玛丽珍、乐福或复古跑鞋");
                }

                // Adds the full basic-combo error on top of the shoe error above. For example,
                // bottom "牛仔裤", shoes "白色帆布鞋", inner "白色T恤" and bag "黑色腋下包" produce both errors.
                // The 'T' test is case-sensitive.
                if (bottomText.Contains("牛仔裤")
                    && (shoeText.Contains("帆布鞋") || shoeText.Contains("小白鞋"))
                    && inner.Contains('白') && inner.Contains('T')
                    && bag.Contains("腋下包"))
                {
                    errors.Add($"{label} 太普通：浅蓝直筒牛仔裤+白帆布鞋+白T+黑腋下包是默认基础款，必须换 trend_anchor 组合");
                }
            }
        }

        // 场景/格式/钩子/人格 四个程序字段的多样性由 PickWithWow 的 WOW 新鲜度
        // 门槛保证；这里的下装/鞋/场合/比例四条是质量规则，缺一条就打回重试。
        if (!preserveOutfit && (skippedIndexes is null || skippedIndexes.Count == 0))
        {
            // Diversity runs only on the full set, with no look skipped and no outfit lock.
            // Bottoms and shoes need min(N, 4) distinct values, so 5 looks need 4 and 2 looks need
            // 2. Distinctness means an exact lowercased string.
            var minCount = Math.Min(lookCount, 4);
            if (looks.Count == lookCount && bottoms.Distinct().Count() < minCount)
            {
                errors.Add($"下装多样性不足：至少 {minCount} 种，实际 {bottoms.Distinct().Count()} 种");
            }

            if (looks.Count == lookCount && shoes.Distinct().Count() < minCount)
            {
                errors.Add($"鞋多样性不足：至少 {minCount} 种，实际 {shoes.Distinct().Count()} 种");
            }

            // 2026 潮流锚点多样性（N>=2 时至少 min(3,N) 种不同 anchor）
            if (lookCount >= 2 && trends.Where(trend => trend.Length > 0).Distinct().Count() < Math.Min(3, lookCount))
            {
                errors.Add($"trend_anchor 多样性不足：至少 {Math.Min(3, lookCount)} 种，实际 {trends.Where(trend => trend.Length > 0).Distinct().Count()} 种");
            }

            // 场合/比例至少 min(3,N) 种
            var minContrast = Math.Min(3, lookCount);
            // Occasion and proportion need min(3, N) distinct lowercased values. With N = 1 the
            // minimum is 1, which a single look always meets.
            if (occasions.Distinct().Count() < minContrast)
            {
                errors.Add($"场合多样性不足：至少 {minContrast} 种，实际 {occasions.Distinct().Count()} 种");
            }

            if (proportions.Distinct().Count() < minContrast)
            {
                errors.Add($"比例多样性不足：至少 {minContrast} 种，实际 {proportions.Distinct().Count()} 种");
            }
        }

        return errors;
    }

    /// <summary>
    /// True only for '#' followed by exactly six hex digits. Null and any other length return
    /// false.
    /// </summary>
    private static bool IsHexColor(string? value)
    {
        return value is { Length: 7 } && value[0] == '#' && value.Skip(1).All(ch => Uri.IsHexDigit(ch));
    }

    /// <summary>
    /// 不管模型写了什么，把每套的 video_plan 钉回选好的 ID（收口放在这里而不是
    /// prompt 里，确保下游视频生成拿到的一定是经过校验的组合）
    /// </summary>
    private static void ApplyFixedPlans(JsonObject recipe, IReadOnlyList<OotdPlan> plans)
    {
        // A recipe without a looks array is left untouched, and Validate reports it.
        if (recipe["looks"] is not JsonArray looks)
        {
            return;
        }

        // Pairs looks and plans by position up to the shorter count. Extra looks keep whatever
        // video_plan the model wrote, but Validate then reports the count mismatch.
        for (var index = 0; index < looks.Count && index < plans.Count; index++)
        {
            if (looks[index] is not JsonObject look)
            {
                continue;
            }

            look["video_plan"] = PlanNode(plans[index]);

            // S02（对镜自拍）的拍摄介质必须是 phone_selfie
            var sceneId = plans[index].SceneId;
            // Model-written capture_look values are kept, except for S02, which is always forced.
            // S00 is not in the street list, so in fixed-scene mode it defaults to phone_snapshot.
            if (sceneId == "S02")
            {
                look["capture_look"] = "phone_selfie";
            }
            else if (Text(look, "capture_look").Length == 0)
            {
                // 模型没写拍摄介质时：街拍/户外场景记为 phone_influencer，
                // 其余室内随手拍记为 phone_snapshot；已写的不覆盖
                look["capture_look"] = sceneId is "S10" or "S11" or "S21" or "S13" or "S14" or "S15" or "S16" or "S18"
                    ? "phone_influencer"
                    : "phone_snapshot";
            }
        }
    }

    /// <summary>把一套 video_plan 转成 JSON 对象。</summary>
    internal static JsonObject PlanJson(OotdPlan plan) => PlanNode(plan);

    /// <summary>
    /// Returns a new object on every call. This matters because each JsonNode can have only one
    /// parent, and the same plan is attached to the look, the history entry and the snapshot.
    /// </summary>
    private static JsonObject PlanNode(OotdPlan plan) => new()
    {
        ["format_id"] = plan.FormatId,
        ["scene_id"] = plan.SceneId,
        ["hook_id"] = plan.HookId,
        ["actions"] = new JsonArray(plan.Actions.Select(action => (JsonNode)action).ToArray()),
        ["text_overlay"] = new JsonArray(plan.TextOverlay.Select(text => (JsonNode)text).ToArray()),
        ["audio_id"] = plan.AudioId,
    };

    // ---------- 解析和文本工具 ----------

    private static JsonObject ParseObject(string raw)
    {
        // Strips a leading code fence line, including any language tag, and a trailing fence
        // before parsing.
        var text = (raw ?? "").Trim();
        if (text.StartsWith("```", StringComparison.Ordinal))
        {
            var firstBreak = text.IndexOf('\n');
            if (firstBreak >= 0)
            {
                text = text[(firstBreak + 1)..];
            }

            if (text.TrimEnd().EndsWith("```", StringComparison.Ordinal))
            {
                text = text.TrimEnd()[..^3];
            }
        }

        try
        {
            // Valid JSON that is not an object, such as an array, throws InvalidOperationException
            // here, and the fallback below does not catch it.
            return JsonNode.Parse(text) as JsonObject ?? throw new InvalidOperationException("搭配方案不是 JSON 对象。");
        }
        catch (JsonException)
        {
            // Fallback for prose around the JSON: parses from the first '{' to the last '}'. For
            // example, "结果如下 {…} 完毕" yields the braces part. With no usable braces, the original
            // JsonException is rethrown.
            var start = text.IndexOf('{');
            var end = text.LastIndexOf('}');
            if (start < 0 || end <= start)
            {
                throw;
            }

            return JsonNode.Parse(text[start..(end + 1)]) as JsonObject ?? throw new InvalidOperationException("搭配方案不是 JSON 对象。");
        }
    }

    /// <summary>
    /// Reads a property as trimmed text. Missing or null gives "". Non-string values fall back to
    /// their JSON text without quotes, so 5 becomes "5" and true becomes "true".
    /// </summary>
    private static string Text(JsonObject? node, string key)
    {
        var value = node?[key];
        if (value is null)
        {
            return "";
        }

        try
        {
            return value.GetValue<string>().Trim();
        }
        catch (InvalidOperationException)
        {
            return value.ToJsonString().Trim('"').Trim();
        }
    }

    /// <summary>
    /// 用系统提示词 + 含图像引用的用户文本 + 参考图调用分析线路。主线路之外按需追加
    /// 付费重试线路；暂时性失败在每条线路上最多重试一次。返回原始模型文本
    /// （JSON 解析与校验由调用方负责）。
    /// </summary>
    internal static async Task<string> AuthorPromptAsync(
        string systemPrompt,
        string userText,
        IReadOnlyList<AnalysisMedia> media,
        Action<string>? log,
        CancellationToken ct)
    {
        // A new billing client is built for each call around the shared HTTP client. The current
        // settings are captured in a closure.
        var settings = Services.Settings;
        var billing = new CloudBillingClient(
            Services.HttpClient,
            () => settings,
            log);
        var remoteOptions = await AnalysisOptionsAsync(billing, settings, ct).ConfigureAwait(false);
        // Route preference, in order: a keyed route for the author purpose whose model ID contains
        // "max"; any keyed "max" route for fast-photo observation; the resolver's route for
        // fast-photo observation; its route for the author purpose; and finally the usage route
        // for the configured option.
        var primary = remoteOptions.Options
                .Where(option => option.HasApiKey && option.HasPurpose(AuthorPurpose))
                .FirstOrDefault(option => option.ModelId.Contains("max", StringComparison.OrdinalIgnoreCase))
            ?? remoteOptions.Options
                .FirstOrDefault(option => option.HasApiKey && option.ModelId.Contains("max", StringComparison.OrdinalIgnoreCase) && option.HasPurpose("fast-photo-observation"))
            ?? remoteOptions.ResolveForPurpose("fast-photo-observation")
            ?? remoteOptions.ResolveForPurpose(AuthorPurpose)
            ?? remoteOptions.ResolveForUsage(false, settings.AnalysisOptionId);
        if (primary is null || !primary.HasApiKey)
        {
            throw new InvalidOperationException("未配置搭配分析线路。");
        }

        var candidates = new List<AnalysisOption> { primary };
        // A paid fallback route is added only when it has a key and base URL and differs in
        // provider or model from the primary, so the same route is never tried twice.
        var paid = AnalysisOptionSet.PaidRetryRoute(
            primary,
            remoteOptions.ProviderHasApiKey,
            remoteOptions.RelayBaseUrl);
        if (paid is not null
            && paid.HasApiKey
            && !string.IsNullOrWhiteSpace(paid.BaseUrl)
            && !candidates.Any(route =>
                route.ProviderId.Equals(paid.ProviderId, StringComparison.OrdinalIgnoreCase)
                && route.ModelId.Equals(paid.ModelId, StringComparison.OrdinalIgnoreCase)))
        {
            candidates.Add(paid);
        }

        // One client is reused across every candidate and attempt. The long timeout and large
        // token limit accommodate a multi-image prompt and a full N-look JSON reply.
        var client = new VisionModelClient(Services.HttpClient, log)
        {
            ReviewOutput = false,
            ConnectRetryCount = 2,
            MaxOutputTokens = 24000,
            RequestTimeout = TimeSpan.FromMinutes(5),
        };
        Exception? last = null;

        // Each route gets up to two attempts. Non-transient errors stop everything, while quota
        // exhaustion or a second transient failure moves on to the next route.
        foreach (var candidate in candidates)
        {
            for (var authorAttempt = 0; authorAttempt < 2; authorAttempt++)
            {
                BillingAuthorization? authorization = null;
                try
                {
                    // A fresh authorization with a unique request ID comes before every attempt.
                    // Every exit path then voids that authorization.
                    authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(
                        candidate.ProviderId,
                        candidate.ModelId,
                        1,
                        "ootd-recipe-" + Guid.NewGuid().ToString("N"),
                        BillingMode.Catalog,
                        "",
                        null,
                        0,
                        null,
                        false,
                        null,
                        AuthorPurpose), ct).ConfigureAwait(false);
                    log?.Invoke($"OOTD 分析：usage={authorization.UsageId}，线路={candidate.ProviderId}/{candidate.ModelId}。");
                    // Extra body values are copied into a new dictionary, so setting temperature
                    // here never changes the shared route's own settings.
                    var extra = candidate.ExtraBody?.ToDictionary(pair => pair.Key, pair => pair.Value)
                        ?? new Dictionary<string, object>();
                    extra["temperature"] = 0.4;
                    var options = new VisionModelOptions(
                        candidate.BaseUrl,
                        candidate.ModelId,
                        authorization.ProviderApiKey,
                        extra) { JsonObject = true };
                    var raw = await client.WritePromptAsync(
                        options,
                        systemPrompt,
                        userText,
                        media,
                        "video_url",
                        ct).ConfigureAwait(false);
                    try
                    {
                        // Voided with CancellationToken.None so the caller's cancellation cannot
                        // stop it. A failed void is only logged, and the model text is still
                        // returned.
                        await billing.VoidAsync(authorization.UsageId, CancellationToken.None).ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        log?.Invoke($"OOTD 分析已返回，预授权待核对：usage={authorization.UsageId}，{exception.GetType().Name}");
                    }
                    var usage = client.LastUsage;
                    log?.Invoke($"OOTD 分析完成：usage={authorization.UsageId}，tokens={usage?.PromptTokens}+{usage?.CompletionTokens}，响应={raw.Length}字。");
                    return raw;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    if (authorization is not null)
                    {
                        try
                        {
                            await billing.VoidAsync(authorization.UsageId, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                    }
                    throw;
                }
                catch (Exception exception)
                {
                    if (authorization is not null)
                    {
                        try
                        {
                            await billing.VoidAsync(authorization.UsageId, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                    }
                    last = exception;
                    // Platform quota exhaustion skips straight to the next route, which may be the
                    // paid one. It is not retried on the same route.
                    if (exception.Message.Contains("平台承担的分析", StringComparison.Ordinal)
                        && exception.Message.Contains("额度已用完", StringComparison.Ordinal))
                    {
                        break;
                    }
                    // Only VideoStudioException with a transient error code is retried. Anything
                    // else propagates at once, even if other routes remain.
                    if (exception is not VideoStudioException
                        || !VisionModelClient.IsTransientFailure(
                            (exception as VideoStudioException)!.ErrorCode))
                    {
                        throw;
                    }
                    if (authorAttempt > 0)
                    {
                        break;
                    }
                    // Waits two seconds before the single retry on the same route. Cancellation
                    // during the wait ends the call.
                    await Task.Delay(TimeSpan.FromSeconds(2), ct).ConfigureAwait(false);
                }
            }
        }

        // Reached after every route is exhausted. The last error seen is rethrown, or a generic
        // one if nothing was recorded.
        throw last ?? new InvalidOperationException("搭配分析线路暂时不可用。");
    }

    private static async Task<AnalysisOptionSet> AnalysisOptionsAsync(
        CloudBillingClient billing, AppSettings settings, CancellationToken ct)
    {
        // Returns the cached config while it is younger than two minutes. Otherwise the caller
        // joins the running fetch or starts one. Once the cache is stale, callers wait for the new
        // fetch instead of using the old value.
        Task<AnalysisOptionSet> flight;
        lock (ConfigGate)
        {
            if (_configValue is { } ready && DateTimeOffset.UtcNow - _configAt < ConfigTtl)
            {
                return ready;
            }
            if (_configFlight is not null)
            {
                flight = _configFlight;
            }
            else
            {
                // The shared fetch ignores any single caller's token, so one cancelled caller
                // cannot fail the others. Each caller applies its own token through WaitAsync
                // below.
                flight = billing.GetAnalysisOptionsAsync(CancellationToken.None);
                _configFlight = flight;
                // _configFlight is set before ContinueWith, so a fetch that has already finished,
                // and runs this continuation inline under the re-entrant lock, still matches. Only
                // a successful result is cached, and after a failure the next call starts a new
                // fetch.
                _ = flight.ContinueWith(completed =>
                {
                    lock (ConfigGate)
                    {
                        if (!ReferenceEquals(_configFlight, flight))
                        {
                            return;
                        }
                        _configFlight = null;
                        if (completed.Status != TaskStatus.RanToCompletion)
                        {
                            return;
                        }
                        _configValue = completed.Result;
                        _configAt = DateTimeOffset.UtcNow;
                    }
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }
        }

        // Every caller waiting on a failed fetch receives its exception. Cancelling the token
        // abandons only this caller's wait, not the fetch.
        return await flight.WaitAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Fisher–Yates shuffle in place, using the planner's seeded Random so that order is
    /// reproducible for a given seed.
    /// </summary>
    private static void Shuffle<T>(Random random, IList<T> list)
    {
        for (var index = list.Count - 1; index > 0; index--)
        {
            var other = random.Next(index + 1);
            (list[index], list[other]) = (list[other], list[index]);
        }
    }

    private static string JoinOrNone(IReadOnlyList<string> values) => values.Count == 0 ? "无" : string.Join("、", values);

    /// <summary>
    /// Required non-empty text fields for normal looks. trend_anchor also gets a separate list
    /// check in Validate.
    /// </summary>
    private static readonly string[] LookStringKeys =
    [
        "proportion", "material_contrast", "occasion", "scene", "pose", "hook", "why", "risk",
        "scene_en", "pose_en", "light_en", "camera_en",
        // 潮流锚点与记忆点字段
        "trend_anchor", "statement_piece", "shoe_story", "color_story",
    ];

    // 固定造型模式：只保留出图/运镜/文案真正用得到的字段
    private static readonly string[] PreserveLookStringKeys =
    [
        "scene", "pose", "hook", "why", "risk", "scene_en", "pose_en", "light_en", "camera_en",
    ];

    // 2026 OOTD 潮流锚点（schema 校验必須命中其一，避免模型自由发挥退回"基础款"）
    private static readonly string[] TrendAnchors =
    [
        "Y2K", "错鞋", "Wrong Shoe", "Sporty", "运动混搭", "可露丽", "巴恩", "高智感", "芭蕾", "复古运动", "雅丹",
    ];

    /// <summary>
    /// One library entry as read from the embedded JSON. Missing fields are empty strings, and
    /// Category groups entries into scene, hook, action and the other sections.
    /// </summary>
    private sealed record OotdEntry(string Id, string Category, string Name, string Desc, string Prompt);

    /// <summary>
    /// The library loaded once per process. Entries keep file order, and ById gives
    /// case-insensitive lookup by ID.
    /// </summary>
    private sealed class OotdLibrary
    {
        public required IReadOnlyList<OotdEntry> Entries { get; init; }
        public required IReadOnlyDictionary<string, OotdEntry> ById { get; init; }
        public required string CatalogText { get; init; }
        /// <summary>
        /// Recomputed on every access, in library order. That order decides which replacement
        /// EnsureMinDistinct picks first and the candidate order for formats with no scene or hook
        /// table.
        /// </summary>
        public List<string> Scenes => Entries.Where(e => e.Category == "scene").Select(e => e.Id).ToList();
        public List<string> Hooks => Entries.Where(e => e.Category == "hook").Select(e => e.Id).ToList();
    }
}

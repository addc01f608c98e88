using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class OotdVideoPlanner
{
    private static readonly Dictionary<string, Dictionary<int, string[]>> FormatShotPlans = new()
    {
        ["F01"] = new()
        {
            [10] = ["镜头1（0-10s）：一个固定镜位，人物对镜自拍，手机挡住脸；0-2s 侧身展示，2-5s 正面站定，5-7s 蹲下/提包，7-10s 转身回看；一镜到底，不切镜"],
            [15] = ["镜头1（0-15s）：一个固定镜位，人物对镜自拍，手机挡住脸；侧身→正面→撩发/扶腰→蹲下→转身回看，微动作连续，一镜到底，不切镜"],
            [30] = ["镜头1（0-30s）：一个固定镜位，人物对镜自拍，手机挡住脸；侧身→正面站定→撩发/扶腰→蹲下整理袜子→站起提包→转身回看，微动作连续，每隔 3-5 秒换一个 pose，一镜到底，不切镜"]
        },
        ["F02"] = new()
        {
            [10] =
            [
                "镜头1（0-1.2s）：背影入画钩子，镜头在背后跟拍，先给肩背/毛领，脚步已经在走，1.2s 硬切",
                "镜头2（1.2-2.8s）：同一条路线正面走近，镜头后退跟拍，脚步不停，2.8s 硬切",
                "镜头3（2.8-4.4s）：不改变方向侧身经过镜头，侧面平行跟拍，4.4s 硬切",
                "镜头4（4.4-6.0s）：继续沿同一方向走远，镜头拉开，不站定，6.0s 硬切",
                "镜头5（6.0-7.6s）：走动中抬手提包/整理领口，{DETAIL}自然入镜，动作不停，7.6s 硬切",
                "镜头6（7.6-10.0s）：台阶前转身回看，走上台阶后停半步（全片记忆点）"
            ],
            [15] =
            [
                "镜头1（0-1.2s）：细节钩子，只拍{DETAIL}，1.2s 硬切",
                "镜头2（1.2-3.0s）：正面走向镜头，脚步不停，3.0s 硬切",
                "镜头3（3.0-4.8s）：走着侧身经过镜头，带出侧面廓形，4.8s 硬切",
                "镜头4（4.8-6.6s）：继续背身走远，6.6s 硬切",
                "镜头5（6.6-8.4s）：{DETAIL_SHOT}，8.4s 硬切",
                "镜头6（8.4-10.2s）：走动或转身，带出衣摆/裤长/鞋，10.2s 硬切",
                "镜头7（10.2-12.0s）：第二机位中景，靠墙/停步，12.0s 硬切",
                "镜头8（12.0-13.5s）：上半身近景，整理衣领/袖口，13.5s 硬切",
                "镜头9（13.5-15.0s）：回看镜头/微笑/比耶收尾"
            ],
            [30] =
            [
                "镜头1（0-2.0s）：细节钩子，只拍{DETAIL}，2.0s 硬切",
                "镜头2（2.0-4.5s）：正面走向镜头，脚步不停，4.5s 硬切",
                "镜头3（4.5-7.0s）：走着侧身经过镜头，带出侧面廓形，7.0s 硬切",
                "镜头4（7.0-9.5s）：继续背身走远，9.5s 硬切",
                "镜头5（9.5-12.0s）：{DETAIL_SHOT}，12.0s 硬切",
                "镜头6（12.0-14.5s）：走动或转身，带出衣摆/裤长/鞋，14.5s 硬切",
                "镜头7（14.5-17.0s）：第二机位中景，靠墙/停步，17.0s 硬切",
                "镜头8（17.0-19.5s）：上半身近景，整理衣领/袖口，19.5s 硬切",
                "镜头9（19.5-22.0s）：侧面近景，展示面料/五金，22.0s 硬切",
                "镜头10（22.0-24.5s）：走动/上台阶，24.5s 硬切",
                "镜头11（24.5-27.0s）：第三机位全身，走进/走出画面，27.0s 硬切",
                "镜头12（27.0-30.0s）：回看镜头/微笑/比耶收尾"
            ]
        },
        ["F03"] = new()
        {
            [10] =
            [
                "镜头1（0-3.0s）：入画钩子，模特沿人行道从画面深处走进，身高先不到画面 1/3，走完两步到中景，3.0s 硬切",
                "镜头2（3.0-4.6s）：同一方向正面走来，镜头后退跟拍，脚步不停，4.6s 硬切",
                "镜头3（4.6-6.0s）：侧面平行跟拍经过镜头，不要站定，6.0s 硬切",
                "镜头4（6.0-7.2s）：继续沿人行道走远，镜头在背后跟拍，7.2s 硬切",
                "镜头5（7.2-8.4s）：台阶/路沿停半步转身，镜头绕到侧前方（全片记忆点），8.4s 硬切",
                "镜头6（8.4-10.0s）：回看镜头/走上台阶收尾"
            ],
            [15] =
            [
                "镜头1（0-1.5s）：细节钩子，只拍{DETAIL}，1.5s 硬切",
                "镜头2（1.5-3.2s）：正面走向镜头，脚步不停，3.2s 硬切",
                "镜头3（3.2-4.9s）：侧面走过镜头，4.9s 硬切",
                "镜头4（4.9-6.6s）：背身走远，6.6s 硬切",
                "镜头5（6.6-8.3s）：停步/转身/上台阶，8.3s 硬切",
                "镜头6（8.3-10.0s）：第二机位中景，靠墙/停步，10.0s 硬切",
                "镜头7（10.0-11.7s）：{DETAIL_SHOT}，11.7s 硬切",
                "镜头8（11.7-13.4s）：走动/转身，带出衣摆/裤长/鞋，13.4s 硬切",
                "镜头9（13.4-15.0s）：回头/看镜头/CTA 收尾"
            ],
            [30] =
            [
                "镜头1（0-2.0s）：细节钩子，只拍{DETAIL}，2.0s 硬切",
                "镜头2（2.0-4.5s）：正面走向镜头，脚步不停，4.5s 硬切",
                "镜头3（4.5-7.0s）：侧面走过镜头，7.0s 硬切",
                "镜头4（7.0-9.5s）：背身走远，9.5s 硬切",
                "镜头5（9.5-12.0s）：过马路/上台阶/走进店门，12.0s 硬切",
                "镜头6（12.0-14.5s）：第二机位中景，站定/靠墙，14.5s 硬切",
                "镜头7（14.5-17.0s）：上半身近景，整理衣领/袖口/头发，17.0s 硬切",
                "镜头8（17.0-19.5s）：走动/转身，带出衣摆/裤长/鞋，19.5s 硬切",
                "镜头9（19.5-22.0s）：侧面近景，展示面料/五金，22.0s 硬切",
                "镜头10（22.0-24.5s）：第三机位全身，走进/走出画面，24.5s 硬切",
                "镜头11（24.5-27.0s）：停下/回头/看镜头，27.0s 硬切",
                "镜头12（27.0-30.0s）：回看/微笑/CTA 收尾"
            ]
        },
        ["F04"] = new()
        {
            [10] =
            [
                "镜头1（0-2.5s）：场景 A 门框/转角外走进，人物先在画面深处，身高约占 1/3，2.5s 硬切",
                "镜头2（2.5-4.2s）：场景 A 正面走近，镜头后退跟拍，脚步不停，4.2s 硬切",
                "镜头3（4.2-5.6s）：场景 A 侧身平行跟拍经过镜头，5.6s 硬切",
                "镜头4（5.6-7.2s）：走进门框/转角，用遮挡完成 A→B 转场，脚步不停",
                "镜头5（7.2-8.6s）：场景 B 继续走/停步，镜头从侧前方跟拍，不站定摆拍，硬切",
                "镜头6（8.6-10.0s）：场景 B 回看收尾（全片记忆点）"
            ],
            [15] =
            [
                "镜头1（0-1.5s）：场景 A 细节钩子，只拍{DETAIL}，1.5s 硬切",
                "镜头2（1.5-3.2s）：场景 A 正面全身，人物快步走向镜头，3.2s 硬切",
                "镜头3（3.2-4.9s）：场景 A 走着侧身经过镜头，4.9s 硬切",
                "镜头4（4.9-6.6s）：场景 A 背身走远/走出画面，6.6s 硬切",
                "镜头5（6.6-8.3s）：硬切到场景 B，人物从门口/台阶/街角走进画面，8.3s 硬切",
                "镜头6（8.3-10.0s）：场景 B 中景，靠墙/坐下/停步，10.0s 硬切",
                "镜头7（10.0-11.7s）：场景 B {DETAIL_SHOT}，11.7s 硬切",
                "镜头8（11.7-13.4s）：场景 B 走动/转身，带出衣摆/裤长/鞋，13.4s 硬切",
                "镜头9（13.4-15.0s）：场景 B 近景/回看收尾"
            ],
            [30] =
            [
                "镜头1（0-2.0s）：场景 A 细节钩子，只拍{DETAIL}，2.0s 硬切",
                "镜头2（2.0-4.5s）：场景 A 正面全身，人物快步走向镜头，4.5s 硬切",
                "镜头3（4.5-7.0s）：场景 A 走着侧身经过镜头，7.0s 硬切",
                "镜头4（7.0-9.5s）：场景 A 背身走远，9.5s 硬切",
                "镜头5（9.5-12.0s）：场景 A 走动/转身，展示衣摆/裤长，12.0s 硬切",
                "镜头6（12.0-14.5s）：场景 A 中景/近景，整理衣领/袖口，14.5s 硬切",
                "镜头7（14.5-17.0s）：硬切到场景 B，人物从门口/台阶/街角走进画面，17.0s 硬切",
                "镜头8（17.0-19.5s）：场景 B 正面全身，人物走向镜头，19.5s 硬切",
                "镜头9（19.5-22.0s）：场景 B 走着侧身经过镜头，22.0s 硬切",
                "镜头10（22.0-24.5s）：场景 B 背身走远，24.5s 硬切",
                "镜头11（24.5-27.0s）：场景 B 上半身近景，整理衣领/袖口，27.0s 硬切",
                "镜头12（27.0-30.0s）：场景 B 走动/回头/CTA 收尾"
            ]
        },
        // F13 一镜到底行走展示：机位固定，同一动作线走到底，不切镜、不换场景。
        ["F13"] = new()
        {
            [10] =
            [
                "镜头1（0-10s）：一镜到底，机位固定不跟随；0.0-1.0s 中近景站定，双手插兜，呼吸/眨眼，重心在右脚；1.0-2.0s 左手从口袋抽出抬到帽檐/领口整理，目光从镜头移向侧前方；2.0-3.0s 右脚后撤半步，重心后移，人物自己后退到全身，机位不动；3.0-4.0s 双脚并拢站定，双手自然下垂/提包，肩线放松；4.0-5.5s 重心移到左脚，身体开始向右转 45°，右手随身体自然摆动；5.5-7.0s 继续转到 90° 侧，左脚跟抬起，头部保持看向前方；7.0-8.0s 继续转到背面，双手在身前扶包带，展示背面结构；8.0-9.0s 从背面转回 3/4 侧，右脚先动，头发/衣摆随惯性；9.0-10.0s 回正面停步，双手整理领口/换肩提包，眼神看镜头侧方；全程连续，不跳步、不瞬移、不甩镜、不切镜、不换场景"
            ]
        }
    };

    private const string MirrorSelfieClause = "全片只能通过镜面拍摄：画面里是模特在镜中的反射，手机必须在模特手里（挡住脸或举在胸前），手机和手臂清晰可见；不要第三人称机位，不要在前景站一个手里没有手机的人，不要出现第二个身体或第二个人。";

    // 10 秒视频的编排库：每种格式几套连续动作线 + 镜头表。
    private static readonly Dictionary<string, Choreography[]> Choreographies = new()
    {
        ["F02"] =
        [
            new("F02-walk",
                "模特从画面深处快步走来 → 经过镜头时侧身 → 继续沿同一方向走远 → 在台阶前转身回看 → 走上台阶离开。机位：背后跟拍 → 正面后退跟拍 → 侧面平行跟拍 → 拉开 → 低角度拍上台阶。全程不要站定。",
                [
                    "镜头1（0-1.2s）：背影入画钩子，镜头在背后跟拍，先给肩背/毛领，脚步已经在走，1.2s 硬切",
                    "镜头2（1.2-2.8s）：同一条路线正面走近，镜头后退跟拍，脚步不停，2.8s 硬切",
                    "镜头3（2.8-4.4s）：不改变方向侧身经过镜头，侧面平行跟拍，4.4s 硬切",
                    "镜头4（4.4-6.0s）：继续沿同一方向走远，镜头拉开，不站定，6.0s 硬切",
                    "镜头5（6.0-7.6s）：走动中抬手提包/整理领口，{DETAIL}自然入镜，动作不停，7.6s 硬切",
                    "镜头6（7.6-10.0s）：台阶前转身回看，走上台阶后停半步（全片记忆点）"
                ]),
            new("F02-stand",
                "模特先站在画面里整理领口 → 迈出第一步 → 走向镜头 → 侧身经过 → 走远 → 台阶前转身回看。机位：中景固定 → 后退跟拍 → 侧面平行 → 拉开 → 低角度。",
                [
                    "镜头1（0-1.2s）：正面站定钩子，模特抬手整理领口/拉链，中景，1.2s 硬切",
                    "镜头2（1.2-2.8s）：从站定到起步，迈出第一步走向镜头，镜头后退跟拍，2.8s 硬切",
                    "镜头3（2.8-4.4s）：保持方向侧身经过镜头，侧面平行跟拍，4.4s 硬切",
                    "镜头4（4.4-6.0s）：继续走远，镜头拉开，6.0s 硬切",
                    "镜头5（6.0-7.6s）：走动中提包/拨发，动作不停，7.6s 硬切",
                    "镜头6（7.6-10.0s）：台阶前转身回看，走上台阶后停半步（全片记忆点）"
                ]),
            new("F02-prop",
                "模特拎包入画 → 提着包走向镜头 → 侧身经过 → 停下半步换肩 → 继续走 → 转身回看。机位：跟手 → 后退跟拍 → 侧面平行 → 绕到侧前方 → 拉开 → 低角度。",
                [
                    "镜头1（0-1.2s）：手部/包钩子，模特拎包入画，镜头跟手，1.2s 硬切",
                    "镜头2（1.2-2.8s）：提包走向镜头，脚步不停，2.8s 硬切",
                    "镜头3（2.8-4.4s）：侧身经过，包在身前/身侧，4.4s 硬切",
                    "镜头4（4.4-6.0s）：停下半步换肩提包，镜头绕到侧前方，6.0s 硬切",
                    "镜头5（6.0-7.6s）：继续走，包自然入镜，7.6s 硬切",
                    "镜头6（7.6-10.0s）：转身回看（全片记忆点）"
                ]),
            new("F02-selfie",
                "模特走进画面，举起手机点一下屏幕开始拍摄，随后把手机放低到胸前，开始走拍展示 → 侧身 → 走远 → 转身回看。机位：先固定，再后退跟拍。手机入镜是开场的一部分，不是道具。",
                [
                    "镜头1（0-1.2s）：模特走进画面，举起手机点一下屏幕开始拍摄，1.2s 硬切",
                    "镜头2（1.2-2.8s）：手机放低到胸前，迈步走向镜头，2.8s 硬切",
                    "镜头3（2.8-4.4s）：侧身经过镜头，手机还在手里，4.4s 硬切",
                    "镜头4（4.4-6.0s）：继续走远，镜头拉开，6.0s 硬切",
                    "镜头5（6.0-7.6s）：走动中提包/拨发，7.6s 硬切",
                    "镜头6（7.6-10.0s）：转身回看（全片记忆点）"
                ]),
            new("F02-close",
                "开头模特离镜头很近（上半身），后退两步到全身，然后开始展示 → 侧身 → 走远 → 回看。机位：开头固定近景，模特后退时镜头不动。",
                [
                    "镜头1（0-1.2s）：上半身近景，模特离镜头很近，直视镜头，1.2s 硬切",
                    "镜头2（1.2-2.8s）：模特后退两步到全身，镜头固定不动，2.8s 硬切",
                    "镜头3（2.8-4.4s）：侧身展示廓形，4.4s 硬切",
                    "镜头4（4.4-6.0s）：背身走远，6.0s 硬切",
                    "镜头5（6.0-7.6s）：转身回看，7.6s 硬切",
                    "镜头6（7.6-10.0s）：走近镜头/微笑收尾（全片记忆点）"
                ]),
            new("F02-retreat",
                "模特背对镜头站定 → 后退两步 → 转身 → 正面走向镜头 → 侧身经过 → 走远 → 回看。机位：背后固定 → 转身后后退跟拍 → 侧面平行 → 背后。转身处可加 0.5 秒慢动作。",
                [
                    "镜头1（0-1.2s）：背对镜头站定，背影钩子，1.2s 硬切",
                    "镜头2（1.2-2.8s）：后退两步，镜头固定不动，2.8s 硬切",
                    "镜头3（2.8-4.4s）：转身正面走向镜头，转身处 0.5 倍慢动作，4.4s 硬切",
                    "镜头4（4.4-6.0s）：走近并侧身经过镜头，6.0s 硬切",
                    "镜头5（6.0-7.6s）：背身走远，7.6s 硬切",
                    "镜头6（7.6-10.0s）：转身回看（全片记忆点）"
                ])
        ],
        ["F03"] =
        [
            new("F03-walk",
                "模特从街角入画 → 正面走近 → 侧身经过镜头 → 继续沿人行道走远 → 在台阶/路沿停半步转身 → 回看镜头收尾。机位：正面后退跟拍 → 侧面平行 → 背后跟拍 → 停步时绕到侧前方。",
                [
                    "镜头1（0-1.5s）：入画钩子，模特沿人行道走进画面，{DETAIL}先入镜，1.5s 硬切",
                    "镜头2（1.5-3.0s）：同一方向正面走来，镜头后退跟拍，脚步不停，3.0s 硬切",
                    "镜头3（3.0-4.5s）：侧面平行跟拍经过镜头，不要站定，4.5s 硬切",
                    "镜头4（4.5-6.0s）：继续沿人行道走远，镜头在背后跟拍，6.0s 硬切",
                    "镜头5（6.0-7.5s）：台阶/路沿停半步转身，镜头绕到侧前方（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：回看镜头/走上台阶收尾"
                ]),
            new("F03-cross",
                "模特站在路沿看车流 → 迈步过马路走向镜头 → 侧身经过 → 沿人行道走远 → 街角停半步转身 → 回看。机位：侧前方固定 → 后退跟拍 → 平行 → 背后 → 绕侧前。",
                [
                    "镜头1（0-1.5s）：路沿侧身钩子，模特站在斑马线边看车流，1.5s 硬切",
                    "镜头2（1.5-3.0s）：迈步过马路走向镜头，镜头后退跟拍，3.0s 硬切",
                    "镜头3（3.0-4.5s）：走到镜头前侧身经过，平行跟拍，4.5s 硬切",
                    "镜头4（4.5-6.0s）：继续沿人行道走远，背后跟拍，6.0s 硬切",
                    "镜头5（6.0-7.5s）：街角停半步转身（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：回看/继续走收尾"
                ]),
            new("F03-stop",
                "模特靠在橱窗边 → 离开橱窗走向镜头 → 侧身经过 → 在下一个橱窗前停半步 → 转身继续走 → 走远回看。机位：中景固定 → 后退跟拍 → 平行 → 侧前方 → 背后。",
                [
                    "镜头1（0-1.5s）：店门口站定钩子，模特靠在橱窗边，1.5s 硬切",
                    "镜头2（1.5-3.0s）：离开橱窗走向镜头，3.0s 硬切",
                    "镜头3（3.0-4.5s）：侧身经过镜头，4.5s 硬切",
                    "镜头4（4.5-6.0s）：在下一个橱窗前停半步看窗，6.0s 硬切",
                    "镜头5（6.0-7.5s）：转身继续走（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：走远/回看收尾"
                ]),
            new("F03-selfie",
                "模特走进画面，举起手机点一下屏幕开始拍摄，随后把手机放低，开始沿人行道走拍 → 侧身 → 走远 → 转身回看。机位：先固定，再后退跟拍。",
                [
                    "镜头1（0-1.5s）：模特走进画面，举起手机点屏幕开始拍摄，1.5s 硬切",
                    "镜头2（1.5-3.0s）：手机放低，正面走来，3.0s 硬切",
                    "镜头3（3.0-4.5s）：侧身经过镜头，4.5s 硬切",
                    "镜头4（4.5-6.0s）：继续走远，6.0s 硬切",
                    "镜头5（6.0-7.5s）：街角停半步转身（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：回看/走远收尾"
                ]),
            new("F03-close",
                "开头模特离镜头很近（上半身），后退两步到全身，再沿人行道走拍 → 侧身 → 走远 → 回看。机位：开头固定近景，模特后退时镜头不动。",
                [
                    "镜头1（0-1.5s）：上半身近景，模特离镜头很近，1.5s 硬切",
                    "镜头2（1.5-3.0s）：后退两步到全身，镜头固定，3.0s 硬切",
                    "镜头3（3.0-4.5s）：侧身经过镜头，4.5s 硬切",
                    "镜头4（4.5-6.0s）：背身走远，6.0s 硬切",
                    "镜头5（6.0-7.5s）：街角转身回看（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：走近/微笑收尾"
                ]),
            new("F03-fixed",
                "固定机位：模特从画面左侧走进，站定展示 → 侧身 → 背身 → 从右侧走出。机位全程不动。",
                [
                    "镜头1（0-1.5s）：模特从画面左侧走进，1.5s 硬切",
                    "镜头2（1.5-3.0s）：走到画面中间站定，3.0s 硬切",
                    "镜头3（3.0-4.5s）：侧身展示廓形，4.5s 硬切",
                    "镜头4（4.5-6.0s）：背身展示背面结构，6.0s 硬切",
                    "镜头5（6.0-7.5s）：转身回看（全片记忆点），7.5s 硬切",
                    "镜头6（7.5-10.0s）：走到画面右侧边缘停半步，侧身看镜头收尾"
                ]),
            new("F03-lens",
                "焦段组合：远景街道 → 中景走近 → 近景上半身 → 中景侧身 → 远景走远 → 近景回看。机位在远/中/近之间切换，不是同一距离拍到底。",
                [
                    "镜头1（0-1.5s）：远景，模特沿街道入画，1.5s 硬切",
                    "镜头2（1.5-3.0s）：中景，正面走近，3.0s 硬切",
                    "镜头3（3.0-4.5s）：近景上半身，直视镜头，4.5s 硬切",
                    "镜头4（4.5-6.0s）：中景侧身经过，6.0s 硬切",
                    "镜头5（6.0-7.5s）：远景走远，7.5s 硬切",
                    "镜头6（7.5-10.0s）：近景回看（全片记忆点）"
                ]),
            new("F03-retreat",
                "模特背对镜头站定 → 后退两步 → 转身 → 正面走向镜头 → 侧身经过 → 走远 → 回看。机位：背后固定 → 转身后后退跟拍 → 侧面平行 → 背后。转身处可加 0.5 秒慢动作。",
                [
                    "镜头1（0-1.5s）：背对镜头站定，背影钩子，1.5s 硬切",
                    "镜头2（1.5-3.0s）：后退两步，镜头固定不动，3.0s 硬切",
                    "镜头3（3.0-4.5s）：转身正面走向镜头，转身处 0.5 倍慢动作，4.5s 硬切",
                    "镜头4（4.5-6.0s）：走近并侧身经过镜头，6.0s 硬切",
                    "镜头5（6.0-7.5s）：背身走远，7.5s 硬切",
                    "镜头6（7.5-10.0s）：转身回看（全片记忆点）"
                ]),
            new("F03-backturn",
                "模特背对镜头沿人行道走 → 在街角转身 → 正面走回镜头 → 侧身经过 → 走远 → 回看。机位：背后跟拍 → 转身后正面后退跟拍 → 侧面平行。转身处可加 0.5 秒慢动作。",
                [
                    "镜头1（0-1.5s）：背后跟拍，模特沿人行道走，1.5s 硬切",
                    "镜头2（1.5-3.0s）：继续走，镜头跟在背后，3.0s 硬切",
                    "镜头3（3.0-4.5s）：街角转身，转身处 0.5 倍慢动作，4.5s 硬切",
                    "镜头4（4.5-6.0s）：正面走回镜头，镜头后退跟拍，6.0s 硬切",
                    "镜头5（6.0-7.5s）：侧身经过镜头，7.5s 硬切",
                    "镜头6（7.5-10.0s）：走远/回看收尾（全片记忆点）"
                ])
        ],
        ["F04"] =
        [
            new("F04-walk",
                "模特在场景 A 从建筑里走出 → 正面走近 → 侧身经过 → 走进门框/转角（用遮挡完成转场）→ 在场景 B 继续走 → 停步回看。A→B 是一次真实步行穿越，不是硬切。机位：A 正面跟拍 → A 侧面平行 → 跟进门框 → B 侧前方 → 停步正面。",
                [
                    "镜头1（0-1.5s）：场景 A 入画钩子，模特从建筑里走出，{DETAIL}先入镜，1.5s 硬切",
                    "镜头2（1.5-3.5s）：场景 A 正面走近，镜头后退跟拍，脚步不停，3.5s 硬切",
                    "镜头3（3.5-5.0s）：场景 A 侧身平行跟拍经过镜头，5.0s 硬切",
                    "镜头4（5.0-7.0s）：走进门框/转角，用遮挡完成 A→B 转场，脚步不停",
                    "镜头5（7.0-8.5s）：场景 B 继续走/停步，镜头从侧前方跟拍，不站定摆拍，硬切",
                    "镜头6（8.5-10.0s）：场景 B 回看收尾（全片记忆点）"
                ]),
            new("F04-door",
                "模特从室内推门出来 → 走下台阶走向镜头 → 侧身经过 → 走过门框/转角进入街景（遮挡转场）→ 在街景继续走 → 回看。机位：室内中景 → 后退跟拍 → 平行 → 跟出门框 → 侧前方。",
                [
                    "镜头1（0-1.5s）：室内门口钩子，模特推门出来，门框占画面一侧，1.5s 硬切",
                    "镜头2（1.5-3.5s）：走下台阶走向镜头，3.5s 硬切",
                    "镜头3（3.5-5.0s）：侧身经过镜头，5.0s 硬切",
                    "镜头4（5.0-7.0s）：走过门框/转角进入街景（遮挡转场），脚步不停",
                    "镜头5（7.0-8.5s）：街景继续走/停步，8.5s 硬切",
                    "镜头6（8.5-10.0s）：回看收尾（全片记忆点）"
                ]),
            new("F04-cafe",
                "模特在咖啡店外摆放下杯子起身 → 离开桌子走向镜头 → 侧身经过 → 走进店内/门框（遮挡转场）→ 店内继续走 → 回看。机位：中景固定 → 后退跟拍 → 平行 → 跟进门框 → 侧前方。",
                [
                    "镜头1（0-1.5s）：咖啡店外摆钩子，模特放下咖啡杯起身，1.5s 硬切",
                    "镜头2（1.5-3.5s）：离开桌子走向镜头，3.5s 硬切",
                    "镜头3（3.5-5.0s）：侧身经过镜头，5.0s 硬切",
                    "镜头4（5.0-7.0s）：走进店内/门框（遮挡转场），脚步不停",
                    "镜头5（7.0-8.5s）：店内继续走/停步，8.5s 硬切",
                    "镜头6（8.5-10.0s）：回看收尾（全片记忆点）"
                ])
        ],
        ["F13"] =
        [
            new("F13-fixed",
                "她站在同一位置不离开画面，一镜到底：中近景站定整理帽檐/领口 → 自己后退到全身 → 重心转移后原地转 3/4 侧 → 继续转 90° 侧/背 → 转回正面停步整理衣领/换肩提包；每一步都写清起势、过程和落点。机位固定，不切镜、不换场景，靠连续动作撑节奏。",
                [
                    "镜头1（0-10s）：一镜到底，机位固定不跟随；0.0-1.0s 中近景站定，双手插兜，呼吸/眨眼，重心在右脚；1.0-2.0s 左手从口袋抽出抬到帽檐/领口整理，目光从镜头移向侧前方；2.0-3.0s 右脚后撤半步，重心后移，人物自己后退到全身，机位不动；3.0-4.0s 双脚并拢站定，双手自然下垂/提包，肩线放松；4.0-5.5s 重心移到左脚，身体开始向右转 45°，右手随身体自然摆动；5.5-7.0s 继续转到 90° 侧，左脚跟抬起，头部保持看向前方；7.0-8.0s 继续转到背面，双手在身前扶包带，展示背面结构；8.0-9.0s 从背面转回 3/4 侧，右脚先动，头发/衣摆随惯性；9.0-10.0s 回正面停步，双手整理领口/换肩提包，眼神看镜头侧方；全程连续，不跳步、不瞬移、不甩镜、不切镜、不换场景"
                ])
        ]
    };

    // 结尾库：收尾动作 + 最后一帧描述。
    private static readonly Ending[] Endings =
    [
        new("E01", "停半步回看镜头，头发和衣摆还在动", "最后一帧停在半身/中景，回头看镜头 0.5 秒"),
        new("E02", "继续走远，不回头", "最后一帧人物继续走远，身体过半出画，仍能看到人物和搭配"),
        new("E03", "抬手用手掌或前臂遮住镜头", "最后一帧手掌/前臂遮住画面，画面变暗结束"),
        new("E04", "把包或外套抬到镜头前遮住画面", "最后一帧包/外套遮住画面，人物仍在一侧"),
        new("E05", "停步整理衣领或换肩提包", "最后一帧停步整理衣领/包，人物仍完整在画面里"),
        new("E06", "转身背对镜头走远", "最后一帧背对镜头走远，仍能看到背面和搭配"),
        new("E07", "推门走进来或拉门离开，手扶一下门", "最后一帧人物在门口停半步，手还扶着门"),
        new("E08", "坐下再起身，顺手压一下外套下摆", "最后一帧人物刚从座位起身，身体完整在画面里"),
        new("E09", "蹲下系鞋带或整理袜口，再站起来", "最后一帧人物站起来，低头看一眼鞋"),
        new("E10", "抬手戴上帽子或摘下帽子，压一下帽檐", "最后一帧手停在帽檐，人物看向前方"),
        new("E11", "端起咖啡喝一口，再把杯子放下", "最后一帧杯子离开嘴边，人物看向前方"),
        new("E12", "低头看手机再收起，抬起头", "最后一帧手机放回包里，人物抬头"),
        new("E13", "拉开车门坐进去或关上车门", "最后一帧车门关上或人物坐进车里"),
        new("E14", "撑开伞或收伞，甩一下伞面", "最后一帧伞面收拢，人物站在伞下或身侧"),
        new("E15", "风把衣摆吹起来，抬手按住", "最后一帧手按住衣摆，头发还在动"),
        new("E16", "拉上或拉开外套拉链，拍一下门襟", "最后一帧手停在拉链头，衣服整理好")
    ];

    private const string SystemPrompt =
        "你是短视频编导。只输出一段可直接提交给 Seedance 2.5 的中文图生视频提示词，不要 markdown、不要解释、不要分点标题。\r\n" +
        "\r\n" +
        "硬规则：\r\n" +
        "1. 参考图 1 是本次最终造型：人物、SKU、下装、鞋、包、场景、光线都以参考图为准。不要换人、不要换装、不要改变 SKU 结构（领口/图案/纽扣/贴袋/袖口/下摆/版型）。商品图可能包含同一件衣服的正面/背面/细节；背面镜头必须保留用户消息给出的背面结构，不能只画正面或把背面画成纯色。\r\n" +
        "2. 只写动作、镜头、景别、光线、节奏；不要重复描述 SKU 的颜色/图案/领口/纽扣，避免模型重画。\r\n" +
        "3. 品牌标以商品图为准：商品图有 logo/字母/徽章就 1:1 保留（位置、大小、颜色不变）；商品图没有就一个都不许加，绝不发明 Nike/Adidas 等标志。非商品配件（帽子/包/鞋）商品图里没有的，保持纯色无标。\r\n" +
        "4. 镜数以用户消息的镜头表为准（可能是 1 镜、3 镜、5 镜、6 镜、7 镜、9 镜），必须逐镜照写：镜头编号、起止时间、景别变化、硬切位置都不能改；不得合并、增删、换顺序，严禁一镜到底（F01 对镜格式除外）。\r\n" +
        "5. 场景只用用户消息 [场景] 条目和参考图 1 的空间。F04 允许两个邻近场景；其余格式不能换场景，不能新增第二个场景或第二个人。\r\n" +
        "6. 景别必须变化：全身→中景→上半身近景→中景→近景/侧面；不能所有镜头同一景别。\r\n" +
        "7. 第 1 镜必须按用户消息 [钩子] 条目执行；不能自己换成站着微笑或空镜。\r\n" +
        "8. 动作从用户消息 [动作] 条目分配到各镜；每镜 1-2 个微动作，不要发明无关动作，不要长时间定格。\r\n" +
        "9. 0 台词，只有环境音/BGM；手机手持、自然光、轻微晃动、偏心构图、真实皮肤纹理；不要广告片、影棚光、字幕/画面文字、额外人物。慢动作只在【速度编排】指定的记忆点镜头使用，其他镜头按正常步速。\r\n" +
        "10. 音频：请为这个画面生成一条合适的 BGM——120–128 BPM、轻快有律动、无人声、无歌词、0 秒进入、结尾自然收束；不要松弛/慵懒/慢拍；音量中等，不盖过环境声；不要静音、不要只有环境底噪。\r\n" +
        "11. 近景/细节镜头必须拍 SKU 本身：SKU 是上装/外套/连衣裙时，只拍领口/门襟/拉链/纽扣/袖口/下摆/图案/面料，不能把裤腿、鞋、包当近景主角；SKU 是下装/鞋/包时同理换成对应部位。第一镜如果拍下半身/鞋，必须同时是 SKU 的下装/鞋。\r\n" +
        "12. 节奏按镜头表：每个镜头 1.5-2.5 秒（F01 对镜除外），动作按正常或略快步速完成，不要慢走、慢转身、慢抬手；硬切必须落在镜头表标注的秒数，误差不超过 0.2 秒；切点放在走步、转身、停步、抬手等动作节点上，不要平均切、不要拖到最后才切。\r\n" +
        "13. F01 必须是对镜自拍：全片只通过镜面反射呈现，手机始终在模特手里（挡脸或举在胸前）且清晰可见；禁止第三人称机位、前景站人、第二个人或第二个身体；开场钩子也必须在同一镜面里完成。\r\n" +
        "14. 连贯性：所有镜头是**同一个连续动作**的片段，保持行进方向、位置和动作势能连续；切点落在走步、转身、抬手这些动作中间，不要每镜回到站定摆拍，不要“站定→展示→再站定”。\r\n" +
        "15. 转场：优先用环境遮挡（柱子/门框/电梯门/衣摆/手经过镜头）、跟随运镜、match cut 完成；硬切必须卡在动作上，禁止平均切、禁止为了切而切。\r\n" +
        "16. 记忆点：全片至少一个自然的高光动作（回头甩发/转身/甩外套/提包换肩/走上台阶），放在 60-70% 处；不要用商品图式的袖口/拉链微距特写当记忆点。\r\n" +
        "17. 慢动作是表达工具，不是默认速度：只有【速度编排】指定的记忆点镜头允许 0.5 倍慢动作（发丝/衣摆/面料），最多一次且不超过 1.2 秒；其他镜头必须正常或略快步速。";

    public async static Task<string> BuildPromptAsync(
        JsonObject recipe,
        int lookIndex,
        int seconds,
        string lookImagePath,
        Action<string>? log,
        CancellationToken cancellationToken,
        // 音乐节拍切点：beatCuts.Count = Shot 数 - 1。
        IReadOnlyList<double>? beatCuts = null)
    {
        if (recipe["looks"] is not JsonArray looks || lookIndex < 1 || lookIndex > looks.Count)
        {
            throw new InvalidOperationException("搭配方案里没有这一套。");
        }

        if (looks[lookIndex - 1] is not JsonObject look)
        {
            throw new InvalidOperationException("这套搭配的数据不完整。");
        }

        if (!File.Exists(lookImagePath))
        {
            throw new InvalidOperationException("找不到这套的场景图。");
        }

        JsonObject? plan = look["video_plan"] as JsonObject;
        string formatId = plan is null ? "F02" : Text(plan, "format_id");
        if (string.IsNullOrWhiteSpace(formatId) || !FormatShotPlans.ContainsKey(formatId))
        {
            formatId = "F02";
        }
        // F13 只服务 10 秒行走展示；其他时长回退到 F02。
        if (string.Equals(formatId, "F13", StringComparison.Ordinal) && seconds != 10)
        {
            formatId = "F02";
        }
        bool fixedScene = recipe["fixed_scene"]?.GetValue<bool>() ?? false;
        string sceneId = plan is null ? "" : Text(plan, "scene_id");
        if (fixedScene)
        {
            sceneId = "S00";
        }

        string persona = Text(look, "persona");
        Choreography? choreography = seconds == 10
            ? PickChoreography(formatId, lookIndex, sceneId, persona, Text(look, "pose"))
            : null;
        log?.Invoke($"OOTD 编排：{choreography?.Id ?? "default-15/30"}（{formatId} / {sceneId}）");
        string[] shots = choreography?.Shots ?? ShotPlanFor(formatId, seconds);
        if (fixedScene)
        {
            shots = shots.Select(SanitizeFixedSceneShot).ToArray();
        }

        // 首镜时长必须足够交代这套：F03 至少 3 秒，F04 至少 2.5 秒；F02 近景/自拍/背身开场至少 2 秒。
        if ((formatId == "F03" || formatId == "F04") && shots.Length > 1)
        {
            shots = RetimeFirstShot(shots, formatId == "F03" ? 3.0 : 2.5);
        }
        else if (NeedsLongOpening(formatId, choreography?.Id) && shots.Length > 1)
        {
            shots = RetimeFirstShot(shots, 2.0);
        }

        Ending ending = PickEndingWithVariety(recipe, lookIndex, seconds, formatId, sceneId, Text(look, "pose"), choreography?.Id);

        // 把最后一镜压到 1.5-1.8s 的硬帽子，再把收尾动作写进最后一镜。
        if (formatId != "F01" && shots.Length > 1)
        {
            shots = RetimeLastShot(shots);

            // 只有 E01 结尾需要回看镜头；其他收尾把回头/回看改写掉，避免和结尾动作冲突。
            if (ending.Id != "E01")
            {
                shots = shots.Select(NeutralizeLookback).ToArray();
            }

            shots = ApplyEnding(shots, ending);
        }

        // 音乐节拍切点：切点数等于镜头数减一时，把硬切对齐到节拍。
        if (beatCuts is { Count: > 0 } && beatCuts.Count == shots.Length - 1)
        {
            shots = ApplyBeatCuts(shots, beatCuts, seconds);
            log?.Invoke("OOTD 切点：按音乐节拍 " + string.Join(" / ", beatCuts.Select(t => t.ToString("0.00"))) + "s");
        }

        log?.Invoke($"OOTD 结尾：{ending.Id}（{ending.Action}）");

        // 连续动作线：按格式给出“连贯动作 + 机位”，让生成模型有一条线可以跟住。
        // 固定场景改成参考图空间里的连续动作。
        string masterAction = fixedScene ? FixedSceneMaster(formatId) : (choreography?.Master ?? ContinuousActionFor(formatId, sceneId));

        if (ending.Id != "E01")
        {
            masterAction = NeutralizeLookback(masterAction);
        }
        // 结尾也写进连续动作线：最后一段只做收尾动作。
        if (formatId != "F01")
        {
            string word = shots.Length == 1 ? "1" : "1.5";
            masterAction += $" 最后 {word} 秒只做这一件事：{ending.Action}；" +
                            "前面的动作线里如果写了别的收尾，以这句为准，不要连续做两个收尾动作。";
            if (ending.Id is "E03" or "E04")
            {
                masterAction += " 遮镜头这一镜保持正常速度，不要慢动作。";
            }
        }

        // system 放角色、流程和硬边界；user 放事实包和输出规则。
        var sku = recipe["sku"] as JsonObject;
        string category = Text(sku, "category");
        string backStructure = Text(sku, "back_structure");
        string effectiveHook = EffectiveHookFor(choreography?.Id, plan is null ? "" : Text(plan, "hook_id"), formatId);
        string userText = BuildUserText(look, seconds, lookIndex, formatId, shots, category, backStructure, masterAction, effectiveHook, fixedScene);

        // 缩到 1280px 再交给模型看场景图。
        string lookImageForModel = ImageCompressor.PrepareForAnalysis(
            lookImagePath,
            Path.Combine(Path.GetDirectoryName(lookImagePath)!, "analysis", $"look-{lookIndex}-{seconds}s"),
            message => log?.Invoke(message),
            1280);
        var media = new List<AnalysisMedia>
        {
            AnalysisMedia.Image(lookImageForModel, "@Image1 本次最终造型（场景图）")
        };

        string raw = await OotdPlanner.AuthorPromptAsync(
            SystemPrompt,
            userText,
            media,
            message => log?.Invoke(message),
            cancellationToken).ConfigureAwait(false);

        string prompt = StripFence(raw);
        // 非 E01 结尾先把回头/回眸/回看中性化，再校验。
        if (ending.Id != "E01")
        {
            prompt = NeutralizeLookback(prompt);
        }

        bool highlightIsLast = seconds == 10 && LastShotIsHighlight(shots) && ending.Id != "E03" && ending.Id != "E04";
        List<string> errors = Validate(prompt, seconds, formatId);
        errors.AddRange(CoverageFailures(prompt, look, category, effectiveHook));
        if (formatId != "F01")
        {
            errors.AddRange(EndingFailures(prompt, ending, highlightIsLast));
        }

        for (int attempt = 0; attempt < 2 && errors.Count > 0; attempt++)
        {
            string repair = "上一次输出没通过校验：\n"
                            + string.Join('\n', errors.Select(error => "- " + error))
                            + "\n请严格按基础库的镜头表/场景/钩子/动作修正，重新输出完整提示词（不要 markdown，不要解释）。\n上一次：\n" + prompt;
            raw = await OotdPlanner.AuthorPromptAsync(
                SystemPrompt,
                repair,
                media,
                message => log?.Invoke(message),
                cancellationToken).ConfigureAwait(false);
            prompt = StripFence(raw);
            if (ending.Id != "E01")
            {
                prompt = NeutralizeLookback(prompt);
            }
            errors = Validate(prompt, seconds, formatId);
            errors.AddRange(CoverageFailures(prompt, look, category, effectiveHook));
            if (formatId != "F01")
            {
                errors.AddRange(EndingFailures(prompt, ending, highlightIsLast));
            }
        }

        if (errors.Count > 0)
        {
            throw new InvalidOperationException("视频提示词未通过校验：" + string.Join("；", errors));
        }

        // 去掉会让生成器放慢节奏的词。
        prompt = prompt.Replace("最后定格在", "最后自然停在")
                       .Replace("定格在", "自然停在")
                       .Replace("定格", "自然停住")
                       .Replace("缓缓", "")
                       .Replace("慢慢", "")
                       .Replace("轻轻", "")
                       // “松弛/慢镜头”会把音乐和动作往慢节奏上带。
                       .Replace("慢镜头", "")
                       .Replace("松弛", "轻快");

        // 提示词面向生成器，去掉钩子的内部代号。
        prompt = System.Text.RegularExpressions.Regex.Replace(prompt, @"H\d{2}\s*", "");

        // 主动作家族里的第一个动作：提示词里还没有它的写法时补上。
        if (plan is not null)
        {
            var actions = (plan["actions"] as JsonArray)?
                .Select(item => item?.GetValue<string>() ?? "")
                .Where(text => text.Length > 0)
                .ToList() ?? new List<string>();
            string primaryFamily = actions.Select(OotdPlanner.ActionFamilyOf).FirstOrDefault(family => family.Length > 0) ?? "";
            string? corrected = actions.FirstOrDefault(action => action != "A04" && OotdPlanner.ActionFamilyOf(action) == primaryFamily);
            if (corrected != null)
            {
                void Fix(string id, string label)
                {
                    string text = OotdPlanner.PromptOf(id);
                    if (text.Length == 0)
                    {
                        return;
                    }
                    string anchor = text.Length > 8 ? text[..8] : text;
                    if (!prompt.Contains(anchor, StringComparison.Ordinal))
                    {
                        prompt += $"\n\n【{label}写法】{text}";
                    }
                }
                Fix(corrected, "");
            }
        }

        // 对镜自拍：只允许镜面视角。
        if (formatId == "F01")
        {
            prompt += "\n\n【对镜自拍硬约束】" + MirrorSelfieClause;
        }

        // 机位写进生成规则；F13 固定定点。
        string sceneForRules = sceneId;
        prompt += "\n\n【机位】" + (formatId == "F13"
            ? "街头定点：手机固定在同一机位（支架/桌面或摄影师站位不动），全身构图稳定；不要跟拍、不要走位、不要换机位。"
            : CaptureClauseFor(sceneForRules));

        // 景别：不要微距特写。
        prompt += "\n\n【景别】禁止面料/拉链/袖口/毛领/五金/鞋底微距；" +
                  "近景只能是上半身或脸。";

        // 首帧/末帧约束：给长动作一个开头和结尾的锚点。
        prompt += "\n\n【首帧】" + OpeningClauseFor(formatId, seconds, lookIndex, sceneForRules, choreography?.Id);
        prompt += "\n\n【末帧】" + EndingClauseFor(formatId, seconds, lookIndex, sceneForRules, choreography?.Id, ending);
        prompt += "\n\n【连续动作】" + masterAction;
        if (shots.Length == 1)
        {
            prompt += "\n\n【一镜到底】单镜头完成，全程不切镜、不甩镜；人物动作按【连续动作】的时间节点执行，动作连续，不跳步、不瞬移。";
        }
        else
        {
            // 多镜头：硬切必须卡在动作上，每镜动作紧贴起点。
            prompt += "\n\n【转场】硬切落在迈步/转身/衣摆或手遮住画面 30-50% 的那一帧，不要空镜。";
            prompt += "\n\n【节奏】每镜第一个动作落在该镜起点后 0.0-0.1 秒（强拍/八分音符上），不要平均切。";
        }

        if (formatId != "F01" && (ending.Id is "E03" or "E04"))
        {
            prompt += "\n\n【速度】遮镜头这一镜正常速度；只允许前一镜的抬手/转身用 0.5 倍慢动作，其余镜头正常步速。";
        }

        // 声音：去掉模型自己写的音频句，统一换成按格式/场景选出的声音要求。
        string plannedAudio = plan is null ? "" : Text(plan, "audio_id");
        string audioId = ResolveAudioId(formatId, seconds, sceneForRules, persona, plannedAudio);
        prompt = StripAudioClauses(prompt);
        prompt += "\n\n【声音】" + SoundClauseFor(audioId);

        return prompt;
    }

    static bool NeedsLongOpening(string formatId, string? choreographyId)
    {
        // F02 的近景/自拍/背身开场需要更长的首镜，先让人看清第一帧。
        if (formatId != "F02" || string.IsNullOrWhiteSpace(choreographyId))
        {
            return false;
        }
        return choreographyId.EndsWith("-close", StringComparison.Ordinal) ||
               choreographyId.EndsWith("-selfie", StringComparison.Ordinal) ||
               choreographyId.EndsWith("-retreat", StringComparison.Ordinal);
    }

#if false // second copy: BuildPromptAsync writes the 【节奏】 clause inline
    static string PacingClauseFor(string formatId, string? choreographyId)
    {
        // 节奏说明：首镜/中段/末镜的时长和步频要求。
        string opening = NeedsLongOpening(formatId, choreographyId)
            ? "首镜 1.8-2.2 秒（先给近景/手机/背身，让人看清第一帧），中段 1.2-1.8 秒，末镜 1.6-2.0 秒；"
            : "首镜 1.2-1.5 秒（背影/肩背快钩子），中段 1.2-1.8 秒，末镜 1.6-2.0 秒；";
        return formatId switch
        {
            "F01" => "一镜到底，不切镜；动作连续、步速正常，只有微动作和 pose 变化；禁止慢动作、慢走、定格，禁止出现第二个机位。",
            "F02" => opening + "动作干脆利落、有步频（约每秒 1.5-2 步）；慢动作只允许在【速度编排】指定的记忆点镜头使用（最多一次、0.5 倍、不超过 1.2 秒），其余镜头禁止慢动作、慢走、慢推、慢摇、慢转身和定格；硬切落在镜头表标注的秒数（误差不超过 0.2 秒），切点放在进入画面、转身、停步、抬手这些动作节点上。",
            "F04" => "首镜 2.0-3.0 秒（从场景 A 门框/转角外走进来），中段 1.4-2.0 秒，末镜 1.4-1.8 秒；前 3 秒先让人物和场景交代清楚，再进入快切；动作有步频，不要慢走；慢动作只允许在【速度编排】指定的记忆点镜头使用（最多一次、0.5 倍、不超过 1.2 秒），其余镜头禁止慢动作、慢走、慢推、慢摇、慢转身和定格；硬切按镜头表秒数，误差不超过 0.2 秒，切点落在迈步、转身、遮挡这些动作节点上。",
            _ => "首镜 2.5-3.5 秒（让人物从画面深处/侧边走进来，走完两步再切），中段 1.2-1.8 秒，末镜 1.2-1.8 秒；先交代人和场景，再加速，不要一上来就全身站定；动作有步频（约每秒 1.5-2 步）；慢动作只允许在【速度编排】指定的记忆点镜头使用（最多一次、0.5 倍、不超过 1.2 秒），其余镜头禁止慢动作、慢走、慢推、慢摇、慢转身和定格；硬切按镜头表秒数，误差不超过 0.2 秒，切点落在迈步、转身、遮挡这些动作节点上。"
        };
    }
#endif

    /// 这套造型的首帧类型：写视频和首帧都读它，两边才能一致。
    /// F13 和近景/自拍开场的编排返回 "near"，其余返回空。
    public static string FirstFrameKind(JsonObject recipe, int lookIndex, int seconds)
    {
        try
        {
            if (seconds != 10 || recipe["looks"] is not JsonArray looks ||
                lookIndex < 1 || lookIndex > looks.Count ||
                looks[lookIndex - 1] is not JsonObject look)
            {
                return "";
            }
            JsonObject? video = look["video_plan"] as JsonObject;
            string format = FormatIdFor(recipe, lookIndex);
            if (format == "F13") return "near";
            if (format is not "F02" and not "F03" and not "F04") return "";
            string scene = (recipe["fixed_scene"]?.GetValue<bool>() ?? false) ? "S00" : video is null ? "" : Text(video, "scene_id");
            string choreo = PickChoreography(format, lookIndex, scene, Text(look, "persona"), Text(look, "pose"))?.Id ?? "";
            bool near = choreo.EndsWith("-close", StringComparison.Ordinal) || choreo.EndsWith("-selfie", StringComparison.Ordinal);
            return near ? "near" : "";
        }
        catch
        {
            return "";
        }
    }

    /// 首帧是否用近景。
    public static bool ShouldUseNearFirstFrame(JsonObject recipe, int lookIndex, int seconds)
    {
        return FirstFrameKind(recipe, lookIndex, seconds) == "near";
    }

    /// 按格式和时长取镜头表，没有就回退到 F02。
    static string[] ShotPlanFor(string formatId, int seconds)
    {
        if (FormatShotPlans.TryGetValue(formatId, out Dictionary<int, string[]>? byDuration)
            && byDuration.TryGetValue(seconds, out string[]? plan))
        {
            return plan;
        }

        if (FormatShotPlans["F02"].TryGetValue(seconds, out string[]? fallback))
        {
            return fallback;
        }

        throw new InvalidOperationException($"不支持的视频时长：{seconds}。");
    }

    /// 这套造型的镜头数。
    public static int ShotCountFor(string formatId, int seconds)
    {
        return ShotPlanFor(formatId, seconds).Length;
    }

    public static int ShotCountFor(JsonObject recipe, int lookIndex, int seconds)
    {
        return ShotCountFor(FormatIdFor(recipe, lookIndex), seconds);
    }

    /// 这套造型的视频格式。
    public static string FormatIdFor(JsonObject recipe, int lookIndex)
    {
        if (recipe["looks"] is JsonArray looks
            && lookIndex >= 1 && lookIndex <= looks.Count
            && looks[lookIndex - 1] is JsonObject look
            && look["video_plan"] is JsonObject plan
            && Text(plan, "format_id") is { Length: > 0 } fmt
            && FormatShotPlans.ContainsKey(fmt))
        {
            return fmt;
        }
        return "F02";
    }

    /// 这套造型的场景条目。
    public static string SceneIdFor(JsonObject recipe, int lookIndex)
    {
        if (recipe["looks"] is JsonArray looks
            && lookIndex >= 1 && lookIndex <= looks.Count
            && looks[lookIndex - 1] is JsonObject look)
        {
            if (look["video_plan"] is JsonObject plan)
            {
                return Text(plan, "scene_id");
            }
        }
        return "";
    }

    static string BuildUserText(JsonObject look, int seconds, int lookIndex,
                                string formatId, IReadOnlyList<string> shots,
                                string category, string backStructure, string masterAction,
                                string effectiveHook, bool fixedScene)
    {
        JsonObject? plan = look["video_plan"] as JsonObject;
        string hookId = effectiveHook;
        string hookSummary = hookId.Length == 0 ? "" : OotdPlanner.EntrySummary(hookId);
        string detailFocus = DetailFocus(category);
        string detailShot = DetailShot(category);

        // 上装/外套/连衣裙的细节钩子和背影钩子都要落在上装上，不能以裤腿/鞋为主。
        if (IsTop(category))
        {
            if (hookId == "H03")
            {
                hookSummary = $"H03 细节特写（{category}）：只拍{detailFocus}，不拍裤子和鞋";
            }
            else if (hookId == "H04")
            {
                hookSummary = "H04 背影先行（上装）：先拍上半身背影/肩背/后领/下摆，再切正面；第一画面不要以裤腿/鞋为主";
            }
        }
        else if (hookId == "H03")
        {
            hookSummary = "H03 细节特写（" + category + "）：只拍" + detailFocus;
        }

        string[] renderedShots = [.. shots.Select(line => line.Replace("{DETAIL}", detailFocus).Replace("{DETAIL_SHOT}", detailShot))];

        if (hookSummary.Length > 0 && renderedShots.Length > 0)
        {
            string first = renderedShots[0];
            if (formatId == "F01")
            {
                // F01 是单镜头：钩子写进同一个镜位里，不设计切镜。
                string fix = hookId switch
                {
                    "H03" => $"开场 0-2 秒只拍镜中{detailFocus}，保持同一固定镜位，随后自然退到全身，不切镜",
                    "H09" => "开场 0-2 秒只拍镜中模特手里的道具（咖啡/包/衣架），保持同一固定镜位，随后自然移到镜中全身，不切镜",
                    _ => "开场先在同一个固定镜位里做一个微动作钩子（只通过镜面反射呈现），随后保持一镜到底"
                };
                renderedShots[0] = first + "；" + fix;
            }
            else
            {
                int colon = first.IndexOf('：');
                renderedShots[0] = colon >= 0
                    ? first[..(colon + 1)] + " " + hookSummary + "（第一镜严格按此钩子开场）"
                    : first + "；开场钩子：" + hookSummary;
            }
        }

        string jsonForm = plan is null ? "" :
            "[结构] " + OotdPlanner.Describe(formatId) + "\n" +
            "[场景] " + OotdPlanner.EntrySummary(Text(plan, "scene_id")) + "\n" +
            "[钩子] " + OotdPlanner.Describe(hookId) + "\n" +
            "[动作] " + string.Join("；", plan["actions"] is JsonArray actions
                ? actions.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0).Select(OotdPlanner.Describe)
                : Array.Empty<string>());

        bool singleShot = shots.Count == 1;
        string shotSpec = (singleShot
                              ? "镜头表（一镜到底，不切镜；不要写镜头2或硬切）：\n"
                              : "镜头表（逐镜照写，镜头间写“硬切”）：\n") +
                          string.Join('\n', renderedShots.Select(line => "- " + line)) + "\n\n";

        return $"look-{lookIndex}，{seconds} 秒，9:16。\n" +
               $"人物：{Text(look, "persona")}\n" +
               $"场景：{Text(look, "scene")}\n" +
               $"结构（权威，不得改写）：\n{jsonForm}\n\n" +
               (fixedScene
                   ? $"场景锁定：参考图 1 是唯一场景，所有镜头都在同一空间，背景/光线/陈设不变，不换地点。\n\n"
                   : "") +
               $"连续动作：{masterAction}\n" +
               shotSpec +
               "要求：镜头编号/起止时间/景别按镜头表；场景不换；每镜 1-2 个动作；不重复 SKU 的颜色/图案/领口；0 台词；BGM 120-128 BPM、无人声无歌词。\n" +
               (singleShot
                   ? "每个动作节点写清起势→过程→落点，不能只写首尾姿势；人物动作连续，不跳步、不瞬移、不甩镜、不切镜。\n\n"
                   : "每一镜写清起势→过程→落点，不能只写首尾姿势；每镜第一个动作落在该镜起点后 0.0-0.1 秒，不要平均切。\n\n") +
               $"请输出 {seconds} 秒的图生视频提示词。";
    }

    static string CaptureClauseFor(string sceneId)
    {
        // 按场景给出机位：固定/对镜/街拍/楼梯/室内。
        return sceneId switch
        {
            "S00" => "固定场景：手机固定在支架/桌面，或摄影师在同一机位轻微手持；画面稳定、构图干净；不要滑轨/摇臂，也不要跟着人物走出这个空间。",
            "S02" or "S08" => "对镜/试衣间场景：手机在人物手里或固定在镜前，画面稳定，只允许轻微呼吸感；不要第三人称机位或前景站人。",
            "S10" or "S18" or "S11" or "S21" or "S13" or "S14" or "S15" or "S16" => "街拍/户外：手机手持跟拍，允许轻微晃动和走动跟拍，偏心构图；不要滑轨、摇臂、稳定器。",
            "S07" => "楼梯/台阶：手机手持跟拍上下楼，允许轻微晃动；不要滑轨和摇臂。",
            _ => "室内：手机固定在支架/桌面，或摄影师手持，画面稳定、构图干净；允许轻微呼吸感，不要滑轨/摇臂。"
        };
    }

    static string OpeningClauseFor(string formatId, int seconds, int lookIndex, string sceneId, string? choreographyId)
    {
        string choreo = choreographyId ?? "";

        // F13 一镜到底行走展示：镜头表第一段就是“中近景站定”，首帧要和它一致。
        if (formatId == "F13")
        {
            return "第一帧是中近景（腰上）：人物离镜头一臂，随后自己后退两步到全身；机位固定，一镜到底，不要先给空镜、不要切镜。";
        }

        if (sceneId == "S00")
        {
            return "第一帧严格等于参考图 1：人物在图中原来的位置、朝向和构图，背景/墙面/陈设/光线不变；第 1 秒保持原图关系，随后在同一空间里开始动作，不要先给空镜或换景。";
        }

        if (formatId == "F01")
        {
            return "第一帧就是镜中半身近景：手机举在胸前挡住下半张脸，人物侧身站定，镜框入画；不要先给第三人称全身或空镜，第 1 秒保持这个镜面关系。";
        }

        if (formatId == "F04")
        {
            return "第一帧是场景 A 的门框/转角外：人物在画面深处，身高约占画面 1/3，正在迈步进入；镜头固定不追，让人物用 2-3 秒走到中景，不要一上来就全身站定。";
        }

        if (formatId == "F02")
        {
            if (choreo.EndsWith("-close", StringComparison.Ordinal))
            {
                return "第一帧是胸上近景/半身：人物离镜头一臂，直视镜头，先看到脸和上装领口，手机不在画面里；第 1 秒保持近景，随后人物自己后退两步到全身，第一帧不要给全身摆拍。";
            }

            if (choreo.EndsWith("-selfie", StringComparison.Ordinal))
            {
                return "第一帧是模特刚举起手机点屏幕：手机和手臂入镜，脸在手机上方，屏幕朝向镜头；随后手机放低到胸前，人开始走。";
            }

            if (choreo.EndsWith("-retreat", StringComparison.Ordinal))
            {
                return "第一帧是背对镜头的站定背影：只给肩线、后领和下摆，脚下还没动；第 1 秒保持背影，随后后退两步再转身。";
            }

            if (choreo.EndsWith("-prop", StringComparison.Ordinal))
            {
                return "第一帧是手部/包的特写：包带、手和袖口先入镜，人物身体在画面边缘；随后镜头抬到中景，人物提包入画。";
            }

            return "第一帧是肩背/背影近景：只给肩线、后领和下摆，人物已经在走，脚步先入镜；第 1 帧不要露正脸，也不要全身站定。";
        }

        if (choreo.EndsWith("-close", StringComparison.Ordinal))
        {
            return "第一帧是胸上近景/半身：人物离镜头一臂，先看到脸和上装领口；随后人物向后退半步、镜头拉开到全身，第一帧不要给全身摆拍。";
        }

        if (choreo.EndsWith("-selfie", StringComparison.Ordinal))
        {
            return "第一帧是模特举起手机开始自拍：手机和手臂入镜，脸在手机上方；随后手机放低到胸前，人物边走边展示。";
        }

        if (choreo.EndsWith("-retreat", StringComparison.Ordinal) || choreo.EndsWith("-backturn", StringComparison.Ordinal))
        {
            return "第一帧是背对镜头的肩背/背影：人物背对镜头站定或刚迈步，先给背面版型；第 1 秒不要露正脸，随后转身或后退拉开。";
        }

        if (choreo.EndsWith("-lens", StringComparison.Ordinal))
        {
            return "第一帧是远景街道：人物全身在画面里，身高约占画面 1/3，从街角/人行道入画；镜头固定，不要一上来给近景或背影特写，先用远景交代街道和全身比例。";
        }

        if (choreo.EndsWith("-fixed", StringComparison.Ordinal))
        {
            return "第一帧人物在画面左侧深处、全身入画，身高约占画面 1/3，沿人行道迈步走向镜头；机位全程固定不追，人物自己走到画面中心站定。";
        }

        return (lookIndex + seconds / 5) % 2 == 0
            ? "第一帧人物在画面深处（门口/街角/走廊尽头），身高不到画面 1/3，正在迈步走向镜头；镜头固定，用 2.5-3 秒让人物走到中景，不要一上来就全身占满。"
            : "第一帧是侧身入画：人物从画面左/右边缘迈步进入，身体只入画一半，前脚先入镜；镜头固定不追，人物自己走到画面中心。";
    }

    static string EndingClauseFor(string formatId, int seconds, int lookIndex, string sceneId, string? choreographyId, Ending ending)
    {
        if (formatId == "F01")
        {
            return "最后一帧仍是对镜半身：手机在手里挡住脸，人物停在一个侧身/停住的 pose，保持 0.6 秒；不要放下手机、不要变成第三人称正面全身。";
        }

        return ending.LastFrame;
    }

    static string PickHighlight(string formatId, string sceneId, string category)
    {
        if (formatId == "F01" || sceneId is "S02" or "S08")
        {
            return "对镜擦一下镜面/哈气后抬头看镜中的自己，手机始终在手里，不要出现第二个身体";
        }

        if (sceneId == "S06")
        {
            return "电梯门开合的瞬间走进去，门合上前回头看一眼";
        }

        if (sceneId == "S07")
        {
            return "走上台阶后停半步回头，头发和衣摆甩动";
        }

        if (sceneId == "S09")
        {
            return "推门进来或换鞋起身，用门框带出下一个动作";
        }

        if (sceneId is "S10" or "S11" or "S21" or "S13" or "S14" or "S16" or "S18")
        {
            return "走过柱子/车辆/路人遮挡后重新出现，停半步回头甩发";
        }

        if (sceneId == "S12")
        {
            return "端起咖啡转身走向镜头，杯口不要挡胸前 SKU";
        }

        if (sceneId == "S15")
        {
            return "风吹起头发和衣摆时停半步，再继续走";
        }

        if (formatId == "F04")
        {
            return "穿过门框/转角进入下一个场景，用遮挡完成转场，不要凭空硬切";
        }

        return category.Contains("外套", StringComparison.Ordinal)
            ? "把外套甩上肩/脱下搭在手臂上，动作连贯不摆拍"
            : "回头甩发，或换肩提包，动作连贯不摆拍";
    }

    static string ResolveAudioId(string formatId, int seconds, string sceneId, string persona, string planned)
    {
        // F01 对镜自拍用 M02，不用强节拍快剪。
        if (formatId == "F01")
        {
            return "M02";
        }
        // F13 一镜到底：节奏留给人物动作，BGM 只做氛围，同样用 M02。
        if (formatId == "F13")
        {
            return "M02";
        }
        if (sceneId == "S16" || persona.Contains("极简", StringComparison.Ordinal))
        {
            return "M04";
        }

        if (formatId == "F04" || sceneId is "S12" or "S15" or "S18")
        {
            return "M03";
        }

        if ((formatId == "F02" || formatId == "F03") && seconds <= 15)
        {
            return "M01";
        }

        return string.IsNullOrWhiteSpace(planned) ? "M02" : planned;
    }

    static string SoundClauseFor(string audioId)
    {
        return audioId switch
        {
            "M01" => "BGM 140-160 BPM，四四拍，鼓点清晰，无人声无歌词；0 秒进入；每个硬切落在强拍上，切点与鼓点对齐；音量中等，不盖过环境声。",
            "M03" => "保留现场环境声（脚步、衣料摩擦、街道/咖啡店），BGM 100-120 BPM 轻电子，音量 0.2-0.3，不盖过环境声；无人声无歌词。",
            "M04" => "不要 BGM，只保留脚步、衣料摩擦、环境声，突出真实感。",
            _ => "BGM 100-120 BPM，松弛 R&B/轻电子，无人声无歌词；0 秒进入；切点落在鼓点或乐句；音量中等。"
        };
    }

    static string[] RetimeFirstShot(IReadOnlyList<string> shots, double firstSeconds)
    {
        var spans = new List<(double start, double end)>();
        foreach (string line in shots)
        {
            Match match = Regex.Match(line, @"（([0-9]+(?:\.[0-9]+)?)-([0-9]+(?:\.[0-9]+)?)s）");
            if (!match.Success)
            {
                return [.. shots];
            }

            spans.Add((double.Parse(match.Groups[1].Value), double.Parse(match.Groups[2].Value)));
        }

        double duration = spans[^1].end;
        double baseLength = duration - spans[0].end;
        double available = duration - firstSeconds;
        if (firstSeconds <= 0 || available <= 0.5 || baseLength <= 0.5)
        {
            return [.. shots];
        }

        var rendered = new string[shots.Count];
        double start = 0;
        for (int index = 0; index < shots.Count; index++)
        {
            double length = index == 0 ? firstSeconds : (spans[index].end - spans[index].start) * available / baseLength;
            double end = index == shots.Count - 1 ? duration : start + length;
            string line = Regex.Replace(shots[index],
                @"（[0-9]+(?:\.[0-9]+)?-[0-9]+(?:\.[0-9]+)?s）",
                $"（{start:0.0}-{end:0.0}s）");
            line = Regex.Replace(line, @"[0-9]+(?:\.[0-9]+)?s 硬切", $"{end:0.0}s 硬切");
            rendered[index] = line;
            start = end;
        }
        return rendered;
    }

    static string CutPointsFrom(IReadOnlyList<string> shots)
    {
        var parts = new List<string>();
        foreach (string line in shots)
        {
            Match match = Regex.Match(line, @"-([0-9]+(?:\.[0-9]+)?)s）");
            if (match.Success)
            {
                parts.Add(match.Groups[1].Value);
            }
        }
        return string.Join(" / ", parts);
    }

    static string StripAudioClauses(string prompt)
    {
        return Regex.Replace(
                Regex.Replace(prompt, @"[^。；\n]*(?:BGM|背景音乐|音频|BPM|无人声|无歌词)[^。；\n]*[。；]?", " "),
                @"[ \t]{2,}", " ").Trim();
    }

    static string EffectiveHook(string hookId, string formatId)
    {
        return hookId == "H03" && formatId is "F02" or "F03" or "F04" ? "H04" : hookId;
    }

    static string EffectiveHookFor(string? choreographyId, string hookId, string formatId)
    {
        string fallback = EffectiveHook(hookId, formatId);
        if (formatId == "F01")
        {
            return "H01";
        }
        if (string.IsNullOrWhiteSpace(choreographyId))
        {
            return fallback;
        }

        if (formatId is "F03" or "F04")
        {
            if (choreographyId.EndsWith("-close", StringComparison.Ordinal) || choreographyId.EndsWith("-selfie", StringComparison.Ordinal))
            {
                return "H01";
            }
            if (choreographyId.EndsWith("-retreat", StringComparison.Ordinal) || choreographyId.EndsWith("-backturn", StringComparison.Ordinal))
            {
                return "H04";
            }
            if (choreographyId.EndsWith("-prop", StringComparison.Ordinal) || choreographyId.EndsWith("-cafe", StringComparison.Ordinal))
            {
                return "H09";
            }
            return "H11";
        }

        if (choreographyId.EndsWith("-close", StringComparison.Ordinal) || choreographyId.EndsWith("-selfie", StringComparison.Ordinal))
        {
            return "H01";
        }
        if (choreographyId.EndsWith("-retreat", StringComparison.Ordinal))
        {
            return "H04";
        }
        if (choreographyId.EndsWith("-stand", StringComparison.Ordinal) || choreographyId.EndsWith("-cross", StringComparison.Ordinal) ||
            choreographyId.EndsWith("-stop", StringComparison.Ordinal) || choreographyId.EndsWith("-door", StringComparison.Ordinal))
        {
            return "H01";
        }
        if (choreographyId.EndsWith("-prop", StringComparison.Ordinal) || choreographyId.EndsWith("-cafe", StringComparison.Ordinal))
        {
            return "H09";
        }
        return fallback;
    }

    static Choreography? PickChoreography(string formatId, int lookIndex, string sceneId, string persona, string pose = "")
    {
        if (!Choreographies.TryGetValue(formatId, out Choreography[]? choices) || choices.Length == 0)
        {
            return null;
        }

        Choreography[] filtered = choices;
        if (pose.Contains("背身", StringComparison.Ordinal) || pose.Contains("背影", StringComparison.Ordinal) || pose.Contains("背面", StringComparison.Ordinal))
        {
            filtered = [.. choices.Where(c => c.Id.EndsWith("-retreat", StringComparison.Ordinal) || c.Id.EndsWith("-backturn", StringComparison.Ordinal) || c.Id.EndsWith("-walk", StringComparison.Ordinal))];
        }
        else if (pose.Contains("正面", StringComparison.Ordinal) || pose.Contains("对镜", StringComparison.Ordinal) || pose.Contains("自拍", StringComparison.Ordinal))
        {
            filtered = [.. choices.Where(c => c.Id.EndsWith("-close", StringComparison.Ordinal) || c.Id.EndsWith("-selfie", StringComparison.Ordinal) || c.Id.EndsWith("-stand", StringComparison.Ordinal) || c.Id.EndsWith("-fixed", StringComparison.Ordinal))];
        }

        if (filtered.Length == 0)
        {
            filtered = choices;
        }

        int hash = 17;
        foreach (char c in sceneId + "|" + persona + "|" + pose + "|" + lookIndex)
        {
            hash = unchecked(hash * 31 + c);
        }

        return filtered[(hash & int.MaxValue) % filtered.Length];
    }

    static Ending PickEnding(string formatId, int lookIndex, int seconds, string sceneId, string pose, string? choreographyId, bool allowLookback)
    {
        if (formatId == "F01")
        {
            return Endings.First(e => e.Id == "E05");
        }

        Ending[] filtered = EndingCandidates(formatId, pose, choreographyId, allowLookback);

        int hash = 23;
        string key = formatId + "|" + sceneId + "|" + pose + "|" + lookIndex + "|" + seconds;
        foreach (char c in key)
        {
            hash = unchecked(hash * 31 + c);
        }

        return filtered[(hash & int.MaxValue) % filtered.Length];
    }

    static Ending[] EndingCandidates(string formatId, string pose, string? choreographyId, bool allowLookback)
    {
        if (formatId == "F01")
        {
            return [Endings.First(e => e.Id == "E05")];
        }

        if (formatId == "F13")
        {
            return [Endings.First(e => e.Id == "E05")];
        }

        IEnumerable<Ending> filtered = Endings;
        if (!allowLookback)
        {
            filtered = filtered.Where(e => e.Id != "E01");
        }
        if (!string.IsNullOrWhiteSpace(choreographyId))
        {
            // 有编排时不用 E01 回头和 E06 背对走远，它们和编排的机位冲突。
            filtered = filtered.Where(e => e.Id != "E01" && e.Id != "E06");
        }
        if (pose.Contains("背身", StringComparison.Ordinal) || pose.Contains("走远", StringComparison.Ordinal) || pose.Contains("离开", StringComparison.Ordinal))
        {
            filtered = filtered.Where(e => e.Id is "E02" or "E06" or "E04" or "E07" or "E13" or "E14");
        }
        else if (pose.Contains("回眸", StringComparison.Ordinal) || pose.Contains("回头", StringComparison.Ordinal) || pose.Contains("看镜头", StringComparison.Ordinal))
        {
            filtered = filtered.Where(e => e.Id is "E03" or "E04" or "E05" or "E15" or "E09" or "E10" or "E12");
        }
        else if (pose.Contains("提包", StringComparison.Ordinal) || pose.Contains("整理", StringComparison.Ordinal))
        {
            filtered = filtered.Where(e => e.Id is "E04" or "E05" or "E09" or "E10" or "E15" or "E16");
        }

        Ending[] candidates = [.. filtered];
        return candidates.Length == 0 ? [.. Endings.Where(e => allowLookback || e.Id != "E01")] : candidates;
    }

    static Ending PickEndingWithVariety(JsonObject recipe, int lookIndex, int seconds, string formatId, string sceneId, string pose, string? choreographyId)
    {
        if (formatId == "F01")
        {
            return Endings.First(e => e.Id == "E05");
        }

        if (recipe["looks"] is not JsonArray looks)
        {
            return PickEnding(formatId, lookIndex, seconds, sceneId, pose, choreographyId, lookIndex == 1 && string.IsNullOrWhiteSpace(choreographyId));
        }

        Ending? previous = null;
        for (int index = 1; index <= lookIndex; index++)
        {
            if (looks[index - 1] is not JsonObject item)
            {
                continue;
            }

            string itemFormat;
            string itemScene;
            string itemPose;
            string itemChoreo;
            if (index == lookIndex)
            {
                itemFormat = formatId;
                itemScene = sceneId;
                itemPose = pose;
                itemChoreo = choreographyId ?? "";
            }
            else
            {
                JsonObject? itemPlan = item["video_plan"] as JsonObject;
                itemFormat = itemPlan is null ? "F02" : Text(itemPlan, "format_id");
                if (string.IsNullOrWhiteSpace(itemFormat) || !FormatShotPlans.ContainsKey(itemFormat) || (itemFormat == "F13" && seconds != 10)) itemFormat = "F02";
                itemScene = (recipe["fixed_scene"]?.GetValue<bool>() ?? false) ? "S00" : itemPlan is null ? "" : Text(itemPlan, "scene_id");
                itemPose = Text(item, "pose");
                itemChoreo = seconds == 10 ? PickChoreography(itemFormat, index, itemScene, Text(item, "persona"), itemPose)?.Id ?? "" : "";
            }

            bool allowLookback = index == 1 && string.IsNullOrWhiteSpace(itemChoreo);
            Ending ending = PickEnding(itemFormat, index, seconds, itemScene, itemPose, string.IsNullOrWhiteSpace(itemChoreo) ? null : itemChoreo, allowLookback);
            if (itemFormat == "F01")
            {
                previous = null;
                continue;
            }

            if (previous is not null && ending.Id == previous.Id)
            {
                Ending[] candidates = EndingCandidates(itemFormat, itemPose, itemChoreo, allowLookback);
                int previousIndex = Array.FindIndex(candidates, item => item.Id == ending.Id);
                ending = candidates[(previousIndex + 1) % candidates.Length];
            }
            previous = ending;

            if (index == lookIndex)
            {
                return ending;
            }
        }

        return PickEnding(formatId, lookIndex, seconds, sceneId, pose, choreographyId, lookIndex == 1 && string.IsNullOrWhiteSpace(choreographyId));
    }

    /// 把最后一镜压到 targetSeconds，前面各镜按比例拉长，总时长不变。
    /// 最后一镜本来不超过 maxSeconds 时不动。
    static string[] RetimeLastShot(IReadOnlyList<string> shots, double targetSeconds = 1.5, double maxSeconds = 1.8)
    {
        if (shots.Count < 2)
        {
            return [.. shots];
        }

        var spans = new List<(double start, double end)>();
        foreach (string line in shots)
        {
            Match match = Regex.Match(line, @"（([0-9]+(?:\.[0-9]+)?)-([0-9]+(?:\.[0-9]+)?)s）");
            if (!match.Success)
            {
                return [.. shots];
            }

            spans.Add((double.Parse(match.Groups[1].Value), double.Parse(match.Groups[2].Value)));
        }

        double duration = spans[^1].end;
        double lastStart = spans[^1].start;
        if (duration - lastStart <= maxSeconds)
        {
            return [.. shots];
        }

        double scale = (duration - targetSeconds) / lastStart;
        if (scale <= 0.1)
        {
            return [.. shots];
        }

        var rendered = new string[shots.Count];
        double start = 0;
        for (int index = 0; index < shots.Count; index++)
        {
            double end = index == shots.Count - 1 ? duration : start + (spans[index].end - spans[index].start) * scale;
            string line = Regex.Replace(shots[index],
                @"（[0-9]+(?:\.[0-9]+)?-[0-9]+(?:\.[0-9]+)?s）",
                $"（{start:0.0}-{end:0.0}s）");
            line = Regex.Replace(line, @"[0-9]+(?:\.[0-9]+)?s 硬切", $"{end:0.0}s 硬切");
            rendered[index] = line;
            start = end;
        }
        return rendered;
    }

    static string[] ApplyEnding(IReadOnlyList<string> shots, Ending ending)
    {
        if (shots.Count == 0)
        {
            return [.. shots];
        }

        string last = shots[^1];
        Match lead = Regex.Match(last, @"^(镜头\d+（[0-9]+(?:\.[0-9]+)?-[0-9]+(?:\.[0-9]+)?s）：).*$");
        Match seconds = Regex.Match(last, @"-([0-9]+(?:\.[0-9]+)?)s）");
        if (!lead.Success || !seconds.Success)
        {
            return [.. shots];
        }

        string[] rendered = [.. shots];
        rendered[^1] = $"{lead.Groups[1].Value}模特{ending.Action}，{seconds.Groups[1].Value}s 收尾";
        return rendered;
    }

    /// 让每个硬切落在音乐节拍上。
    /// 首镜起点 0，末镜终点是总时长；约束不成立就返回原表。
    static string[] ApplyBeatCuts(IReadOnlyList<string> shots, IReadOnlyList<double> cuts, int seconds)
    {
        if (shots.Count < 2 || cuts.Count != shots.Count - 1)
        {
            return [.. shots];
        }

        var rendered = new string[shots.Count];
        double start = 0;
        for (int index = 0; index < shots.Count; index++)
        {
            double end = index == shots.Count - 1 ? seconds : cuts[index];
            if (end <= start + 0.05 || end > seconds + 0.01)
            {
                return [.. shots];
            }

            string from = start.ToString("0.00", CultureInfo.InvariantCulture);
            string to = end.ToString("0.00", CultureInfo.InvariantCulture);
            string line = Regex.Replace(shots[index],
                @"（[0-9]+(?:\.[0-9]+)?-[0-9]+(?:\.[0-9]+)?s）",
                $"（{from}-{to}s）");
            line = Regex.Replace(line, @"[0-9]+(?:\.[0-9]+)?s 硬切", to + "s 硬切");
            rendered[index] = line;
            start = end;
        }
        return rendered;
    }

    static string NeutralizeLookback(string text)
    {
        return text.Replace("不回头", "继续走")
                  .Replace("回头甩发", "发丝自然晃动")
                  .Replace("回头看镜头", "侧头看前方")
                  .Replace("回头看", "侧头")
                  .Replace("转身回看", "停步转身")
                  .Replace("回看镜头", "看向前方")
                  .Replace("回看", "看向前方")
                  .Replace("回头", "侧头")
                  .Replace("回眸", "停步")
                  .Replace("甩头", "发丝自然晃动")
                  .Replace("甩发", "发丝自然晃动")
                  .Replace("头发和衣摆自然甩动", "衣摆自然晃动")
                  .Replace("头发和衣摆甩动", "衣摆自然晃动")
                  .Replace("甩动", "晃动");
    }

    static string SanitizeFixedSceneShot(string line)
    {
        return line.Replace("台阶前转身回看，走上台阶后停半步", "原地转身回看，停半步收尾")
                   .Replace("在台阶前转身回看", "原地转身回看")
                   .Replace("走上台阶离开", "停半步收尾")
                   .Replace("在台阶/路沿停半步转身", "原地停半步转身")
                   .Replace("沿人行道走进画面", "从画面深处走进画面")
                   .Replace("沿人行道", "在画面里")
                   .Replace("台阶/路沿", "原地")
                   .Replace("台阶", "原地")
                   .Replace("路沿", "原地")
                   .Replace("人行道", "画面里的通道")
                   .Replace("街角", "画面深处")
                   .Replace("过马路", "停步")
                   .Replace("马路", "画面里的通道")
                   .Replace("街道", "画面")
                   .Replace("街头", "画面");
    }

    static string FixedSceneMaster(string formatId)
    {
        return formatId switch
        {
            "F03" => "模特在参考图的同一空间里从站定开始 → 抬手整理领口/包 → 向镜头走近半步 → 侧身 90° → 转背身展示背面 → 回到正面收尾。全程不离开这个空间，背景/墙面/陈设/光线不变，不要换景。",
            "F13" => "模特在参考图的同一空间里一镜到底：中近景站定整理领口/帽檐 → 自己后退到全身 → 原地转 3/4 侧 → 继续转 90° 侧/背 → 回正面停步整理衣领/换肩提包。机位固定，全程不离开这个空间，背景/墙面/陈设/光线不变，不切镜、不换景。",
            _ => "模特站在参考图的原始位置 → 抬手整理领口/包 → 向镜头走近半步 → 侧身展示廓形 → 转背身 → 回到正面收尾。全程不离开这个空间，背景/墙面/陈设/光线不变，不要换景。"
        };
    }

    static string ContinuousActionFor(string formatId, string sceneId)
    {
        return formatId switch
        {
            "F13" => "她站在同一位置不离开画面，一镜到底：中近景站定整理帽檐/领口 → 自己后退到全身 → 重心转移后原地转 3/4 侧 → 继续转 90° 侧/背 → 转回正面停步整理衣领/换肩提包。机位固定，不切镜、不换场景，靠连续动作撑节奏。",
            "F02" => "模特从画面深处快步走来 → 经过镜头时侧身 → 继续沿同一方向走远 → 在台阶前转身回看 → 走上台阶离开。机位：背后跟拍 → 正面后退跟拍 → 侧面平行跟拍 → 拉开 → 低角度拍上台阶。全程不要站定。",
            "F03" => "模特从街角入画 → 正面走近 → 侧身经过镜头 → 继续沿人行道走远 → 在台阶/路沿停半步转身 → 回看镜头收尾。机位：正面后退跟拍 → 侧面平行 → 背后跟拍 → 停步时绕到侧前方。",
            "F04" => "模特在场景 A 从建筑里走出 → 正面走近 → 侧身经过 → 走进门框/转角（用遮挡完成转场）→ 在场景 B 继续走 → 停步回看。A→B 是一次真实步行穿越，不是硬切。机位：A 正面跟拍 → A 侧面平行 → 跟进门框 → B 侧前方 → 停步正面。",
            "F01" => "模特在镜前完成一组连续微动作：侧身 → 正面 → 撩发/扶腰 → 蹲下 → 站起 → 转身回看；手机始终在手里，镜面反射是唯一视角。",
            _ => "模特从画面外入画 → 走向镜头 → 经过 → 走远 → 转身收尾，全程同一方向、不停步。"
        };
    }

#if false // second copy: BuildPromptAsync writes the 【转场】 clause inline
    static string TransitionClause(string sceneId)
    {
        return sceneId switch
        {
            "S00" => "用手、包或衣摆经过镜头做遮挡转场；不要用换景或黑场做转场",
            "S06" => "电梯门开合做转场，人物进出轿厢时切",
            "S09" => "推门/门框遮挡做转场",
            "S02" or "S08" => "手擦镜面/哈气模糊后擦清做转场",
            "S07" => "上下台阶的脚步做切点",
            "S12" => "端起咖啡/放下杯子做切点",
            "S10" or "S16" or "S18" or "S11" or "S21" or "S13" or "S14" or "S15" => "柱子、车辆、路人经过镜头做遮挡转场；允许一次快速甩镜",
            _ => "门框/衣摆/手经过镜头做遮挡转场"
        };
    }
#endif

    static bool IsTop(string category)
    {
        return category.Contains("外套", StringComparison.Ordinal) ||
               category.Contains("上装", StringComparison.Ordinal) ||
               category.Contains("上衣", StringComparison.Ordinal) ||
               category.Contains("卫衣", StringComparison.Ordinal) ||
               category.Contains("针织", StringComparison.Ordinal) ||
               category.Contains("衬衫", StringComparison.Ordinal) ||
               category.Contains("连衣裙", StringComparison.Ordinal);
    }

    static string DetailFocus(string category)
    {
        return category switch
        {
            "下装" => "腰头/口袋/裤脚/面料与版型",
            "鞋" => "鞋面/鞋底/鞋跟/系带",
            "包" => "包型/五金/肩带/皮质",
            "连衣裙" => "领口/腰线/裙摆/面料",
            _ => "领口/门襟/拉链/纽扣/袖口/下摆/图案/面料"
        };
    }

    static string DetailShot(string category)
    {
        return category switch
        {
            "下装" => "走动中带到腰头/口袋/裤脚的自然中景，不做静态微距",
            "鞋" => "迈步时带到鞋面/鞋底的自然中景，不做静态微距",
            "包" => "提包/换肩时带到包型/五金的自然中景",
            "连衣裙" => "转身/走动时带到领口/腰线/裙摆的自然中景，不做静态微距",
            _ => "走动或抬手时带到领口/门襟/袖口/下摆的自然中景，不做静态微距"
        };
    }

    /// 这些词只有独立成句时才是“切镜指令”；“禁止硬切”这类否定句不能误杀。
    static bool HasPositiveCutLanguage(string text)
    {
        foreach (string needle in new[] { "硬切", "切镜", "甩镜", "跳切" })
        {
            int index = 0;
            while ((index = text.IndexOf(needle, index, StringComparison.Ordinal)) >= 0)
            {
                string before = text[Math.Max(0, index - 10)..index];
                bool negated = before.Contains('不') || before.Contains('无') || before.Contains('勿') ||
                               before.Contains("严禁") || before.Contains("禁止") || before.Contains("不要");
                if (!negated)
                {
                    return true;
                }
                index += needle.Length;
            }
        }
        return false;
    }

    public static List<string> Validate(string prompt, int seconds, string formatId)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(prompt))
        {
            return ["提示词为空"];
        }

        if (!prompt.Contains($"{seconds}秒", StringComparison.Ordinal) &&
            !prompt.Contains($"{seconds} 秒", StringComparison.Ordinal))
        {
            errors.Add($"没有写 {seconds} 秒");
        }

        if (!prompt.Contains("9:16", StringComparison.Ordinal))
        {
            errors.Add("没有写 9:16");
        }

        string[] shots = ShotPlanFor(formatId, seconds);
        for (int index = 1; index <= shots.Length; index++)
        {
            if (!prompt.Contains($"镜头{index}", StringComparison.Ordinal) &&
                !prompt.Contains($"镜头 {index}", StringComparison.Ordinal))
            {
                errors.Add($"缺少镜头{index}");
            }
        }

        int expectedHardCuts = Math.Max(0, shots.Length - 1);
        if (expectedHardCuts > 0 && CountOccurrences(prompt, "硬切") < expectedHardCuts)
        {
            errors.Add($"硬切少于 {expectedHardCuts} 处");
        }

        // F13 是一镜到底：正文禁硬切/切镜/甩镜，镜头表也不能出现第二个镜头。
        if (formatId == "F13")
        {
            if (Regex.IsMatch(prompt, @"(?m)^\s*镜头\s*2\s*[（(:：]"))
            {
                errors.Add("F13 必须一镜到底，不能出现镜头2");
            }
            if (HasPositiveCutLanguage(prompt))
            {
                errors.Add("F13 是一镜到底，正文不能出现硬切/切镜/甩镜/跳切");
            }
        }

        if (prompt.Contains("台词", StringComparison.Ordinal) &&
            !prompt.Contains("无台词", StringComparison.Ordinal) &&
            !prompt.Contains("0 台词", StringComparison.Ordinal) &&
            !prompt.Contains("0台词", StringComparison.Ordinal) &&
            !prompt.Contains("没有台词", StringComparison.Ordinal) &&
            !prompt.Contains("不要有台词", StringComparison.Ordinal))
        {
            errors.Add("不应写台词");
        }

        if (!prompt.Contains("BGM", StringComparison.Ordinal) &&
            !prompt.Contains("背景音乐", StringComparison.Ordinal) &&
            !prompt.Contains("配乐", StringComparison.Ordinal))
        {
            errors.Add("没有写 BGM/背景音乐（120–128 BPM、轻快有律动、无人声、无歌词）");
        }

        if (!prompt.Contains("BPM", StringComparison.Ordinal))
        {
            errors.Add("没有写 BPM（120–128 BPM）");
        }

        return errors;
    }

    /// 基础库覆盖校验：场景/钩子/动作/格式和 SKU 细节都要落到提示词里。
    public static List<string> CoverageFailures(string prompt, JsonObject look, string category, string effectiveHook = "")
    {
        var errors = new List<string>();
        JsonObject? plan = look["video_plan"] as JsonObject;
        if (plan is null)
        {
            return ["缺少 video_plan"];
        }

        // 场景条目：提示词里必须能找到这一条（按条目标题或场景名的 token）
        if (!ContainsEntry(prompt, Text(plan, "scene_id")))
        {
            errors.Add("场景没有落到基础库条目");
        }

        // 钩子条目：开场按格式/编排改写过时，校验读改写后的 effectiveHook。
        string hook = string.IsNullOrWhiteSpace(effectiveHook)
            ? EffectiveHook(Text(plan, "hook_id"), Text(plan, "format_id"))
            : effectiveHook;
        if (!ContainsEntry(prompt, hook))
        {
            errors.Add("钩子没有落到基础库条目");
        }

        // 动作条目：F01 至少一个，其余至少两个
        List<string> actions = plan["actions"] is JsonArray actionArray
            ? [.. actionArray.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0)]
            : [];
        int hits = actions.Count(action => ContainsEntry(prompt, action));
        int required = Math.Min(Text(plan, "format_id") == "F01" ? 1 : 2, actions.Count);
        if (hits < required)
        {
            errors.Add($"动作没有落到基础库：至少 {required} 个动作要出现在提示词里（当前 {hits} 个）");
        }

        // 视频格式
        string format = Text(plan, "format_id");
        if (!ContainsEntry(prompt, format) && !prompt.Contains("镜头", StringComparison.Ordinal))
        {
            errors.Add("视频格式没有落到基础库条目");
        }

        // SKU 近景：按品类要求至少出现一个细节部位。
        string[] terms = category switch
        {
            "下装" => ["腰头", "口袋", "裤脚", "面料", "版型"],
            "鞋" => ["鞋面", "鞋底", "鞋跟", "系带"],
            "包" => ["包型", "五金", "肩带", "皮质"],
            "连衣裙" => ["领口", "腰线", "裙摆", "面料"],
            _ => ["领口", "门襟", "拉链", "纽扣", "袖口", "下摆", "图案", "面料"]
        };
        if (!terms.Any(term => prompt.Contains(term, StringComparison.Ordinal)))
        {
            errors.Add("近景没有拍 SKU 细节：至少出现一个 " + string.Join("/", terms));
        }

        if (IsTop(category))
        {
            if (prompt.Contains("下半身先行", StringComparison.Ordinal) ||
                prompt.Contains("腿部走路", StringComparison.Ordinal))
            {
                if (!terms.Any(term => prompt.Contains(term, StringComparison.Ordinal)))
                {
                    errors.Add("上装/外套的近景和第一镜不能以裤腿/鞋为主，要拍上衣细节");
                }
            }
        }

        return errors;
    }

    static bool LastShotIsHighlight(IReadOnlyList<string> shots)
    {
        return shots.Count > 0 && !shots.Take(shots.Count - 1).Any(shot => shot.Contains("记忆点", StringComparison.Ordinal));
    }

    static List<string> EndingFailures(string prompt, Ending ending, bool highlightIsLast)
    {
        // 限定“最后一镜”而非整段正文，避免前面镜头里的词把结尾误判为命中
        Match lastShot = Regex.Matches(prompt, @"镜头\s*\d+").Cast<Match>().LastOrDefault();
        string tail = lastShot is null ? "" : prompt[lastShot.Index..];
        string head = lastShot is null ? prompt : prompt[..lastShot.Index];

        var errors = new List<string>();
        if (highlightIsLast)
        {
            if (head.Contains("记忆点", StringComparison.Ordinal) || head.Contains("高光", StringComparison.Ordinal))
            {
                errors.Add("记忆点只能放在最后一镜，前面的镜头不要写“记忆点/高光”");
            }

            if (ending.Id is "E03" or "E04" && HasPositiveSlow(tail))
            {
                errors.Add("结尾是遮镜头，最后一镜不要用慢动作");
            }
        }

        bool matches = ending.Id switch
        {
            "E02" => tail.Contains("走远", StringComparison.Ordinal) || tail.Contains("走开", StringComparison.Ordinal) || tail.Contains("走出画面", StringComparison.Ordinal) || tail.Contains("不回头", StringComparison.Ordinal),
            "E03" => (tail.Contains("手", StringComparison.Ordinal) || tail.Contains("前臂", StringComparison.Ordinal) || tail.Contains("手臂", StringComparison.Ordinal) || tail.Contains("袖口", StringComparison.Ordinal))
                     && (tail.Contains("遮", StringComparison.Ordinal) || tail.Contains("挡", StringComparison.Ordinal)),
            "E04" => (tail.Contains("包", StringComparison.Ordinal) || tail.Contains("外套", StringComparison.Ordinal)) && (tail.Contains("遮", StringComparison.Ordinal) || tail.Contains("挡", StringComparison.Ordinal)),
            "E05" => tail.Contains("整理", StringComparison.Ordinal) || tail.Contains("换肩", StringComparison.Ordinal) || tail.Contains("提包", StringComparison.Ordinal),
            "E06" => tail.Contains("背对", StringComparison.Ordinal) || tail.Contains("转身背", StringComparison.Ordinal),
            _ => true
        };
        if (!matches)
        {
            errors.Add("最后一镜没有按结尾收尾：" + ending.Action);
        }

        return errors;
    }

    static bool HasPositiveSlow(string text)
    {
        foreach (string needle in new[] { "慢动作", "0.5 倍", "0.5倍" })
        {
            int index = 0;
            while ((index = text.IndexOf(needle, index, StringComparison.Ordinal)) >= 0)
            {
                string before = text[Math.Max(0, index - 8)..index];
                if (!before.Contains('不') && !before.Contains('无') && !before.Contains('勿') &&
                    !before.Contains("禁止", StringComparison.Ordinal) && !before.Contains("避免", StringComparison.Ordinal) &&
                    !before.Contains("没有", StringComparison.Ordinal))
                {
                    return true;
                }

                index += needle.Length;
            }
        }

        return false;
    }

    static bool ContainsEntry(string prompt, string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return true;
        }

        // 基础库里没有这个条目（Describe 原样返回代号）时不校验。
        if (OotdPlanner.Describe(id).Equals(id, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return OotdPlanner.MatchTokens(id).Any(token => prompt.Contains(token, StringComparison.Ordinal));
    }

    static int CountOccurrences(string text, string needle)
    {
        int count = 0;
        int index = 0;
        while ((index = text.IndexOf(needle, index, StringComparison.Ordinal)) >= 0)
        {
            count++;
            index += needle.Length;
        }

        return count;
    }

    static string StripFence(string raw)
    {
        string text = (raw ?? "").Trim();
        if (text.StartsWith("```", StringComparison.Ordinal))
        {
            int newline = text.IndexOf('\n');
            if (newline >= 0)
            {
                text = text[(newline + 1)..];
            }

            if (text.TrimEnd().EndsWith("```", StringComparison.Ordinal))
            {
                text = text.TrimEnd();
                text = text[..^3];
            }
        }

        // The prompt is written in JSON mode (OotdPlanner.AuthorPromptAsync), so it can come as {"prompt":"…"}.
        try
        {
            if (text.StartsWith('{') && JsonNode.Parse(text)?["prompt"] is JsonValue wrapped && wrapped.TryGetValue(out string? unwrapped))
            {
                text = unwrapped;
            }
        }
        catch (JsonException)
        {
        }

        return text.Trim();
    }

    static string Text(JsonObject? node, string key)
    {
        JsonNode? value = node?[key];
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
            return value.ToJsonString().Trim('"');
        }
    }

    sealed record Choreography(string Id, string Master, string[] Shots);
    sealed record Ending(string Id, string Action, string LastFrame);
}

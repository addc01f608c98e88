/*
 * Holds the fixed list of tours the shell offers and looks them up by id or by page tag. Each
 * definition gives its id, title, page tag and whether to skip steps already satisfied, then its
 * steps. Each step names a target control and, optionally, the observation that completes it. Only
 * the account tour has a null page, and only it skips satisfied steps.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>The guided tours the shell offers, one per main task.</summary>
public static class GuidedTours
{
    /// <summary>
    /// Order matters for lookups, because Find and ForDestination return the first match. The photo
    /// and flatlay tours both use the shoot-photo page, so ForDestination for that tag always gives
    /// the photo tour. Steps without a Requires value, such as settings and generate, are passed by
    /// hand, and Advance moves past them without any observation.
    /// </summary>
    public static IReadOnlyList<GuidedTourDefinition> All { get; } =
    [
        new("account", "登录或注册", null, true,
        [
            new("sign-in", "登录账号", "点右上角的账号按钮，用邮箱登录；没有账号时用管理员给的邀请码注册。", "AccountButton", "account.signed-in"),
            new("center", "打开引导中心", "以后随时点这里，选择任务跟着操作。", "GuideCenterButton"),
        ]),
        new("style", "风格拍摄", "studio", false,
        [
            new("materials", "添加商品图", "上传同一件商品的 1–7 张照片。", "StudioMaterials", "style.materials"),
            new("identity", "选择模特", "保留照片里的人，或从模特库挑一位。", "StudioModelPicker", "style.identity"),
            new("styles", "选择风格", "勾选一个或几个拍摄风格。", "StudioStylePicker", "style.selected"),
            new("settings", "拍摄设置", "按需要调整比例、清晰度和张数。", "StudioShotSettings"),
            new("generate", "开始拍摄", "确认费用后开始生成。", "StudioGenerateButton"),
        ]),
        new("photo", "模特图", "shoot-photo", false,
        [
            new("materials", "添加服装图", "上传要穿到模特身上的服装照片。", "ImagePreviewCard", "photo.materials"),
            new("identity", "选择人物", "选一位模特，或用照片里的人。", "AppearanceCard", "photo.identity"),
            new("reference", "参考图", "可选：上传想要的姿势或场景。", "ReferenceImageCard", "photo.reference"),
            new("settings", "拍摄设置", "调整比例、清晰度和张数。", "PhotoSettings"),
            new("generate", "开始生成", "确认费用后开始生成。", "GenerateButton"),
        ]),
        new("flatlay", "商品平铺图", "shoot-photo", false,
        [
            new("mode", "切换到商品图", "选择商品图模式。", "FlatLayMode", "flatlay.mode"),
            new("materials", "添加商品图", "上传商品照片。", "ImagePreviewCard", "flatlay.materials"),
            new("reference", "参考图", "可选：上传想要的摆放或背景。", "FlatLayReferenceCard", "flatlay.reference"),
            new("generate", "开始生成", "确认费用后开始生成。", "GenerateButton"),
        ]),
        new("video", "商品视频", "shoot-video", false,
        [
            new("materials", "添加图片", "上传服装或模特照片。", "ImagePreviewCard", "video.materials"),
            new("identity", "选择人物", "选一位模特，或用照片里的人。", "AppearanceCard", "video.identity"),
            new("reference", "参考视频", "可选：上传想模仿的动作视频。", "ReferenceVideoCard", "video.reference"),
            new("generate", "开始生成", "确认费用后开始生成。", "GenerateButton"),
        ]),
        new("models", "模特库", "models", false,
        [
            new("select", "选中模特", "点一张模特卡片，用右下角的“…”编辑或换装。", "ModelActionsButton", "models.selected"),
        ]),
    ];

    /// <summary>
    /// Null when no tour has that id; ids are matched case-sensitively.
    /// </summary>
    public static GuidedTourDefinition? Find(string id) => All.FirstOrDefault(tour => tour.Id == id);

    /// <summary>The tour for a page's navigation tag, or null when that page has none.</summary>
    public static GuidedTourDefinition? ForDestination(string destination) =>
        All.FirstOrDefault(tour => tour.Destination == destination);
}

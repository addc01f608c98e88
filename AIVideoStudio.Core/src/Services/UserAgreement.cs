namespace AIVideoStudio.Core.Services;

/// <summary>The user agreement shown at registration and from the shell's footer.</summary>
public static class UserAgreement
{
    public const string Text = """
        《用户协议》

        1. 账号：账号由管理员开通或凭邀请码注册，仅限本人或所属团队使用；请妥善保管密码，账号下的操作视为本人操作。
        2. 素材：上传的商品图、人物照片、参考图与视频须为您拥有或已获授权的内容；涉及他人肖像的，须事先取得本人同意。
        3. 生成内容：AI 生成的图片与视频仅供您的商品展示与推广使用；发布前请自行核对，不得用于违法、侵权或误导消费者的用途。
        4. 费用：按次计费的功能在提交前显示费用，确认后从账户余额扣除；任务失败时按页面说明结算或释放预授权。
        5. 数据：素材与生成结果保存在本机所选的数据目录；提交云端处理的文件仅用于完成该任务。
        6. 变更：协议更新后会在软件内提示；继续使用即表示同意更新后的协议。
        """;
}

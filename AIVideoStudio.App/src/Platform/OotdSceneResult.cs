namespace AIVideoStudio.App.Platform
{
    /// <summary>
    /// 一张场景图的结果：对应的造型序号、图片路径和人设名。
    /// </summary>
    public sealed record OotdSceneResult(int LookIndex, string Path, string Persona);
}

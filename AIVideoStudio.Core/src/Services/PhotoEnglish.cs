namespace AIVideoStudio.Core.Services;

/// <summary>Image prompts are written in English; Chinese text in them is a mistake to catch before sending.</summary>
public static class PhotoEnglish
{
    public static bool ContainsChinese(string? text) =>
        text is not null && text.Any(c => c is >= '\u4e00' and <= '\u9fff' or >= '\u3400' and <= '\u4dbf');

    /// <summary>Throws when <paramref name="prompt"/> is empty or holds Chinese.</summary>
    public static void Validate(string prompt)
    {
        if (string.IsNullOrWhiteSpace(prompt)) throw new InvalidOperationException("图像提示词为空。");
        if (ContainsChinese(prompt)) throw new InvalidOperationException("图像提示词必须是英文，当前包含中文。");
    }
}

using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Draft calibrations from AI rulers, and the key of a blank's L size chart.</summary>
public static class PrintCalibrationDefaults
{
    /// <summary>Where the printable box starts below the neck line, and how much of the L length it covers.</summary>
    private const double TopBelowNeckCm = 5, LengthShare = 0.6, ChestShare = 0.8;

    /// <summary>
    /// A calibration drafted from AI rulers, not yet confirmed. The box spans the given left and
    /// right (in thousandths of the photo width, as approved faces store them) or 80 % of the chest
    /// width around the centre line, from 5 cm below the neck over 60 % of the L length.
    /// </summary>
    public static LPrintCalibrationState CreateDraft(double width, double height, double lengthCm, double chestCm, double centerX, double neckY,
        LPrintReference chest, LPrintReference length, double? left, double? right)
    {
        var state = new LPrintCalibrationState(width, height, lengthCm, chestCm);
        state.MeasureChest(chest.X1, chest.Y1, chest.X2, chest.Y2);
        state.MeasureLength(length.X1, length.Y1, length.X2, length.Y2);
        var half = chestCm * ChestShare / 2 * state.PixelsPerCm;
        var top = neckY + TopBelowNeckCm * state.PixelsPerCmY;
        state.Change(value => value with
        {
            CenterX = centerX,
            NeckY = neckY,
            Left = left is { } l ? l / 1000 * width : centerX - half,
            Right = right is { } r ? r / 1000 * width : centerX + half,
            Top = top,
            Bottom = top + lengthCm * LengthShare * state.PixelsPerCmY,
        }, false);
        return state;
    }

    /// <summary>A short key of the L length and chest width, stored with calibrations to tell when the chart changed.</summary>
    public static string SizeChartHash(double lengthCm, double chestCm) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(
            string.Create(CultureInfo.InvariantCulture, $"L|{lengthCm:0.##}|{chestCm:0.##}"))))[..16];
}

using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The calibration of one face of one colour of a blank on its photo, against the blank's L size:
/// the chest-width and length rulers give the scale in pixels per cm, and the centre line, neck
/// line and printable box say where prints may go. Geometry edits keep an undo history; any edit
/// withdraws the approval, which <see cref="Confirm"/> grants only to a complete calibration.
/// </summary>
public sealed class LPrintCalibrationState
{
    private readonly Stack<PrintCalibrationValue> _undo = new(), _redo = new();

    public LPrintCalibrationState(double width, double height, double lengthCm, double chestCm) : this(width, height, null)
    {
        SetDimensions(lengthCm, chestCm);
    }

    public LPrintCalibrationState(double width, double height, PrintCalibrationValue? value)
    {
        Width = width;
        Height = height;
        Value = Clamp(value ?? new PrintCalibrationValue { CenterX = width / 2, Right = width, Bottom = height });
    }

    public double Width { get; }
    public double Height { get; }
    public PrintCalibrationValue Value { get; private set; }
    public LPrintReference ChestReference { get; private set; }
    public LPrintReference LengthReference { get; private set; }
    public double ChestCm { get; private set; }
    public double LengthCm { get; private set; }
    /// <summary>The user has checked that the photo shows the L size.</summary>
    public bool ImageConfirmed { get; private set; }
    /// <summary>The id of the photo file this calibration was loaded for.</summary>
    public string? AssetHash { get; private set; }

    public double PixelsPerCm => ChestCm > 0 && ChestReference != default ? ChestReference.Length / ChestCm : 0;
    public double PixelsPerCmY => LengthCm > 0 && LengthReference != default ? LengthReference.Length / LengthCm : 0;

    /// <summary>The photo has a size and the L chest width and length are known, so rulers can give a scale.</summary>
    public bool CanAnchor => Width > 0 && Height > 0 && ChestCm > 0 && LengthCm > 0;

    public bool CanConfirm => MissingForConfirm() is null;

    public void SetDimensions(double lengthCm, double chestCm)
    {
        if (lengthCm == LengthCm && chestCm == ChestCm) return;
        LengthCm = Math.Max(0, lengthCm);
        ChestCm = Math.Max(0, chestCm);
        Withdraw();
    }

    public void MeasureChest(double x1, double y1, double x2, double y2)
    {
        ChestReference = new LPrintReference(x1, y1, x2, y2);
        Withdraw();
    }

    public void MeasureLength(double x1, double y1, double x2, double y2)
    {
        LengthReference = new LPrintReference(x1, y1, x2, y2);
        Withdraw();
    }

    public void SetImageConfirmed(bool confirmed)
    {
        ImageConfirmed = confirmed;
        if (!confirmed) Withdraw();
    }

    /// <summary>Applies an edit, kept inside the photo; <paramref name="checkpoint"/> makes it one undo step. Moved geometry loses its approval.</summary>
    public void Change(Func<PrintCalibrationValue, PrintCalibrationValue> edit, bool checkpoint)
    {
        if (checkpoint) Checkpoint();
        var next = Clamp(edit(Value));
        Value = next.SameGeometry(Value) ? next : next with { Approved = false };
    }

    public void Checkpoint()
    {
        _undo.Push(Value);
        _redo.Clear();
    }

    public void Undo()
    {
        if (_undo.Count == 0) return;
        _redo.Push(Value);
        Value = _undo.Pop();
    }

    public void Redo()
    {
        if (_redo.Count == 0) return;
        _undo.Push(Value);
        Value = _redo.Pop();
    }

    /// <summary>Approves the calibration, recording the scale and measurements it holds for; throws with what is missing.</summary>
    public void Confirm()
    {
        if (MissingForConfirm() is { } missing) throw new InvalidOperationException(missing);
        Value = Value with
        {
            Approved = true, PixelsPerCm = PixelsPerCm, PixelsPerCmY = PixelsPerCmY, ChestCm = ChestCm, LengthCm = LengthCm,
            ImageWidth = Width, ImageHeight = Height,
        };
    }

    /// <summary>
    /// Takes stored geometry (center_x, neck_y, printable_box, the two references, confirmations)
    /// or an AI detection ("candidates", the first of which is used). Stored approval counts only
    /// for a version-3 calibration of this same file and photo size.
    /// </summary>
    public void Load(JsonObject geometry)
    {
        var source = geometry["candidates"] is JsonArray { Count: > 0 } candidates && candidates[0] is JsonObject first ? first : geometry;
        if (geometry["file_id"]?.ToString() is { Length: > 0 } fileId) AssetHash = fileId;
        var value = Value;
        value.CenterX = Number(source["center_x"], value.CenterX);
        value.NeckY = Number(source["neck_y"], value.NeckY);
        if (source["printable_box"] is JsonArray { Count: 4 } box)
            (value.Left, value.Top, value.Right, value.Bottom) = (Number(box[0], 0), Number(box[1], 0), Number(box[2], Width), Number(box[3], Height));
        if (Reference(source["chest_reference"]) is { } chest) ChestReference = chest;
        if (Reference(source["length_reference"]) is { } length) LengthReference = length;
        ImageConfirmed = geometry["l_image_confirmed"]?.ToString() == "true";
        var trusted = Number(geometry["calibration_version"], 0) == 3 && geometry["source_file_id"]?.ToString() == AssetHash
            && Number(geometry["image_width"], 0) == Width && Number(geometry["image_height"], 0) == Height;
        Value = Clamp(value) with { Approved = trusted && geometry["approved"]?.ToString() == "true" };
    }

    /// <summary>Fills what a new photo has not got yet: the centre line in the middle and the whole photo as printable box.</summary>
    public void Initialize()
    {
        var value = Value;
        if (value.CenterX <= 0) value.CenterX = Width / 2;
        if (value.Right <= value.Left || value.Bottom <= value.Top) (value.Left, value.Top, value.Right, value.Bottom) = (0, 0, Width, Height);
        Value = Clamp(value);
    }

    /// <summary>After an AI draft: lines and box are kept inside the photo and the box starts below the neck line.</summary>
    public void EnsureAnchored()
    {
        Initialize();
        var value = Value;
        if (value.Top < value.NeckY && value.NeckY < value.Bottom) value.Top = value.NeckY;
        Value = Clamp(value) with { Approved = false };
    }

    private string? MissingForConfirm() =>
        !ImageConfirmed ? "请先核对并确认底图是 L 码。"
        : ChestCm <= 0 || LengthCm <= 0 ? "请先填写款级 L 码衣长和平铺胸宽。"
        : PixelsPerCm <= 0 ? "请绘制胸宽尺线。"
        : PixelsPerCmY <= 0 ? "请绘制衣长尺线。"
        : Value.Right <= Value.Left || Value.Bottom <= Value.Top ? "可印区为空，请重新框选。"
        : Value.NeckY >= Value.Bottom ? "领口线必须在可印区底边之上。"
        : null;

    private void Withdraw() => Value = Value with { Approved = false };

    private PrintCalibrationValue Clamp(PrintCalibrationValue value) => value with
    {
        CenterX = Math.Clamp(value.CenterX, 0, Width),
        NeckY = Math.Clamp(value.NeckY, 0, Height),
        Left = Math.Clamp(value.Left, 0, Width),
        Right = Math.Clamp(value.Right, 0, Width),
        Top = Math.Clamp(value.Top, 0, Height),
        Bottom = Math.Clamp(value.Bottom, 0, Height),
    };

    private static double Number(JsonNode? node, double fallback) =>
        double.TryParse(node?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : fallback;

    private static LPrintReference? Reference(JsonNode? node) =>
        node is JsonObject reference && reference["x1"] is not null
            ? new LPrintReference(Number(reference["x1"], 0), Number(reference["y1"], 0), Number(reference["x2"], 0), Number(reference["y2"], 0))
            : null;
}

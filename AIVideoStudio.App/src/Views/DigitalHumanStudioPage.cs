/*
 * Wires the editor controls so that each user edit ends in ParameterChanged, which redraws the
 * figure and refreshes control state. Changes made in code (gender defaults, body presets, loading
 * a spec) set the shared _applying flag so the handlers don't set each other off or flip the
 * preset to "custom". CurrentSpec reads the controls into a DigitalHumanSpec and ApplySpec writes
 * one back. UpdateFigure derives measurements from that spec for the drawing and the labels, and
 * MatchesGenerated compares the current state with the last result for the same job.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Views;

/// <summary>Parametric digital-human editor; model + photos + generation state line.</summary>
public sealed partial class DigitalHumanStudioPage : Page
{
    private void WireControls()
    {
        _name.TextChanged += (_, _) => UpdateControls();
        _gender.SelectionChanged += (_, _) =>
        {
            if (_applying) return;
            // With no job loaded, the gender defaults still apply. For a loaded job that is not a
            // digital human, changing gender leaves height and body values alone.
            if (_job?.IsDigitalHuman ?? true) ApplyGenderBodyDefaults();
            ParameterChanged();
        };
        _height.ValueChanged += (_, _) => ParameterChanged();
        _identity.SelectionChanged += (_, _) => ParameterChanged();
        _makeup.SelectionChanged += (_, _) => ParameterChanged();
        _hairstyle.SelectionChanged += (_, _) => ParameterChanged();
        _hairColor.SelectionChanged += (_, _) => ParameterChanged();
        _notes.TextChanged += (_, _) => ParameterChanged();
        _authorized.Checked += (_, _) => UpdateControls();
        _authorized.Unchecked += (_, _) => UpdateControls();
        _view.SelectionChanged += (_, _) => UpdateFigure();
        _angle.SelectionChanged += (_, _) => UpdateFigure();
        _guides.Checked += (_, _) => UpdateFigure();
        _guides.Unchecked += (_, _) => UpdateFigure();
        _bodyPreset.SelectionChanged += (_, _) =>
        {
            if (_applying) return;
            var preset = Selected(_bodyPreset, "natural");
            // Each array is in the order shoulder, bust, waist, hip, leg, matching the key loop
            // below; "pear" sets hip to 9, for example. "natural" and any unknown name give all
            // zeros.
            int[] values = preset switch
            {
                "slender" => [-3, -3, -4, -2, 6],
                "athletic" => [6, 2, 1, 0, 1],
                "fuller" => [2, 6, 7, 7, 0],
                "pear" => [-1, -2, 4, 9, 0],
                _ => [0, 0, 0, 0, 0],
            };
            // "custom" keeps the current slider values and only triggers the redraw.
            if (preset != "custom")
            {
                // Without the flag, each slider write would run the slider handler, which selects
                // "custom" again and redraws five times.
                _applying = true;
                int index = 0;
                foreach (string key in new[] { "shoulder", "bust", "waist", "hip", "leg" })
                    _sliders[key].Value = values[index++];
                _applying = false;
            }
            ParameterChanged();
        };
        foreach (var (key, slider) in _sliders)
            slider.ValueChanged += (_, _) =>
            {
                if (_applying) return;
                // Only the five body sliders switch the preset to "custom"; head and makeup
                // intensity leave it as it is.
                if (key is "shoulder" or "bust" or "waist" or "hip" or "leg")
                {
                    _applying = true;
                    Select(_bodyPreset, "custom");
                    _applying = false;
                }
                ParameterChanged();
            };
        _figure.AdjustmentRequested += (key, value) =>
        {
            // A drag on the figure is ignored unless editing is allowed and the body module is
            // open. The value is clamped to -10..10, and writing it fires the slider handler,
            // which marks the preset "custom" and redraws.
            if (CanEdit && _module == "body") _sliders[key].Value = Math.Clamp(value, -10, 10);
        };
    }

    /// <summary>
    /// "MALE" gives 180; any other value, including the "FEMALE" fallback, gives 172.
    /// </summary>
    private static int DefaultHeight(string gender) => gender == "MALE" ? 180 : 172;

    private void ApplyGenderBodyDefaults()
    {
        // The try/finally clears the flag even if a setter throws. The head slider resets to 100
        // while the body sliders reset to 0.
        _applying = true;
        try
        {
            _height.Value = DefaultHeight(Selected(_gender, "FEMALE"));
            Select(_bodyPreset, "natural");
            foreach (string key in new[] { "shoulder", "bust", "waist", "hip", "leg" })
                _sliders[key].Value = 0;
            _sliders["head"].Value = 100;
        }
        finally { _applying = false; }
    }

    /// <summary>
    /// Slider values are truncated by the int cast. A non-finite height value falls back to the
    /// gender default. A blank source model id becomes null, so the spec compares equal whether the
    /// id was empty or absent.
    /// </summary>
    private DigitalHumanSpec CurrentSpec() => DigitalHumanMeasurements.WithMeasurements(new()
    {
        Gender = Selected(_gender, "FEMALE"),
        HeightCm = double.IsFinite(_height.Value) ? (int)Math.Round(_height.Value) : DefaultHeight(Selected(_gender, "FEMALE")),
        BodyPreset = Selected(_bodyPreset, "natural"),
        Shoulder = (int)_sliders["shoulder"].Value,
        Bust = (int)_sliders["bust"].Value,
        Waist = (int)_sliders["waist"].Value,
        Hip = (int)_sliders["hip"].Value,
        Leg = (int)_sliders["leg"].Value,
        HeadScale = (int)_sliders["head"].Value,
        MakeupPreset = Selected(_makeup, "natural"),
        MakeupIntensity = (int)_sliders["intensity"].Value,
        Hairstyle = Selected(_hairstyle, "preserve"),
        HairColor = Selected(_hairColor, "preserve"),
        Notes = _notes.Text.Trim(),
        SourceModelId = string.IsNullOrEmpty(_sourceModelId) ? null : _sourceModelId,
    });

    /// <summary>
    /// Every control write happens under _applying, so no handler calls ParameterChanged. The
    /// figure is redrawn once after the flag is cleared.
    /// </summary>
    private void ApplySpec(DigitalHumanSpec spec)
    {
        _applying = true;
        try
        {
            Select(_gender, spec.Gender);
            _height.Value = spec.HeightCm;
            Select(_bodyPreset, spec.BodyPreset);
            _sliders["shoulder"].Value = spec.Shoulder;
            _sliders["bust"].Value = spec.Bust;
            _sliders["waist"].Value = spec.Waist;
            _sliders["hip"].Value = spec.Hip;
            _sliders["leg"].Value = spec.Leg;
            _sliders["head"].Value = spec.HeadScale;
            _sliders["intensity"].Value = spec.MakeupIntensity;
            Select(_makeup, spec.MakeupPreset);
            Select(_hairstyle, spec.Hairstyle);
            Select(_hairColor, spec.HairColor);
            _notes.Text = spec.Notes;
            // A null id is stored as "", which CurrentSpec maps back to null.
            _sourceModelId = spec.SourceModelId ?? "";
        }
        finally { _applying = false; }
        UpdateFigure();
    }

    private void SelectModule(string module)
    {
        _module = module;
        foreach (var (key, panel) in _panels) panel.Visibility = key == module ? Visibility.Visible : Visibility.Collapsed;
        foreach (var item in _navigation.Items.OfType<ListBoxItem>())
            if ((string)item.Tag == module && _navigation.SelectedItem != item) _navigation.SelectedItem = item;
        // The face, makeup and hair modules switch to view 1, the head view, and every other
        // module to view 0. The angle resets to front and the right panel scrolls to the top.
        _view.SelectedIndex = module is "face" or "makeup" or "hair" ? 1 : 0;
        _angle.SelectedIndex = 0;
        _rightScroll.ChangeView(null, 0, null);
        UpdateFigure();
    }

    private void ParameterChanged()
    {
        if (_applying) return;
        UpdateFigure();
        UpdateControls();
    }

    private void UpdateFigure()
    {
        // Calls made while fewer than six sliders are registered do nothing, because CurrentSpec
        // indexes the slider table directly.
        if (_sliders.Count < 6) return;
        var spec = CurrentSpec();
        var measurements = DigitalHumanMeasurements.FromSpec(spec);
        // Angle index 1 is side and 2 is back; any other index draws the front.
        string planeValue = _angle.SelectedIndex switch { 1 => "side", 2 => "back", _ => "front" };
        _figure.Update(spec, planeValue, _view.SelectedIndex == 1, CanEdit && _module == "body", _guides.IsChecked == true);
        foreach (var (key, label) in _sliderValues)
        {
            int value = (int)_sliders[key].Value;
            // Body sliders show derived centimetres rather than the raw offset. Unlisted keys show
            // a signed offset: 3 gives "+3", -2 gives "-2", 0 gives "0".
            label.Text = key switch
            {
                "shoulder" => $"{measurements.ShoulderCm:0.0} cm",
                "bust" => $"{measurements.BustCm:0.0} cm",
                "waist" => $"{measurements.WaistCm:0.0} cm",
                "hip" => $"{measurements.HipCm:0.0} cm",
                "leg" => $"{measurements.InseamCm:0.0} cm",
                "head" => $"{measurements.HeadCm:0.0} cm · {measurements.HeadRatio:0.0} 头身",
                "intensity" => $"{value}%",
                _ => value.ToString("+0;-0;0"),
            };
        }
        // Uses the preset item's display text, with a fixed label when nothing is selected.
        string preset = (_bodyPreset.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "自然身形";
        _summary.Text = $"目标 {spec.HeightCm} cm · {preset} · 肩 {measurements.ShoulderCm:0.0} / 腰 {measurements.WaistCm:0.0} / 臀 {measurements.HipCm:0.0} cm";
        _stageHint.Text = _view.SelectedIndex == 1
            ? "头部与妆发比例示意。不会实时修改真实照片。"
            : (_angle.SelectedIndex == 0 && _module == "body"
                ? "拖动肩、腰、臀控制点，或使用右侧滑杆；实际外观以生成结果为准。"
                : "多角度比例示意；实际外观以生成结果为准。");
    }

    private bool MatchesGenerated()
    {
        // There is no match without a job or a result, or when the result belongs to another job.
        if (_job == null || _generated == null || _generated.JobId != _job.JobId) return false;
        // For digital-human jobs, the whole spec (record equality) and the identity choice must
        // both still equal the stored ones.
        if (_job.IsDigitalHuman && (CurrentSpec() != _generated.Spec || Selected(_identity, "preserve") != _generated.Identity)) return false;
        // Each source recorded at generation must still have the same hash and source model id;
        // null on both sides counts as equal.
        foreach (var pair in _generated.Sources)
        {
            string kind = pair.Key;
            var current = _slots[kind].Source;
            var generated = pair.Value;
            if (current?.Sha256 != generated?.Sha256 || current?.SourceModelId != generated?.SourceModelId) return false;
        }
        if (!_job.IsDigitalHuman)
        {
            // For other jobs, gender is excluded by copying the stored gender into the current
            // spec before comparing. A missing stored spec is replaced by a default spec carrying
            // the job's gender.
            var generatedSpec = _generated.Spec ?? new DigitalHumanSpec { Gender = _job.Gender };
            if (CurrentSpec() with { Gender = generatedSpec.Gender } != generatedSpec) return false;
        }
        return true;
    }
}

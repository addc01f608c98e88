/*
 * Small helper objects whose event handlers connect size chart rows and calibration number fields
 * to their dialog session. Row editors write edits straight into the row's JSON node, while
 * calibration fields push changes into the session's state and then redraw. CopyScale maps one
 * calibration onto another image by scaling its coordinates.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
    private sealed class SizeChartRow
    {
        public JsonNode row;
        public BlankCalibrationDialog session;

        internal void Remove()
        {
            // After the row's node is removed from the chart, the chart is re-rendered so its
            // editor disappears.
            session.sizeChart.Remove(row);
            session.RenderSizeChart();
        }
    }

    private sealed class SizeChartRowEditor
    {
        public TextBox label;
        public NumberBox length;
        public NumberBox chest;
        public bool fixedL;
        public SizeChartRow owner;

        internal void LabelChanged(object sender, TextChangedEventArgs e)
        {
            owner.row["size"] = label.Text.Trim();
        }

        internal void ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            // A cleared NumberBox gives a non-finite value, which is stored as JSON null instead
            // of a number.
            owner.row["length_cm"] = double.IsFinite(length.Value) ? JsonValue.Create(length.Value) : null;
            owner.row["chest_width_cm"] = double.IsFinite(chest.Value) ? JsonValue.Create(chest.Value) : null;
            // Only the fixed L row re-applies the reference size, so edits to other sizes leave
            // the calibration scale unchanged.
            if (fixedL) owner.session.ApplyReferenceSize();
        }
    }

    private sealed class CalibrationField
    {
        public NumberBox n;
        public BlankCalibrationDialog session;

        internal void ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            // Changes are ignored while the session switches, before any state exists, or while
            // the box holds no finite number.
            if (session.switching || session.state == null || !double.IsFinite(n.Value)) return;
            session.state.Change(session.ReadFields, true);
            session.Refresh();
            session.editor.Draw();
            session.ShowState();
        }
    }

    private sealed class CopySource
    {
        public LPrintCalibrationState source;
    }

    private sealed class CopyScale
    {
        public double sx;
        public double sy;
        public CopySource copy;

        /// <summary>
        /// Horizontal values are scaled by sx and vertical ones by sy, and every other field keeps
        /// v's value; for example, a source CenterX of 500 with sx 2 becomes 1000.
        /// </summary>
        internal PrintCalibrationValue Apply(PrintCalibrationValue v)
        {
            var next = v;
            next.CenterX = copy.source.Value.CenterX * sx;
            next.NeckY = copy.source.Value.NeckY * sy;
            next.Left = copy.source.Value.Left * sx; next.Top = copy.source.Value.Top * sy;
            next.Right = copy.source.Value.Right * sx;
            next.Bottom = copy.source.Value.Bottom * sy;
            return next;
        }
    }
}

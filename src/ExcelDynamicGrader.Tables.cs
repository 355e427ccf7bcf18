/*
 * Lookup tables that turn value1 keywords into the Excel constants they accept: CHART for
 * ChartTypeIs, PAT for FillPatternIs and XLLS for the styles BorderStyleIs does not decide by
 * weight. Keys are matched exactly with the default case-sensitive comparer, and a missing key
 * makes the check fail.
 */
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer {
    internal static partial class ExcelDynamicGrader {
        /// <summary>
        /// Family keys such as "column", "bar", "line" and "pie" accept every variant listed for
        /// that family, including stacked and 3-D forms, while specific keys such as
        /// "column_stacked" accept a single constant. A chart passes when its ChartType appears in
        /// the array for the key.
        /// </summary>
        private static readonly Dictionary<string, int[]> CHART = new Dictionary<string, int[]> {
            { "column", new[] { GradeKit.XLC.XlColumnClustered, GradeKit.XLC.XlColumnStacked, GradeKit.XLC.XlColumnStacked100,
                                GradeKit.XLC.XlColumnClustered3D, 55 /*xl3DColumnStacked*/, 56 /*xl3DColumnStacked100*/, GradeKit.XLC.XlColumn3D } },
            { "column_clustered", new[] { GradeKit.XLC.XlColumnClustered } },
            { "column_stacked", new[] { GradeKit.XLC.XlColumnStacked } },
            { "column_stacked100", new[] { GradeKit.XLC.XlColumnStacked100 } },
            { "3d_column_clustered", new[] { GradeKit.XLC.XlColumnClustered3D } },
            { "3d_column", new[] { GradeKit.XLC.XlColumn3D } },
            { "bar", new[] { GradeKit.XLC.XlBarClustered, GradeKit.XLC.XlBarStacked, GradeKit.XLC.XlBarStacked100, GradeKit.XLC.XlBarClustered3D,
                             61 /*xl3DBarStacked*/, 62 /*xl3DBarStacked100*/ } },
            { "bar_clustered", new[] { GradeKit.XLC.XlBarClustered } },
            { "bar_stacked", new[] { GradeKit.XLC.XlBarStacked } },
            { "bar_stacked100", new[] { GradeKit.XLC.XlBarStacked100 } },
            { "3d_bar_clustered", new[] { GradeKit.XLC.XlBarClustered3D } },
            { "line", new[] { GradeKit.XLC.XlLine, GradeKit.XLC.XlLineMarkers, GradeKit.XLC.XlLineStacked, GradeKit.XLC.XlLineStacked100, GradeKit.XLC.XlLine3D, GradeKit.XLC.XlLineMarkersStacked,
                              67 /*xlLineMarkersStacked100*/ } },
            { "line_simple", new[] { GradeKit.XLC.XlLine } },
            { "line_markers", new[] { GradeKit.XLC.XlLineMarkers } },
            { "line_stacked", new[] { GradeKit.XLC.XlLineStacked } },
            { "3d_line", new[] { GradeKit.XLC.XlLine3D } },
            { "pie", new[] { GradeKit.XLC.XlPie, GradeKit.XLC.XlPieExploded, GradeKit.XLC.XlPie3D, 70 /*xl3DPieExploded*/, GradeKit.XLC.XlPieOfPie, GradeKit.XLC.XlBarOfPie } },
            { "pie_simple", new[] { GradeKit.XLC.XlPie } },
            { "pie_exploded", new[] { GradeKit.XLC.XlPieExploded } },
            { "3d_pie", new[] { GradeKit.XLC.XlPie3D } },
            { "doughnut", new[] { GradeKit.XLC.XlDoughnut, GradeKit.XLC.XlDoughnutExploded } },
            { "area", new[] { GradeKit.XLC.XlArea, GradeKit.XLC.XlAreaStacked, GradeKit.XLC.XlAreaStacked100, GradeKit.XLC.XlArea3D } },
            { "scatter", new[] { GradeKit.XLC.XlXYScatter, GradeKit.XLC.XlXYScatterLines, GradeKit.XLC.XlXYScatterLinesNoMarkers,
                                 GradeKit.XLC.XlXYScatterSmooth, GradeKit.XLC.XlXYScatterSmoothNoMarkers } },
            { "radar", new[] { GradeKit.XLC.XlRadar, GradeKit.XLC.XlRadarFilled, GradeKit.XLC.XlRadarMarkers } }
        };

        /// <summary>
        /// Keys are the fill pattern names value1 may use; each maps to one Interior.Pattern code,
        /// and FillPatternIs needs an exact match.
        /// </summary>
        private static readonly Dictionary<string, int> PAT = new Dictionary<string, int> {
            { "gray75", GradeKit.XLC.XlPatternGray75 }, { "gray50", GradeKit.XLC.XlPatternGray50 }, { "gray25", GradeKit.XLC.XlPatternGray25 },
            { "gray12", GradeKit.XLC.XlPatternGray16 }, { "gray6", 18 /*XlPatternGray8*/ }, { "horizontal", GradeKit.XLC.XlPatternHorizontal },
            { "vertical", GradeKit.XLC.XlPatternVertical }, { "down", GradeKit.XLC.XlPatternDown }, { "up", GradeKit.XLC.XlPatternUp },
            { "checker", GradeKit.XLC.XlPatternChecker }, { "semi_gray75", GradeKit.XLC.XlPatternSemiGray75 },
            { "light_horizontal", GradeKit.XLC.XlPatternLightHorizontal }, { "light_vertical", GradeKit.XLC.XlPatternLightVertical },
            { "light_down", GradeKit.XLC.XlPatternLightDown }, { "light_up", GradeKit.XLC.XlPatternLightUp },
            { "grid", GradeKit.XLC.XlPatternGrid }, { "criss_cross", GradeKit.XLC.XlPatternCrissCross }
        };

        /// <summary>
        /// Only dash, dot and double styles are listed, because thin, medium, thick and hair are
        /// settled by weight in BorderStyleIs before this table is consulted.
        /// </summary>
        private static readonly Dictionary<string, int> XLLS = new Dictionary<string, int> {
            { "dashed", GradeKit.XLC.XlDash }, { "dotted", GradeKit.XLC.XlDot }, { "double", GradeKit.XLC.XlDouble },
            { "dash_dot", GradeKit.XLC.XlDashDot }, { "dash_dot_dot", GradeKit.XLC.XlDashDotDot }, { "slant_dash_dot", GradeKit.XLC.XlSlantDashDot }
        };
    }
}

/*
 * Provides Excel's numeric enumeration values as plain ints, plus two small enums, so code that
 * drives Excel through late binding can compare property values and pass arguments without typed
 * interop. The constants are grouped by the Excel enumeration they come from, and a value read
 * from Excel should be compared only against the group for the property it came from. Several
 * numbers repeat across groups, such as -4142 for no pattern, no colour index and no line style,
 * and -4166 for both a vertical pattern and vertical orientation. A raw number alone therefore
 * cannot tell which setting it means.
 */
namespace ObdeLor.OfficeTrainer
{
    // Excel ke enum constants (Excel ki asli values) — late binding me typed interop nahi hota,
    // isliye ExcelDynamicGrader inhe yahan se padhta hai.
    internal static partial class GradeKit
    {
        /// <summary>
        /// Typed counterparts of XLC.XlSolid and XLC.XlPatternNone hold the same numbers, so either
        /// form works once cast to int for comparison with a late-bound value.
        /// </summary>
        public enum XlPattern { Solid = 1, None = -4142 }
        /// <summary>
        /// None shares -4142 with the pattern and line-style "none" values. Automatic is the value
        /// Excel uses for an automatic colour instead of a palette index.
        /// </summary>
        public enum XlColorIndex { None = -4142, Automatic = -4105 }

        /// <summary>
        /// These are public const int values, so they are copied into callers at compile time, and
        /// changing one means rebuilding every caller that reads it. Groups that share a
        /// declaration line are still separate enumerations: XlUnique, XlAboveAverage and
        /// XlValidateInputOnly are all 0 but belong to different condition or validation settings.
        /// </summary>
        public static class XLC
        {
            // XlChartType
            public const int XlColumnClustered = 51, XlColumnStacked = 52, XlColumnStacked100 = 53, XlColumnClustered3D = 54, XlColumn3D = -4100,
                XlBarClustered = 57, XlBarStacked = 58, XlBarStacked100 = 59, XlBarClustered3D = 60,
                XlLine = 4, XlLineStacked = 63, XlLineStacked100 = 64, XlLineMarkers = 65, XlLineMarkersStacked = 66, XlLine3D = -4101,
                XlPie = 5, XlPieOfPie = 68, XlPieExploded = 69, XlBarOfPie = 71, XlPie3D = -4102,
                XlXYScatter = -4169, XlXYScatterSmooth = 72, XlXYScatterSmoothNoMarkers = 73, XlXYScatterLines = 74, XlXYScatterLinesNoMarkers = 75,
                XlArea = 1, XlAreaStacked = 76, XlAreaStacked100 = 77, XlArea3D = -4098, XlDoughnut = -4120, XlDoughnutExploded = 80,
                XlRadar = -4151, XlRadarMarkers = 81, XlRadarFilled = 82;
            // XlPattern
            public const int XlPatternNone = -4142, XlSolid = 1, XlPatternChecker = 9, XlPatternSemiGray75 = 10, XlPatternLightHorizontal = 11,
                XlPatternLightVertical = 12, XlPatternLightDown = 13, XlPatternLightUp = 14, XlPatternGrid = 15, XlPatternCrissCross = 16,
                XlPatternGray16 = 17, XlPatternGray25 = -4124, XlPatternGray50 = -4125, XlPatternGray75 = -4126,
                XlPatternHorizontal = -4128, XlPatternVertical = -4166, XlPatternDown = -4121, XlPatternUp = -4162;
            // XlColorIndex, XlSheetVisibility, XlPageOrientation, XlPaperSize, XlAxisType
            public const int XlColorIndexNone = -4142, XlSheetVisible = -1, XlPortrait = 1, XlLandscape = 2,
                XlPaperLetter = 1, XlPaperLegal = 5, XlPaperA3 = 8, XlPaperA4 = 9, XlPaperA5 = 11, XlCategory = 1, XlValue = 2;
            // XlDVType
            public const int XlValidateInputOnly = 0, XlValidateWholeNumber = 1, XlValidateDecimal = 2, XlValidateList = 3,
                XlValidateDate = 4, XlValidateTime = 5, XlValidateTextLength = 6, XlValidateCustom = 7;
            // XlBordersIndex, XlLineStyle, XlBorderWeight
            public const int XlEdgeLeft = 7, XlEdgeTop = 8, XlEdgeBottom = 9, XlEdgeRight = 10, XlInsideVertical = 11, XlInsideHorizontal = 12,
                XlContinuous = 1, XlDash = -4115, XlDashDot = 4, XlDashDotDot = 5, XlDot = -4118, XlDouble = -4119, XlSlantDashDot = 13,
                XlLineStyleNone = -4142, XlHairline = 1, XlThin = 2, XlMedium = -4138, XlThick = 4;
            // XlHAlign, XlVAlign, XlOrientation
            public const int XlGeneral = 1, XlLeft = -4131, XlCenter = -4108, XlRight = -4152, XlFill = 5, XlJustify = -4130,
                XlCenterAcrossSelection = 7, XlDistributed = -4117, XlTop = -4160, XlBottom = -4107, XlVertical = -4166;
            // XlUnderlineStyle
            public const int XlUnderlineSingle = 2, XlUnderlineDouble = -4119, XlUnderlineStyleSingleAccounting = 4, XlUnderlineStyleDoubleAccounting = 5;
            // XlLegendPosition
            public const int XlLegendPositionBottom = -4107, XlLegendPositionCorner = 2, XlLegendPositionLeft = -4131,
                XlLegendPositionRight = -4152, XlLegendPositionTop = -4160;
            // XlFormatConditionType, XlFormatConditionOperator, XlDupeUnique, XlTopBottom, XlAboveBelow
            public const int XlCellValue = 1, XlExpression = 2, XlColorScale = 3, XlDataBar = 4, XlTop10 = 5, XlIconSets = 6,
                XlUniqueValues = 8, XlTextString = 9, XlBlanksCondition = 10, XlAboveAverageCondition = 12,
                XlBetween = 1, XlNotBetween = 2, XlEqual = 3, XlNotEqual = 4, XlGreater = 5, XlLess = 6, XlGreaterEqual = 7, XlLessEqual = 8,
                XlUnique = 0, XlDuplicate = 1, XlTop10Top = 1, XlAboveAverage = 0, XlBelowAverage = 1;
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB enumerations): the categories, parameters and kinds the add-in names.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Lines = -2000051,
        OST_StairsRailing = -2000126,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_TitleBlocks = -2000280,
        OST_TextNotes = -2000300,
        OST_Viewports = -2000510,
        OST_RasterImages = -2000560,
        OST_Sheets = -2003100,
        OST_DuctCurves = -2008000,
        OST_PipeCurves = -2008044,
        OST_CableTray = -2008130,
        OST_Conduit = -2008132,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_FAMILY_AND_TYPE_PARAM = -1002052,
        PHASE_CREATED = -1012101,
        VIEW_SCALE = -1005164,
        VIEW_PHASE = -1012107,
        SHEET_NUMBER = -1007401,
        SHEET_NAME = -1007400,
        FAMILY_HOSTING_BEHAVIOR = -1140200,
        ANNOTATION_SYMBOL_SHOW_LEGEND_PARAM = -1001113,
        LINE_OFFSET_DIR_PARAM = -1006924,
        TEXT_FONT = -1003040,
        TEXT_SIZE = -1003041,
        TEXT_STYLE_BOLD = -1003043,
        TEXT_STYLE_ITALIC = -1003044,
        TEXT_STYLE_UNDERLINE = -1003045,
        TEXT_WIDTH_SCALE = -1003046,
        RBS_OFFSET_PARAM = -1114132,
        RBS_CURVE_WIDTH_PARAM = -1140134,
        RBS_CURVE_HEIGHT_PARAM = -1140135,
        RBS_PIPE_DIAMETER_PARAM = -1140136,
        RBS_CONDUIT_DIAMETER_PARAM = -1140137,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, DrawingSheet, Section, DraftingView, Legend }

    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Elevation, Section, Sheet, Drafting }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }

    public enum HorizontalTextAlignment { Left = 1, Center = 2, Right = 4 }

    public enum VerticalTextAlignment { Top = 1, Middle = 2, Bottom = 4 }

    public enum FindReferenceTarget { Element, Mesh, Edge, Curve, Face, All }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }

    public enum UnitSystem { Metric, Imperial }
}

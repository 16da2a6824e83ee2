// Opaque native declarations that Module1.cs (the native half of the original C++/CLI assembly) names.
// Nothing calls Module1 at run time; these only let it compile unchanged.
internal struct fpdf_annotation_t__ { } internal struct fpdf_pageobject_t__ { } internal struct fpdf_page_t__ { } internal struct fpdf_attachment_t__ { } internal struct fpdf_bitmap_t__ { }
internal struct fpdf_link_t__ { } internal struct fpdf_document_t__ { } internal struct fpdf_dest_t__ { } internal struct fpdf_textpage_t__ { } internal struct fpdf_glyphpath_t__ { }
internal struct fpdf_font_t__ { } internal struct fpdf_pathsegment_t { } internal struct _FS_RECTF_ { } internal struct _FS_MATRIX_ { } internal struct _FS_QUADPOINTSF { }
internal struct HBITMAP__ { } internal struct HDC__ { } internal struct tagBITMAPINFO { } internal struct _Mbstatet { } internal struct __std_exception_data { }
internal struct _EXCEPTION_POINTERS { } internal struct _s__ThrowInfo { }
internal enum FPDF_TEXT_RENDERMODE { }

namespace std
{
    internal struct _Container_base0 { } internal struct ak { } internal struct al { } internal struct an { } internal struct ao { } internal struct ap { }
    internal struct aq { } internal struct at { } internal struct be { } internal struct bg { } internal struct bh { } internal struct bi { }
    internal struct bj { } internal struct bs { } internal struct bt { } internal struct bu { } internal struct bv { } internal struct bz { }
    internal struct ca { } internal struct cd { } internal struct ce { } internal struct cf { } internal struct cg { } internal struct ch { }
    internal struct ck { } internal struct cl { } internal struct cm { } internal struct cn { } internal struct co { } internal struct cp { }
    internal struct cq { } internal struct cr { } internal struct ct { } internal struct cu { } internal struct cv { } internal struct cw { }
    internal struct cy { } internal struct cz { } internal struct da { } internal struct db { } internal struct dc { } internal struct dd { }
    internal struct de { } internal struct df { } internal struct dg { } internal struct dh { } internal struct di { } internal struct dj { }
    internal struct dp { } internal struct dq { } internal struct dt { } internal struct du { } internal struct dv { } internal struct dw { }
    internal struct dx { } internal struct dz { } internal struct ea { } internal struct eb { } internal struct ec { } internal struct ed { }
    internal struct ee { } internal struct ef { } internal struct eg { } internal struct eh { } internal struct ei { } internal struct ej { }
    internal struct ek { } internal struct el { } internal struct em { } internal struct en { } internal struct eo { } internal struct ep { }
    internal struct eq { } internal struct er { } internal struct es { } internal struct et { } internal struct eu { } internal struct ev { }
    internal struct fd { } internal struct fe { } internal struct ff { } internal struct fh { } internal struct fi { } internal struct fj { }
    internal struct fk { } internal struct fl { } internal struct fm { } internal struct fn { } internal struct fq { } internal struct fr { }
    internal struct fs { } internal struct gh { } internal struct gj { } internal struct gl { } internal struct gx { } internal struct gy { }
    internal struct bx { internal struct _Clear_guard { } }
    internal struct cc { internal struct _Clear_guard { } }
    internal struct cj { internal struct _Clear_guard { } }
    internal struct dk { internal struct _Bxty { } }
    internal struct dl { internal struct _Bxty { } }
    internal struct locale { internal struct _Locimp { } internal struct facet { } internal struct id { } }
}

namespace PDFLib
{
    internal struct PDFDocument { internal struct tBSIattrdef { } internal struct tBSIstatedef { } internal struct tBSIstategroup { } }
    internal struct PDFPage { } internal struct PDFAnnotation { } internal struct PDFDictionary { } internal struct PDFDictArray { }
    internal struct PDFDictObj { } internal struct PDFEntity { } internal struct tpdfpath { } internal struct tpdfgeometry { }
    internal struct tpdfpoint { } internal struct tpdfmatrix { } internal struct tpdfentity { } internal struct tpdfannotation { }
    internal enum eAttrType { }

    // Binds Module1's stripped [DllImport("", EntryPoint = "")] lines to a plain attribute.
    [System.AttributeUsage(System.AttributeTargets.Method)]
    internal sealed class DllImportAttribute : System.Attribute
    {
        public DllImportAttribute(string dll) { }
        public string EntryPoint;
        public System.Runtime.InteropServices.CallingConvention CallingConvention;
        public bool SetLastError;
    }
}

namespace CrtImplementationDetails
{
    internal enum Progress { None }
    internal enum __scrt_native_startup_state { __scrt_is_not_initialized }
    internal struct LanguageSupport { }
    internal struct hq { }
    internal class ThisModule { }
    internal class ModuleLoadException : System.Exception
    {
        public ModuleLoadException(string m) : base(m) { }
        public ModuleLoadException(string m, System.Exception e) : base(m, e) { }
    }
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string m, System.Exception e, object nested) : base(m, e) { }
    }
    internal static class ModuleUninitializer
    {
        internal static class _ModuleUninitializer { internal static void AddHandler(System.EventHandler h) { } }
    }
}

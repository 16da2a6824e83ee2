using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Interop = System.Runtime.InteropServices;

namespace PDFLib
{
    /// <summary>
    /// PDFium (packages bblanchon.PDFium.Linux / .Win32) through P/Invoke. PDFium is not thread-safe:
    /// every call is made while holding Sync. Under Mono, PDFLib.dll.config maps "pdfium" to the
    /// x64/ or arm64/ copy of libpdfium.so; on Windows the copy for the process is loaded first.
    /// </summary>
    internal static class Pdfium
    {
        private const string Lib = "pdfium";
        internal const int FPDF_ANNOT = 1;
        internal const int FPDF_PAGEOBJ_PATH = 2;
        internal const int FPDF_PAGEOBJ_FORM = 5;
        internal const int FPDF_SEGMENT_MOVETO = 2;

        internal static readonly object Sync = new object();
        private static bool _initialized;

        [StructLayout(LayoutKind.Sequential)]
        internal struct FS_MATRIX
        {
            public float a, b, c, d, e, f;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct FS_RECTF
        {
            public float left, top, right, bottom;
        }

        [Interop.DllImport(Lib)] private static extern void FPDF_InitLibrary();
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);
        [Interop.DllImport(Lib)] internal static extern void FPDF_CloseDocument(IntPtr doc);
        [Interop.DllImport(Lib)] internal static extern UIntPtr FPDF_GetPageLabel(IntPtr doc, int index, byte[] buffer, UIntPtr length);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDF_LoadPage(IntPtr doc, int index);
        [Interop.DllImport(Lib)] internal static extern void FPDF_ClosePage(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern float FPDF_GetPageWidthF(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern float FPDF_GetPageHeightF(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern int FPDF_GetPageBoundingBox(IntPtr page, out FS_RECTF rect);
        [Interop.DllImport(Lib)] internal static extern int FPDFPage_GetRotation(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDFPage_GetAnnot(IntPtr page, int index);
        [Interop.DllImport(Lib)] internal static extern void FPDFPage_CloseAnnot(IntPtr annot);
        [Interop.DllImport(Lib)] internal static extern int FPDFPage_GetAnnotCount(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern int FPDFPage_RemoveAnnot(IntPtr page, int index);
        [Interop.DllImport(Lib)] internal static extern int FPDFPage_CountObjects(IntPtr page);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);
        [Interop.DllImport(Lib)] internal static extern int FPDFPage_RemoveObject(IntPtr page, IntPtr obj);
        [Interop.DllImport(Lib)] internal static extern void FPDFPageObj_Destroy(IntPtr obj);
        [Interop.DllImport(Lib)] internal static extern int FPDFPageObj_GetType(IntPtr obj);
        [Interop.DllImport(Lib)] internal static extern int FPDFPageObj_GetMatrix(IntPtr obj, out FS_MATRIX matrix);
        [Interop.DllImport(Lib)] internal static extern int FPDFAnnot_GetObjectCount(IntPtr annot);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDFAnnot_GetObject(IntPtr annot, int index);
        [Interop.DllImport(Lib)] internal static extern int FPDFFormObj_CountObjects(IntPtr form);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDFFormObj_GetObject(IntPtr form, UIntPtr index);
        [Interop.DllImport(Lib)] internal static extern int FPDFPath_CountSegments(IntPtr path);
        [Interop.DllImport(Lib)] internal static extern IntPtr FPDFPath_GetPathSegment(IntPtr path, int index);
        [Interop.DllImport(Lib)] internal static extern int FPDFPathSegment_GetPoint(IntPtr segment, out float x, out float y);
        [Interop.DllImport(Lib)] internal static extern int FPDFPathSegment_GetType(IntPtr segment);
        [Interop.DllImport(Lib)] internal static extern int FPDFPathSegment_GetClose(IntPtr segment);
        [Interop.DllImport(Lib)] private static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
        [Interop.DllImport(Lib)] private static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [Interop.DllImport(Lib)] private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [Interop.DllImport(Lib)] private static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [Interop.DllImport(Lib)] private static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        [Interop.DllImport(Lib)] private static extern void FPDF_RenderPageBitmapWithMatrix(IntPtr bitmap, IntPtr page, ref FS_MATRIX matrix, ref FS_RECTF clipping, int flags);
        [Interop.DllImport("kernel32", CharSet = CharSet.Unicode)] private static extern IntPtr LoadLibraryW(string path);

        /// <summary>Starts PDFium once. Call while holding Sync.</summary>
        internal static void Init()
        {
            if (_initialized)
            {
                return;
            }
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The package puts pdfium.dll in x86\, x64\ and arm64\ beside this assembly.
                var arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : Environment.Is64BitProcess ? "x64" : "x86";
                LoadLibraryW(Path.Combine(Path.GetDirectoryName(typeof(Pdfium).Assembly.Location), arch, "pdfium.dll"));
            }
            FPDF_InitLibrary();
            _initialized = true;
        }

        /// <summary>
        /// Renders the area (page space, see PDFPageNET) of a loaded page into a w x h bitmap on white.
        /// Call while holding Sync.
        /// </summary>
        internal static unsafe Bitmap Render(IntPtr page, int w, int h, tpdfrectnet area, int flags)
        {
            if (page == IntPtr.Zero || w <= 0 || h <= 0 || area.right <= area.left || area.top <= area.bottom)
            {
                return null;
            }
            var sx = w / (area.right - area.left);
            var sy = h / (area.top - area.bottom);
            var toBitmap = new tpdfmatrixnet { a = sx, d = -sy, e = -area.left * sx, f = area.top * sy };
            // PDFium puts its own display matrix first: PageMatrix, then y flipped by the page height.
            // Undo the flip so the whole transform from page space is toBitmap.
            var m = new tpdfmatrixnet { d = -1, f = FPDF_GetPageHeightF(page) }.Times(toBitmap);
            var fm = new FS_MATRIX { a = (float)m.a, b = (float)m.b, c = (float)m.c, d = (float)m.d, e = (float)m.e, f = (float)m.f };
            var clip = new FS_RECTF { left = 0, top = 0, right = w, bottom = h };
            var bmp = FPDFBitmap_Create(w, h, 0);
            if (bmp == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                FPDFBitmap_FillRect(bmp, 0, 0, w, h, 0xFFFFFFFF);
                FPDF_RenderPageBitmapWithMatrix(bmp, page, ref fm, ref clip, flags);
                var result = new Bitmap(w, h, PixelFormat.Format32bppRgb);
                var data = result.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                var src = (byte*)FPDFBitmap_GetBuffer(bmp);
                var stride = FPDFBitmap_GetStride(bmp);
                for (var y = 0; y < h; y++)
                {
                    Buffer.MemoryCopy(src + y * stride, (byte*)data.Scan0 + y * data.Stride, data.Stride, w * 4);
                }
                result.UnlockBits(data);
                return result;
            }
            finally
            {
                FPDFBitmap_Destroy(bmp);
            }
        }

        /// <summary>
        /// User space to page space: the page turned by /Rotate, origin at the page box corner.
        /// PDFium applies this, then y flipped, before the caller's matrix in FPDF_RenderPageBitmapWithMatrix.
        /// </summary>
        internal static tpdfmatrixnet PageMatrix(IntPtr page)
        {
            FPDF_GetPageBoundingBox(page, out var b);
            tpdfmatrixnet p;
            switch (FPDFPage_GetRotation(page))
            {
                case 1: p = new tpdfmatrixnet { a = 0, b = -1, c = 1, d = 0, e = -b.bottom, f = b.right }; break;
                case 2: p = new tpdfmatrixnet { a = -1, d = -1, e = b.right, f = b.top }; break;
                case 3: p = new tpdfmatrixnet { a = 0, b = 1, c = -1, d = 0, e = b.top, f = -b.left }; break;
                default: p = new tpdfmatrixnet { e = -b.left, f = -b.bottom }; break;
            }
            return p;
        }
    }
}

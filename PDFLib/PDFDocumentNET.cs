using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using PdfSharp.Pdf.IO;

namespace PDFLib
{
    /// <summary>
    /// A PDF opened twice from one in-memory copy of the file (the file itself is not kept open):
    /// PDFsharp for the object model, PDFium for labels, geometry and rendering.
    /// </summary>
    public class PDFDocumentNET : IDisposable
    {
        internal PdfSharp.Pdf.PdfDocument Pdf;
        internal IntPtr Handle;
        internal IntPtr Data;
        internal int Size;

        /// <summary>Opens the PDF at path; false (and an empty document) if it cannot be read.</summary>
        public bool loadDocument(string path)
        {
            Dispose();
            try
            {
                var bytes = File.ReadAllBytes(path);
                Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.ReadOnly);
                lock (Pdfium.Sync)
                {
                    Pdfium.Init();
                    Data = Marshal.AllocHGlobal(bytes.Length);
                    Size = bytes.Length;
                    Marshal.Copy(bytes, 0, Data, bytes.Length);
                    Handle = Pdfium.FPDF_LoadMemDocument(Data, Size, null);
                }
            }
            catch (Exception)
            {
            }
            if (Handle == IntPtr.Zero)
            {
                Dispose();
                return false;
            }
            return true;
        }

        public int pageCount()
        {
            return Pdf?.PageCount ?? 0;
        }

        /// <summary>The zero-based page, or null when there is no such page.</summary>
        public PDFPageNET loadPage(int index)
        {
            return index >= 0 && index < pageCount() ? new PDFPageNET(this, index) : null;
        }

        /// <summary>The page label (e.g. "A-101"); the page number counted from 1 when it has none.</summary>
        public string pageLabel(int index)
        {
            lock (Pdfium.Sync)
            {
                var buffer = new byte[512];
                var n = Handle == IntPtr.Zero ? 0 : (int)(uint)Pdfium.FPDF_GetPageLabel(Handle, index, buffer, (UIntPtr)buffer.Length);
                if (n > buffer.Length)
                {
                    buffer = new byte[n];
                    Pdfium.FPDF_GetPageLabel(Handle, index, buffer, (UIntPtr)buffer.Length);
                }
                return n > 2 ? Encoding.Unicode.GetString(buffer, 0, n - 2) : (index + 1).ToString();
            }
        }

        /// <summary>The catalog (/Root), or null when no document is loaded.</summary>
        public PDFDictionaryNET getRootDictionary()
        {
            return Pdf == null ? null : new PDFDictionaryNET(Pdf.Internals.Catalog);
        }

        #region Custom status groups

        // Custom status groups are read from the catalog:
        // /BSIStateModels [ << /ID (group key) /Name (group name)
        //                     /States [ << /Level (level) /Name (display name) /C [r g b] >> ... ] >> ... ]

        private PDFDictArrayNET StateGroups()
        {
            return getRootDictionary()?.Get("BSIStateModels")?.valArray();
        }

        private PDFDictionaryNET StateGroup(int g)
        {
            return StateGroups()?.getObject(g)?.valDict();
        }

        private PDFDictionaryNET State(int g, int s)
        {
            return StateGroup(g)?.Get("States")?.valArray()?.getObject(s)?.valDict();
        }

        public int stateGroupBSICount()
        {
            return StateGroups()?.count() ?? 0;
        }

        public string stateGroupBSIID(int g)
        {
            return StateGroup(g)?.Str("ID") ?? "";
        }

        public string stateGroupBSIName(int g)
        {
            return StateGroup(g)?.Str("Name") ?? "";
        }

        public int stateBSICount(int g)
        {
            return StateGroup(g)?.Get("States")?.valArray()?.count() ?? 0;
        }

        public string stateBSILevel(int g, int s)
        {
            return State(g, s)?.Str("Level") ?? "";
        }

        public string stateBSIName(int g, int s)
        {
            return State(g, s)?.Str("Name") ?? "";
        }

        /// <summary>The state colour as BGR (OLE); c is left untouched when the state has none.</summary>
        public bool stateBSIColor(int g, int s, ref uint c)
        {
            var rgb = State(g, s)?.Get("C")?.valArray();
            if (rgb == null || rgb.count() < 3)
            {
                return false;
            }
            uint ole = 0;
            for (var i = 0; i < 3; i++)
            {
                var v = 0.0;
                rgb.getObject(i).valNum(ref v);
                ole |= (uint)Math.Round(Math.Max(0, Math.Min(1, v)) * 255) << (8 * i);
            }
            c = ole;
            return true;
        }

        #endregion

        public void Dispose()
        {
            lock (Pdfium.Sync)
            {
                if (Handle != IntPtr.Zero)
                {
                    Pdfium.FPDF_CloseDocument(Handle);
                }
                if (Data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Data);
                }
                Handle = Data = IntPtr.Zero;
            }
            Pdf = null;
        }
    }
}

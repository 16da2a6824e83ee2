using System.Globalization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace PDFLib
{
    /// <summary>Kind of a PDF object, as reported by PDFDictObjNET.type().</summary>
    public enum eAttrTypeNET
    {
        PDF_Boolean,
        PDF_Name,
        PDF_Float,
        PDF_Number,
        PDF_String,
        PDF_StringHex,
        PDF_Array,
        PDF_Dictionary,
        PDF_Stream,
        PDF_Null,
        PDF_ObjectRef
    }

    /// <summary>
    /// A PDF dictionary (PDFsharp object model). Keys are given without the leading '/'.
    /// </summary>
    public class PDFDictionaryNET
    {
        internal readonly PdfDictionary Dict;

        internal PDFDictionaryNET(PdfDictionary dict)
        {
            Dict = dict;
        }

        public bool attrExists(string key)
        {
            return Dict.Elements.ContainsKey("/" + key);
        }

        /// <summary>The entry for the key (an indirect reference stays unresolved), or null.</summary>
        public PDFDictObjNET getAttribute(string key)
        {
            var item = Dict.Elements["/" + key];
            return item == null ? null : new PDFDictObjNET(key, item);
        }

        internal PDFDictObjNET Get(string key)
        {
            return getAttribute(key)?.valObject();
        }

        internal string Str(string key)
        {
            var s = (string)null;
            return Get(key)?.valStr(ref s) == true ? s : null;
        }
    }

    /// <summary>A PDF array (PDFsharp object model).</summary>
    public class PDFDictArrayNET
    {
        internal readonly PdfArray Array;

        internal PDFDictArrayNET(PdfArray array)
        {
            Array = array;
        }

        public int count()
        {
            return Array.Elements.Count;
        }

        /// <summary>The i-th element (an indirect reference stays unresolved), or null.</summary>
        public PDFDictObjNET getObject(int i)
        {
            return i < 0 || i >= Array.Elements.Count ? null : new PDFDictObjNET("", Array.Elements[i]);
        }
    }

    /// <summary>One PDF value, with the key it was found under ("" for array elements).</summary>
    public class PDFDictObjNET
    {
        private readonly string _key;
        private readonly PdfItem _item;

        internal PDFDictObjNET(string key, PdfItem item)
        {
            _key = key;
            _item = item;
        }

        public string key()
        {
            return _key;
        }

        public eAttrTypeNET type()
        {
            switch (_item)
            {
                case PdfReference _: return eAttrTypeNET.PDF_ObjectRef;
                case PdfBoolean _: case PdfBooleanObject _: return eAttrTypeNET.PDF_Boolean;
                case PdfName _: case PdfNameObject _: return eAttrTypeNET.PDF_Name;
                case PdfReal _: case PdfRealObject _: return eAttrTypeNET.PDF_Float;
                case PdfNumber _: case PdfNumberObject _: return eAttrTypeNET.PDF_Number;
                case PdfString s: return s.HexLiteral ? eAttrTypeNET.PDF_StringHex : eAttrTypeNET.PDF_String;
                case PdfStringObject _: return eAttrTypeNET.PDF_String;
                case PdfArray _: return eAttrTypeNET.PDF_Array;
                case PdfDictionary d: return d.Stream != null ? eAttrTypeNET.PDF_Stream : eAttrTypeNET.PDF_Dictionary;
                default: return eAttrTypeNET.PDF_Null;
            }
        }

        /// <summary>The object a reference points to; a direct object returns itself.</summary>
        public PDFDictObjNET valObject()
        {
            return _item is PdfReference r ? new PDFDictObjNET(_key, r.Value) : this;
        }

        private PdfItem Value => _item is PdfReference r ? r.Value : _item;

        public PDFDictionaryNET valDict()
        {
            return Value is PdfDictionary d ? new PDFDictionaryNET(d) : null;
        }

        public PDFDictArrayNET valArray()
        {
            return Value is PdfArray a ? new PDFDictArrayNET(a) : null;
        }

        /// <summary>
        /// A string (decoded), a name (without '/'), a number or a boolean as text. Anything else
        /// leaves v untouched and returns false.
        /// </summary>
        public bool valStr(ref string v)
        {
            switch (Value)
            {
                case PdfString s: v = s.Value; return true;
                case PdfStringObject s: v = s.Value; return true;
                case PdfName n: v = n.Value.Substring(1); return true;
                case PdfNameObject n: v = n.Value.Substring(1); return true;
                case PdfBoolean b: v = b.Value ? "true" : "false"; return true;
            }
            var d = 0.0;
            if (!valNum(ref d))
            {
                return false;
            }
            v = d.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>An integer or real value; anything else leaves v untouched and returns false.</summary>
        public bool valNum(ref double v)
        {
            switch (Value)
            {
                case PdfInteger i: v = i.Value; return true;
                case PdfLongInteger l: v = l.Value; return true;
                case PdfReal r: v = r.Value; return true;
                case PdfIntegerObject i: v = i.Value; return true;
                case PdfRealObject r: v = r.Value; return true;
            }
            return false;
        }
    }
}

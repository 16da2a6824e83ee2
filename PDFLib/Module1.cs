/*
 * Declares the native PDF, C runtime and GDI entry points that this mixed managed and native
 * module calls, and runs the module's load and unload bookkeeping. The wrappers treat the first 8
 * bytes of a PDFDocument, PDFDictionary, PDFDictArray or PDFAnnotation as a native handle and pass
 * it to FPDF calls. The count allocators check for overflow before choosing asp or @new. On load,
 * axq must create the message handle before axs stores messages, counts ve and runs axk. On
 * unload, axo, which axj registers, runs once and calls axn when ve reaches zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

namespace PDFLib
{
    internal partial class Module1
    {
        /// <summary>
        /// One-shot latch for axo: Interlocked.Exchange sets it to 1, so only the first caller that
        /// sees 0 does the unload work. awy sets it back to 0. [FixedAddressValueType] keeps each
        /// of these statics at a fixed address, so native code can hold pointers to them.
        /// </summary>
        [FixedAddressValueType]
        internal static int uw;

        /// <summary>
        /// Progress value that axb resets to Progress.None.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress uy;

        /// <summary>
        /// Progress value that axd resets to Progress.None.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress va;

        /// <summary>
        /// Gate for axo: while it is 0, the unload handler does nothing at all. awx resets it to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int vf;

        /// <summary>
        /// Flag that awz clears to false.
        /// </summary>
        [FixedAddressValueType]
        internal static bool vh;

        /// <summary>
        /// Progress value that axa resets to Progress.None.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress vi;

        /// <summary>
        /// Progress value that axc resets to Progress.None.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress vk;

        /// <summary>
        /// End cursor of the app-domain exit list. _initatexit_app_domain sets it equal to the
        /// begin pointer, so a freshly set up list holds no entries.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitend_app_domain;

        /// <summary>
        /// Raw GCHandle value. axy turns it back into a boxed GCHandle, or returns null while it is
        /// null. axz clears it before handing a new value to aya.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void* vx;

        /// <summary>
        /// Use count kept by aye and ayf. aye resets it to 0 before the first increment whenever
        /// ayd reports nothing set up. ayf calls ayc when the count drops back to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int vy;

        /// <summary>
        /// Capacity of the app-domain exit list, in entries. It is set to 32 because the 256-byte
        /// block holds 32 function pointers of 8 bytes each.
        /// </summary>
        [FixedAddressValueType]
        internal static ulong __exit_list_size_app_domain;

        /// <summary>
        /// Start of the app-domain exit list, stored in encoded form by _initatexit_app_domain. It
        /// must go through DecodePointer before it is dereferenced.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitbegin_app_domain;

        /// <summary>
        /// Kernel32 DecodePointer reverses EncodePointer. The exit-list start pointers stored by
        /// _initatexit_m and _initatexit_app_domain are encoded, so readers need this call to
        /// recover the real address. The reliability contract allows it inside constrained
        /// execution regions.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]

        public static extern unsafe void* DecodePointer(void* _Ptr);

        /// <summary>
        /// Used by both exit-list initializers on the 256-byte block from Marshal.AllocHGlobal. The
        /// encoded result is stored instead of the raw address, and that same encoded value also
        /// seeds the end cursor.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]

        public static extern unsafe void* EncodePointer(void* _Ptr);

        /// <summary>
        /// Declarations marked MethodImplOptions.Unmanaged and PreserveSig, with no DllImport, have
        /// native bodies inside this module. PreserveSig passes the native return value back as is,
        /// instead of turning a failure code into an exception.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static uint ayk(ulong p0);

        /// <summary>
        /// DllImport declarations here use the C calling convention, so the caller cleans the
        /// stack. SetLastError = true lets Marshal.GetLastWin32Error read the native error code
        /// right after the call, and SuppressUnmanagedCodeSecurity skips the permission stack walk
        /// on every call.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe ulong ayl(std.locale.id* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe void aym(std.locale._Locimp* p0, std.locale.facet* p1, ulong p2);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int ayn(std.bz* p0, _Mbstatet* p1, sbyte* p2, sbyte* p3, sbyte** p4, char* p5, char* p6, char** p7);

        /// <summary>
        /// Takes the same parameters as ayn, with the sbyte group and the char group in swapped
        /// order.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int ayo(std.bz* p0, _Mbstatet* p1, char* p2, char* p3, char** p4, sbyte* p5, sbyte* p6, sbyte** p7);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe std.bz* ayp(std.bz* p0, ulong p1);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe std.cy* ayq(std.cy* p0, sbyte* p1);

        /// <summary>
        /// ayr, ays, ayt, ayu and ayv take an element pointer plus a std._Container_base0 pointer.
        /// This is the same argument shape as agf, afz, agd, agm and age further down, which store
        /// only the element pointer and ignore the container.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.an* ayr(std.an* p0, PDFLib.PDFAnnotation* p1, std._Container_base0* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.da* ays(std.da* p0, PDFLib.PDFPage** p1, std._Container_base0* p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe std.aq* ayt(std.aq* p0, ulong* p1, std._Container_base0* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.ak* ayu(std.ak* p0, PDFLib.tpdfpath* p1, std._Container_base0* p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe std.ap* ayv(std.ap* p0, char* p1, std._Container_base0* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void ayw(std.di* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void ayx(std.dj* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.cl* ayy(std.cl* p0, std.ej* p1, std.ek* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.cv* ayz(std.cv* p0, std.el* p1, std.em* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.cq* aza(std.cq* p0, std.dx* p1, std.en* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.be* azb(std.be* p0, std.ej* p1, std.ek* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.bg* azc(std.bg* p0, std.el* p1, std.em* p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.bj* azd(std.bj* p0, std.dx* p1, std.en* p2);

        /// <summary>
        /// Native routines that take two pointers of one type and return that type. Some of them,
        /// such as za, azx, yz, azy and azz, are reached only through the forwarders auw, auy, ava,
        /// avk and avm.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.PDFDocument.tBSIstategroup* aze(PDFLib.PDFDocument.tBSIstategroup* p0, PDFLib.PDFDocument.tBSIstategroup* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.PDFDocument.tBSIattrdef* azf(PDFLib.PDFDocument.tBSIattrdef* p0, PDFLib.PDFDocument.tBSIattrdef* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe PDFLib.tpdfgeometry* azg(PDFLib.tpdfgeometry* p0, PDFLib.tpdfgeometry* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe std.gh* azh(std.gh* p0, std.gh* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe std.gj* azi(std.gj* p0, std.gj* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void* azj(PDFLib.PDFDocument.tBSIstategroup* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azk(PDFLib.PDFDocument.tBSIattrdef* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe std.gl* azl(std.gl* p0, std.gl* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azm(PDFLib.tpdfannotation* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azn(std.bt* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azo(PDFLib.tpdfentity* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void* azp(PDFLib.PDFDocument.tBSIstatedef* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void* azq(PDFLib.tpdfgeometry* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azr(PDFLib.tpdfpath* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void* azs(std.cr* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe void* azt(std.ct* p0, uint p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* azu(std.cm* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.PDFDocument.tBSIstatedef* azv(PDFLib.PDFDocument.tBSIstatedef* p0, PDFLib.PDFDocument.tBSIstatedef* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.tpdfpath* azw(PDFLib.tpdfpath* p0, PDFLib.tpdfpath* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.tpdfpath* biw(PDFLib.tpdfpath* p0, PDFLib.tpdfpath* p1);

        /// <summary>
        /// Target of auw, which passes its _Ptr and a arguments straight through.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.PDFDocument.tBSIstategroup* za(PDFLib.PDFDocument.tBSIstategroup* p0, PDFLib.PDFDocument.tBSIstategroup* p1);

        /// <summary>
        /// Target of auy.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.PDFDocument.tBSIattrdef* azx(PDFLib.PDFDocument.tBSIattrdef* p0, PDFLib.PDFDocument.tBSIattrdef* p1);

        /// <summary>
        /// Target of ava.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe PDFLib.PDFDocument.tBSIstatedef* yz(PDFLib.PDFDocument.tBSIstatedef* p0, PDFLib.PDFDocument.tBSIstatedef* p1);

        /// <summary>
        /// Target of avk.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.tpdfgeometry* azy(PDFLib.tpdfgeometry* p0, PDFLib.tpdfgeometry* p1);

        /// <summary>
        /// Target of avm.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.tpdfpath* azz(PDFLib.tpdfpath* p0, PDFLib.tpdfpath* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe std.cr* baa(std.cr* p0, std.cr* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe PDFLib.tpdfpath* bja(PDFLib.tpdfpath* p0, PDFLib.tpdfpath* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.PDFDocument.tBSIstategroup* bix(PDFLib.PDFDocument.tBSIstategroup* p0, PDFLib.PDFDocument.tBSIstategroup* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.PDFDocument.tBSIattrdef* biy(PDFLib.PDFDocument.tBSIattrdef* p0, PDFLib.PDFDocument.tBSIattrdef* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.PDFDocument.tBSIstatedef* biz(PDFLib.PDFDocument.tBSIstatedef* p0, PDFLib.PDFDocument.tBSIstatedef* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe PDFLib.tpdfannotation* bik(PDFLib.tpdfannotation* p0, PDFLib.tpdfannotation* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe PDFLib.tpdfentity* bij(PDFLib.tpdfentity* p0, PDFLib.tpdfentity* p1);

        /// <summary>
        /// Called by aqm. The 8-byte value to search for is passed by value, not by pointer, and
        /// the void* result is cast back to ulong*.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* __std_find_trivial_8(void* p0, void* p1, ulong p2);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static int __CxxQueryExceptionSize();

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int __CxxDetectRethrow(void* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

        /// <summary>
        /// CRT _ltow_s writes the value p0 as a wide string in radix p3 into p1, whose capacity in
        /// characters is p2. It returns a nonzero error code on failure.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int _ltow_s(int p0, char* p1, ulong p2, int p3);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int SetDIBits(HDC__* p0, HBITMAP__* p1, uint p2, uint p3, void* p4, tagBITMAPINFO* p5, uint p6);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe HBITMAP__* CreateCompatibleBitmap(HDC__* p0, int p1, int p2);

        /// <summary>
        /// getBitmapInfo passes this pointer out through pixelbuf without copying any pixels. The
        /// caller reads the bitmap's memory directly, for height * stride bytes.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void* FPDFBitmap_GetBuffer(fpdf_bitmap_t__* p0);

        /// <summary>
        /// getBitmapInfo accepts only the results 2, 3 and 4 from this call. Any other format makes
        /// it report a size of 0.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDFBitmap_GetFormat(fpdf_bitmap_t__* p0);

        /// <summary>
        /// Bytes per pixel row. getBitmapInfo multiplies it by the height to get the buffer size,
        /// so any row padding is counted as well.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFBitmap_GetStride(fpdf_bitmap_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFBitmap_GetHeight(fpdf_bitmap_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFBitmap_GetWidth(fpdf_bitmap_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe uint FPDF_GetPageLabel(fpdf_document_t__* p0, int p1, void* p2, uint p3);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDF_GetPageCount(fpdf_document_t__* p0);

        /// <summary>
        /// Used by PDFDocument_getRootDictionary. The result has the same fpdf_link_t__ handle type
        /// that aai closes with FPDFDict_Close, so it can live in a PDFDictionary slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_link_t__* FPDF_GetRootDictionary(fpdf_document_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe fpdf_page_t__* FPDF_LoadPage(fpdf_document_t__* p0, int p1);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe uint FPDF_GetMetaText(fpdf_document_t__* p0, sbyte* p1, void* p2, uint p3);

        /// <summary>
        /// PDFDocument_loadFromMemory passes the caller's buffer and size here with null as the
        /// third argument. A null result marks the load as failed.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe fpdf_document_t__* FPDF_LoadMemDocument(void* p0, int p1, sbyte* p2);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe fpdf_document_t__* FPDF_LoadDocument(sbyte* p0, sbyte* p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void FPDF_CloseDocument(fpdf_document_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_pageobject_t__* FPDFPage_GetObject(fpdf_page_t__* p0, int p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFPage_CountObjects(fpdf_page_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDFAnnot_GetValueType(fpdf_annotation_t__* p0, sbyte* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe uint FPDFAnnot_GetKey(fpdf_annotation_t__* p0, uint p1, sbyte* p2, uint p3);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe uint FPDFAnnot_GetKeyCount(fpdf_annotation_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_pageobject_t__* FPDFAnnot_GetObject(fpdf_annotation_t__* p0, int p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFAnnot_GetMatrix(fpdf_annotation_t__* p0, _FS_MATRIX_* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDFAnnot_GetBBox(fpdf_annotation_t__* p0, _FS_RECTF_* p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int FPDFAnnot_GetFlags(fpdf_annotation_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFAnnot_GetRect(fpdf_annotation_t__* p0, _FS_RECTF_* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDFAnnot_GetObjectCount(fpdf_annotation_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFAnnot_GetSubtype(fpdf_annotation_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe fpdf_annotation_t__* FPDFAnnot_GetLinkedAnnot(fpdf_annotation_t__* p0, sbyte* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_annotation_t__* FPDFPage_GetAnnot(fpdf_page_t__* p0, int p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int FPDFPage_GetAnnotCount(fpdf_page_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe fpdf_pageobject_t__* FPDFFormObj_GetObject(fpdf_pageobject_t__* p0, uint p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe int FPDFFormObj_CountObjects(fpdf_pageobject_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFPageObj_GetRotatedBounds(fpdf_pageobject_t__* p0, _FS_QUADPOINTSF* p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int FPDFPageObj_GetBounds(fpdf_pageobject_t__* p0, float* p1, float* p2, float* p3, float* p4);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFPageObj_GetMatrix(fpdf_pageobject_t__* p0, _FS_MATRIX_* p1);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFPage_GetRotation(fpdf_page_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe uint FPDFAnnot_GetStringValue(fpdf_annotation_t__* p0, sbyte* p1, ushort* p2, uint p3);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe fpdf_link_t__* FPDFPage_GetDictionary(fpdf_page_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe HBITMAP__* CreateBitmap(int p0, int p1, uint p2, uint p3, void* p4);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe fpdf_bitmap_t__* FPDFImageObj_GetBitmap(fpdf_pageobject_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFPage_HasTransparency(fpdf_page_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void FPDF_RenderPageBitmapWithMatrix(fpdf_bitmap_t__* p0, fpdf_page_t__* p1, _FS_MATRIX_* p2, _FS_RECTF_* p3, int p4);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDF_GetPageBoundingBox(fpdf_page_t__* p0, _FS_RECTF_* p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe float FPDF_GetPageHeightF(fpdf_page_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe float FPDF_GetPageWidthF(fpdf_page_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void FPDF_ClosePage(fpdf_page_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void FPDFPage_CloseAnnot(fpdf_annotation_t__* p0);

        /// <summary>
        /// Used by PDFAnnotation_getAnnotDictionary. A null result makes that method return false
        /// and leave its output slot unwritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_link_t__* FPDFAnnot_GetDictionary(fpdf_annotation_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe int FPDFAnnot_GetObjectValue(fpdf_annotation_t__* p0, sbyte* p1, fpdf_attachment_t__** p2);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFAnnot_GetNumberValue(fpdf_annotation_t__* p0, sbyte* p1, float* p2);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFAnnot_GetBoolValue(fpdf_annotation_t__* p0, sbyte* p1, int* p2);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void FPDFBitmap_Destroy(fpdf_bitmap_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void FPDFBitmap_FillRect(fpdf_bitmap_t__* p0, int p1, int p2, int p3, int p4, uint p5);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_bitmap_t__* FPDFBitmap_Create(int p0, int p1, int p2);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void FPDFPageObj_GetRenderedBitmapEx(fpdf_bitmap_t__* p0, fpdf_document_t__* p1, fpdf_page_t__* p2, fpdf_pageobject_t__* p3, _FS_RECTF_* p4, float p5, float p6, float p7);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFAnnot_HasKey(fpdf_annotation_t__* p0, sbyte* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void FPDFText_ClosePage(fpdf_textpage_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe fpdf_pathsegment_t* FPDFGlyphPath_GetGlyphPathSegment(fpdf_glyphpath_t__* p0, int p1);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int FPDFGlyphPath_CountGlyphSegments(fpdf_glyphpath_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe fpdf_glyphpath_t__* FPDFFont_GetGlyphPathEx(fpdf_font_t__* p0, uint p1, float p2);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe FPDF_TEXT_RENDERMODE FPDFTextObj_GetTextRenderMode(fpdf_pageobject_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFTextObj_GetFontSize(fpdf_pageobject_t__* p0, float* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe uint FPDFTextObj_GetTextCodesAndPos(fpdf_pageobject_t__* p0, uint* p1, char* p2, float* p3, uint p4);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_font_t__* FPDFTextObj_GetFont(fpdf_pageobject_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe uint FPDFTextObj_GetText(fpdf_pageobject_t__* p0, fpdf_textpage_t__* p1, ushort* p2, uint p3);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_textpage_t__* FPDFText_LoadPage(fpdf_page_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFPathSegment_GetPoint(fpdf_pathsegment_t* p0, float* p1, float* p2);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe int FPDFPathSegment_GetType(fpdf_pathsegment_t* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe fpdf_pathsegment_t* FPDFPath_GetPathSegment(fpdf_pageobject_t__* p0, int p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFPath_CountSegments(fpdf_pageobject_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe int FPDFPath_GetDrawMode(fpdf_pageobject_t__* p0, int* p1, int* p2);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe int FPDFPageObj_GetType(fpdf_pageobject_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFDict_GetObject(fpdf_link_t__* p0, sbyte* p1, fpdf_attachment_t__** p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFDict_HasKey(fpdf_link_t__* p0, sbyte* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe uint FPDFDict_GetKey(fpdf_link_t__* p0, uint p1, sbyte* p2, uint p3);

        /// <summary>
        /// Read by aak. aak skips this call and returns 0 when no dictionary handle is held.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe uint FPDFDict_GetKeyCount(fpdf_link_t__* p0);

        /// <summary>
        /// Called by aai only for a nonzero handle; aai zeroes the slot afterwards.
        /// </summary>
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void FPDFDict_Close(fpdf_link_t__* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe int FPDFArray_GetObject(fpdf_dest_t__* p0, uint p1, fpdf_attachment_t__** p2);

        /// <summary>
        /// Read by aaf. The uint result passes through an int cast and back, so all 32 bits survive
        /// into the ulong that aaf returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe uint FPDFArray_GetSize(fpdf_dest_t__* p0);

        /// <summary>
        /// Called by aad only for a nonzero handle, so an empty PDFDictArray is never passed here.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void FPDFArray_Close(fpdf_dest_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe uint FPDFObject_GetStreamValue(fpdf_attachment_t__* p0, ushort* p1, uint p2);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe fpdf_attachment_t__* FPDFObject_GetObjectValue(fpdf_attachment_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe fpdf_dest_t__* FPDFObject_GetArrayValue(fpdf_attachment_t__* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe fpdf_link_t__* FPDFObject_GetDictionaryValue(fpdf_attachment_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe uint FPDFObject_GetStringValue(fpdf_attachment_t__* p0, ushort* p1, uint p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFObject_GetNumberValue(fpdf_attachment_t__* p0, float* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe int FPDFObject_GetBoolValue(fpdf_attachment_t__* p0, int* p1);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int FPDFObject_GetValueType(fpdf_attachment_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe void FPDFObject_Close(fpdf_attachment_t__* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* bab(ulong p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe void bac(void* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe std.locale._Locimp* bad(std.locale._Locimp* p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe std.locale._Locimp* bae([MarshalAs(UnmanagedType.U1)] bool p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static float ceilf(float p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void baf(sbyte* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void bag(sbyte* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static void _invalid_parameter_noinfo_noreturn();

        /// <summary>
        /// Every count allocator in this class calls it for nonzero byte sizes below 4096. Sizes of
        /// 4096 or more go to asp instead, and a size of 0 yields null without any call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* @new(ulong p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static unsafe void bac(void* p0, ulong p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void delete(void* p0, ulong p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]

        internal extern static unsafe void __std_exception_destroy(__std_exception_data* p0);

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe void* memmove(void* p0, void* p1, ulong p2);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static void _invalid_parameter_noinfo();

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]

        internal extern static unsafe int* _errno();

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        internal extern static unsafe void* _getFiberPtrId();

        /// <summary>
        /// Called by axm only while vg is set. It runs before the native startup state is set back
        /// to not initialized.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static void _cexit();

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static void Sleep(uint p0);

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static void abort();

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal extern static void __security_init_cookie();

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]

        internal extern static unsafe void** __current_exception_context();

        [SuppressUnmanagedCodeSecurity]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal extern static void terminate();

        [SuppressUnmanagedCodeSecurity]
        [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        internal extern static unsafe void** __current_exception();

        /// <summary>
        /// Returns a unchanged; source is never read.
        /// </summary>
        [SpecialName]
        internal static unsafe std.bu* wn(std.bu* a, std.bu* source)
        {
            return a;
        }

        /// <summary>
        /// Reads the first 4 bytes of the object as its eAttrType. xs relies on the value -1
        /// meaning that no type is present.
        /// </summary>
        internal static unsafe eAttrType ws(PDFDictObj* a)
        {
            return (eAttrType)(*(int*)a);
        }

        /// <summary>
        /// Returns the first 8 bytes of the entity as a raw pointer; the pointer is not checked for
        /// null.
        /// </summary>
        internal static unsafe void* wz(PDFEntity* a)
        {
            return (void*)(*(long*)a);
        }

        /// <summary>
        /// True unless abp reports the type -1 for attribute index attridx. For example, an
        /// attribute index that abp maps to -1 gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool xs(PDFAnnotation* a, ulong attridx)
        {
            return abp(a, attridx) != (eAttrType)(-1);
        }

        /// <summary>
        /// Reads the first 8 bytes as a 64-bit value and keeps only the low 32 bits. For example, a
        /// stored value of 7 returns 7.
        /// </summary>
        internal static unsafe int yb(PDFPage* a)
        {
            return (int)(*(long*)a);
        }

        /// <summary>
        /// Returns the document's native handle, which is the first 8 bytes of the PDFDocument. It
        /// is 0 when nothing is loaded, or when FPDF_LoadMemDocument failed in
        /// PDFDocument_loadFromMemory.
        /// </summary>
        internal static unsafe void* yp(PDFDocument* a)
        {
            return (void*)(*(long*)a);
        }

        /// <summary>
        /// Clears the handle slot, so aad, aaf and the other readers see an empty array until aae
        /// stores one.
        /// </summary>
        internal static unsafe PDFDictArray* aac(PDFDictArray* a)
        {
            *(long*)a = 0L;
            return a;
        }

        /// <summary>
        /// Closes the held array handle and then zeroes the slot. Because of the null check, a
        /// second call, or a call on an empty slot, makes no native call.
        /// </summary>
        internal static unsafe void aad(PDFDictArray* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                FPDFArray_Close((fpdf_dest_t__*)num);
            }
            *(long*)a = 0L;
        }

        /// <summary>
        /// Stores arr in the handle slot as is. The slot then owns the handle for aaf and aad.
        /// </summary>
        internal static unsafe void aae(PDFDictArray* a, void* arr)
        {
            *(long*)a = (long)arr;
        }

        /// <summary>
        /// Returns the element count of the held array, or 0 when no handle is held. For example,
        /// an array of 5 elements gives 5, and an empty slot gives 0 without any native call.
        /// </summary>
        internal static unsafe ulong aaf(PDFDictArray* a)
        {
            int result = 0;
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                result = (int)FPDFArray_GetSize((fpdf_dest_t__*)num);
            }
            return (uint)result;
        }

        /// <summary>
        /// Clears the dictionary handle slot, so aai and aak treat it as empty until aaj or a
        /// get…Dictionary method fills it.
        /// </summary>
        internal static unsafe PDFDictionary* aah(PDFDictionary* a)
        {
            *(long*)a = 0L;
            return a;
        }

        /// <summary>
        /// Closes the held dictionary with FPDFDict_Close and then zeroes the slot. Repeated calls
        /// are harmless, because a zero slot skips the close.
        /// </summary>
        internal static unsafe void aai(PDFDictionary* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                FPDFDict_Close((fpdf_link_t__*)num);
            }
            *(long*)a = 0L;
        }

        /// <summary>
        /// Stores dict in the slot as is. aai later closes whatever handle is stored here.
        /// </summary>
        internal static unsafe void aaj(PDFDictionary* a, void* dict)
        {
            *(long*)a = (long)dict;
        }

        /// <summary>
        /// Key count of the held dictionary, or 0 when the slot is empty. Zero therefore means
        /// either an empty dictionary or no dictionary at all.
        /// </summary>
        internal static unsafe ulong aak(PDFDictionary* a)
        {
            int result = 0;
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                result = (int)FPDFDict_GetKeyCount((fpdf_link_t__*)num);
            }
            return (uint)result;
        }

        /// <summary>
        /// Reinterprets the geometry pointer as std.dh* and hands it to ahp, the same call that afk
        /// and awh make for std.dh.
        /// </summary>
        internal static unsafe void aau(tpdfgeometry* a)
        {
            ahp((std.dh*)a);
        }

        /// <summary>
        /// Fetches the annotation's dictionary into res. It returns false and leaves res untouched
        /// when the annotation has no handle or FPDFAnnot_GetDictionary returns null. On success
        /// the handle goes into res's first 8 bytes, where aai can later close it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool PDFAnnotation_getAnnotDictionary(PDFAnnotation* a, PDFDictionary* res)
        {
            bool result = false;
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                fpdf_link_t__* ptr = FPDFAnnot_GetDictionary((fpdf_annotation_t__*)num);
                if (ptr != null)
                {
                    *(long*)res = (long)ptr;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads a PDF from memory into a. It returns 1 on success and 0 on failure.
        /// </summary>
        internal static unsafe int PDFDocument_loadFromMemory(PDFDocument* a, byte* buffer, int size)
        {
            int result = 0;
            // ade runs first, before the new handle overwrites the old one.
            ade(a);
            // The null third argument is the password parameter.
            fpdf_document_t__* ptr = FPDF_LoadMemDocument(buffer, size, null);
            *(long*)a = (long)ptr;
            // The handle is written before this check, so on failure the slot holds 0 and adr is
            // skipped.
            if (ptr != null)
            {
                adr(a);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Same pattern as PDFAnnotation_getAnnotDictionary, for the document catalog. It returns
        /// false with res untouched when no document is loaded or no root dictionary is found.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool PDFDocument_getRootDictionary(PDFDocument* a, PDFDictionary* res)
        {
            bool result = false;
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                fpdf_link_t__* ptr = FPDF_GetRootDictionary((fpdf_document_t__*)num);
                if (ptr != null)
                {
                    *(long*)res = (long)ptr;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports geometry and pixel layout for an FPDF bitmap and returns the pixel buffer size
        /// in bytes, or 0 on any failure. A null bmp writes nothing. Width, height and stride are
        /// written whenever bmp is non-null, even if the format is later rejected.
        /// </summary>
        internal static unsafe ulong getBitmapInfo(void* bmp, int* width, int* height, int* stride, int* bpp, void** pixelbuf)
        {
            ulong result = 0uL;
            if (bmp != null)
            {
                *width = FPDFBitmap_GetWidth((fpdf_bitmap_t__*)bmp);
                *height = FPDFBitmap_GetHeight((fpdf_bitmap_t__*)bmp);
                *stride = FPDFBitmap_GetStride((fpdf_bitmap_t__*)bmp);
                int format = FPDFBitmap_GetFormat((fpdf_bitmap_t__*)bmp);
                // Only formats 2, 3 and 4 are accepted. Any other value returns 0 and leaves bpp
                // and pixelbuf unwritten.
                if (format == 4 || format == 3 || format == 2)
                {
                    *bpp = 32;
                    // Size is rows times stride, computed in int. For example, height 100 and
                    // stride 2400 gives 240000 bytes.
                    ulong bufferSize = (ulong)(*height * *stride);
                    // Format 2 is reported as 24 bits per pixel; formats 3 and 4 keep 32.
                    if (format == 2)
                    {
                        *bpp = 24;
                    }
                    void* ptr = FPDFBitmap_GetBuffer((fpdf_bitmap_t__*)bmp);
                    // bpp has already been written by this point. Even so, a null buffer or a null
                    // pixelbuf still makes the result 0, so callers must test the return value
                    // rather than bpp.
                    if (ptr != null && pixelbuf != null)
                    {
                        *pixelbuf = ptr;
                        result = bufferSize;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// adv through afn each pass their pointer unchanged to one paired method, and add no
        /// checks of their own.
        /// </summary>
        internal static unsafe void adv(std.cn* a)
        {
            aga(a);
        }

        internal static unsafe void adw(std.co* a)
        {
            agc(a);
        }

        internal static unsafe void adx(std.ce* a)
        {
            agg(a);
        }

        internal static unsafe void ady(std.cf* a)
        {
            agi(a);
        }

        internal static unsafe void aea(std.cu* a)
        {
            agj(a);
        }

        internal static unsafe void aeb(std.cw* a)
        {
            agl(a);
        }

        internal static unsafe void aeh(std.cz* a)
        {
            agp(a);
        }

        internal static unsafe void ael(std.db* a)
        {
            agr(a);
        }

        internal static unsafe void aeo(std.dc* a)
        {
            agt(a);
        }

        internal static unsafe void aeq(std.dd* a)
        {
            agv(a);
        }

        internal static unsafe void aes(std.de* a)
        {
            agw(a);
        }

        internal static unsafe void aeu(std.df* a)
        {
            aha(a);
        }

        internal static unsafe void aew(std.ch* a)
        {
            ahd(a);
        }

        internal static unsafe void aey(std.cd* a)
        {
            ahf(a);
        }

        internal static unsafe void afb(std.cg* a)
        {
            ahh(a);
        }

        internal static unsafe void afe(std.ca* a)
        {
            ahj(a);
        }

        internal static unsafe void afg(std.ck* a)
        {
            ahl(a);
        }

        internal static unsafe void afi(std.dg* a)
        {
            ahn(a);
        }

        /// <summary>
        /// Shares its target ahp with aau and awh.
        /// </summary>
        internal static unsafe void afk(std.dh* a)
        {
            ahp(a);
        }

        internal static unsafe void afn(std.bv* a)
        {
            ahr(a);
        }

        /// <summary>
        /// Assignment-style routine that returns a so calls can be chained. When a and _Right are
        /// the same object nothing is called and a stays as it was. Otherwise ahs runs on a before
        /// ahx receives both pointers.
        /// </summary>
        internal static unsafe std.bt* bit(std.bt* a, std.bt* _Right)
        {
            if (a != _Right)
            {
	            ahs(a);
	            ahx(a, _Right);
            }
            return a;
        }

        /// <summary>
        /// afz, agd, age, agf and agm build an iterator-like value holding only _Parg in its first
        /// 8 bytes. The container pointer is accepted and ignored.
        /// </summary>
        internal static unsafe std.at* afz(std.at* a, PDFPage** _Parg, std._Container_base0* _Pvector)
        {
            *(long*)a = (long)_Parg;
            return a;
        }

        internal static unsafe std.cp* agd(std.cp* a, ulong* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)a = (long)_Parg;
            return a;
        }

        internal static unsafe std.bh* age(std.bh* a, char* _Parg, std._Container_base0* _Pstring)
        {
            *(long*)a = (long)_Parg;
            return a;
        }

        internal static unsafe std.ao* agf(std.ao* a, PDFAnnotation* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)a = (long)_Parg;
            return a;
        }

        internal static unsafe std.al* agm(std.al* a, tpdfpath* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)a = (long)_Parg;
            return a;
        }

        /// <summary>
        /// ahz and aif take a pointer and do nothing with it.
        /// </summary>
        internal static unsafe void ahz(std.dk._Bxty* a)
        {
        }

        internal static unsafe void aif(std.dl._Bxty* a)
        {
        }

        /// <summary>
        /// Guard pattern: the first 8 bytes hold a target pointer, and aet is called on it only
        /// when it is non-null. A guard that was cleared to 0 therefore does nothing.
        /// </summary>
        internal static unsafe void aig(std.bx._Clear_guard* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                aet((std.bx*)num);
            }
        }

        /// <summary>
        /// aij, ail and aio store only the node pointer; the list argument is ignored.
        /// </summary>
        internal static unsafe std.eo* aij(std.eo* a, std.ej* _Pnode, std.ek* _Plist)
        {
            *(long*)a = (long)_Pnode;
            return a;
        }

        internal static unsafe std.bi* ail(std.bi* a, std.dx* _Pnode, std.en* _Plist)
        {
            *(long*)a = (long)_Pnode;
            return a;
        }

        internal static unsafe std.er* aio(std.er* a, std.el* _Pnode, std.em* _Plist)
        {
            *(long*)a = (long)_Pnode;
            return a;
        }

        internal static unsafe std.be* ajd(std.ep* a, ulong _Count)
        {
            if (_Count > 2305843009213693951uL)
            {
                wk();
            }
            ulong num = _Count * 8;
            return (std.be*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe std.bg* ajf(std.es* a, ulong _Count)
        {
            if (_Count > 2305843009213693951uL)
            {
                wk();
            }
            ulong num = _Count * 8;
            return (std.bg*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe std.bj* ajh(std.ev* a, ulong _Count)
        {
            if (_Count > 2305843009213693951uL)
            {
                wk();
            }
            ulong num = _Count * 8;
            return (std.bj*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe std.ej* ajm(std.eq* a, ulong _Count)
        {
            if (_Count > 256204778801521550uL)
            {
                wk();
            }
            ulong num = _Count * 72;
            return (std.ej*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 48-byte elements; the bound is 18446744073709551615 / 48 rounded down. 86 elements need
        /// 4128 bytes, which crosses 4096, so asp is used.
        /// </summary>
        internal static unsafe std.el* ajn(std.et* a, ulong _Count)
        {
            if (_Count > 384307168202282325uL)
            {
                wk();
            }
            ulong num = _Count * 48;
            return (std.el*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe std.dx* ajo(std.dw* a, ulong _Count)
        {
            if (_Count > 329406144173384850uL)
            {
                wk();
            }
            ulong num = _Count * 56;
            return (std.dx*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// ajz, alh, alp, aly and amd accept a range and an allocator and leave the range
        /// untouched.
        /// </summary>
        internal static unsafe void ajz(PDFPage** _First, PDFPage** _Last, std.dt* _Al)
        {
        }

        internal static unsafe void alh(ulong* _First, ulong* _Last, std.ed* _Al)
        {
        }

        internal static unsafe void alp(tpdfpoint* _First, tpdfpoint* _Last, std.eg* _Al)
        {
        }

        internal static unsafe void aly(tpdfmatrix* _First, tpdfmatrix* _Last, std.dp* _Al)
        {
        }

        internal static unsafe void amd(int* _First, int* _Last, std.ea* _Al)
        {
        }

        /// <summary>
        /// amr, ams and amt take a pointer and do nothing with it.
        /// </summary>
        internal static unsafe void amr(std.fd* a)
        {
        }

        internal static unsafe void ams(std.fe* a)
        {
        }

        internal static unsafe void amt(std.ff* a)
        {
        }

        /// <summary>
        /// amv through ang, awh and awi share one guard pattern. Each reads a pointer from the
        /// first 8 bytes and calls the named routine on it only when it is non-null.
        /// </summary>
        internal static unsafe void amv(std.fh* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahr((std.bv*)num);
            }
        }

        internal static unsafe void amw(std.fi* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahn((std.dg*)num);
            }
        }

        internal static unsafe void amx(std.fj* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahl((std.ck*)num);
            }
        }

        internal static unsafe void amy(std.fk* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahj((std.ca*)num);
            }
        }

        internal static unsafe void amz(std.fl* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahh((std.cg*)num);
            }
        }

        internal static unsafe void ana(std.fm* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahf((std.cd*)num);
            }
        }

        internal static unsafe void anb(std.fn* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahd((std.ch*)num);
            }
        }

        internal static unsafe void ane(std.fq* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                agt((std.dc*)num);
            }
        }

        internal static unsafe void anf(std.fr* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                agr((std.db*)num);
            }
        }

        internal static unsafe void ang(std.fs* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                agp((std.cz*)num);
            }
        }

        /// <summary>
        /// Ignores a and always returns 9223372036854775806, which is 2^63 − 2.
        /// </summary>
        internal static unsafe ulong aog(std.bt* a)
        {
            return 9223372036854775806L;
        }

        /// <summary>
        /// Ignores a and always returns long.MaxValue, 2^63 − 1.
        /// </summary>
        internal static unsafe ulong aoj(std.bs* a)
        {
            return long.MaxValue;
        }

        /// <summary>
        /// apy and apz follow the same non-null guard pattern as aig, targeting aqb and aqa.
        /// </summary>
        internal static unsafe void apy(std.cc._Clear_guard* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                aqb((std.cc*)num);
            }
        }

        internal static unsafe void apz(std.cj._Clear_guard* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                aqa((std.cj*)num);
            }
        }

        /// <summary>
        /// Returns the position of the first element in [_First, _Last) equal to *_Val, as found by
        /// __std_find_trivial_8. _Val is dereferenced here, so it must not be null.
        /// </summary>
        internal static unsafe ulong* aqm(ulong* _First, ulong* _Last, ulong* _Val)
        {
            return (ulong*)__std_find_trivial_8(_First, _Last, *_Val);
        }

        internal static unsafe sbyte* asl(std.ei* _Al, ulong* _Capacity)
        {
            *_Capacity = *_Capacity + 1uL;
            ulong num = *_Capacity;
            void* result = (num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null);
            *_Capacity = *_Capacity - 1uL;
            return (sbyte*)result;
        }

        /// <summary>
        /// Accepts an annotation range and leaves it untouched.
        /// </summary>
        internal static unsafe void atb(std.cf* a, PDFAnnotation* _First, PDFAnnotation* _Last)
        {
        }

        internal static unsafe PDFPage** atg(std.dt* a, ulong _Count)
        {
            if (_Count > 2305843009213693951uL)
            {
                wk();
            }
            ulong num = _Count * 8;
            return (PDFPage**)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe PDFDocument.tBSIstategroup* ati(std.du* a, ulong _Count)
        {
            if (_Count > 209622091746699450uL)
            {
                wk();
            }
            ulong num = _Count * 88;
            return (PDFDocument.tBSIstategroup*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 48-byte elements with the same bound as ajn and avt.
        /// </summary>
        internal static unsafe PDFDocument.tBSIattrdef* atk(std.dv* a, ulong _Count)
        {
            if (_Count > 384307168202282325uL)
            {
                wk();
            }
            ulong num = _Count * 48;
            return (PDFDocument.tBSIattrdef*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe tpdfannotation* atq(std.dz* a, ulong _Count)
        {
            if (_Count > 56240073395455950uL)
            {
                wk();
            }
            ulong num = _Count * 328;
            return (tpdfannotation*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe int* ats(std.ea* a, ulong _Count)
        {
            if (_Count > 4611686018427387903uL)
            {
                wk();
            }
            ulong num = _Count * 4;
            return (int*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 32-byte elements; 576460752303423487 is 2^59 − 1. 128 elements need exactly 4096 bytes
        /// and use asp.
        /// </summary>
        internal static unsafe std.bt* atu(std.eb* a, ulong _Count)
        {
            if (_Count > 576460752303423487uL)
            {
                wk();
            }
            ulong num = _Count * 32;
            return (std.bt*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe tpdfentity* atw(std.ec* a, ulong _Count)
        {
            if (_Count > 85401592933840516uL)
            {
                wk();
            }
            ulong num = _Count * 216;
            return (tpdfentity*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 8-byte ulongs, using the same 2^61 − 1 bound as ajd and atg.
        /// </summary>
        internal static unsafe ulong* aty(std.ed* a, ulong _Count)
        {
            if (_Count > 2305843009213693951uL)
            {
                wk();
            }
            ulong num = _Count * 8;
            return (ulong*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe tpdfgeometry* aua(std.ee* a, ulong _Count)
        {
            if (_Count > 768614336404564650uL)
            {
                wk();
            }
            ulong num = _Count * 24;
            return (tpdfgeometry*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// Accepts a path range and leaves it untouched.
        /// </summary>
        internal static unsafe void aub(std.dh* a, tpdfpath* _First, tpdfpath* _Last)
        {
        }

        /// <summary>
        /// 24-byte points, with the same bound and split as aua.
        /// </summary>
        internal static unsafe tpdfpoint* auh(std.eg* a, ulong _Count)
        {
            if (_Count > 768614336404564650uL)
            {
                wk();
            }
            ulong num = _Count * 24;
            return (tpdfpoint*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// auw, auy, ava, avk and avm ignore their first argument and forward the two element
        /// pointers, in the same order, to za, azx, yz, azy and azz.
        /// </summary>
        internal static unsafe void auw(std.du* __unnamed000, PDFDocument.tBSIstategroup* _Ptr, PDFDocument.tBSIstategroup* a)
        {
            za(_Ptr, a);
        }

        internal static unsafe void auy(std.dv* __unnamed000, PDFDocument.tBSIattrdef* _Ptr, PDFDocument.tBSIattrdef* a)
        {
            azx(_Ptr, a);
        }

        internal static unsafe void ava(std.eu* __unnamed000, PDFDocument.tBSIstatedef* _Ptr, PDFDocument.tBSIstatedef* a)
        {
            yz(_Ptr, a);
        }

        internal static unsafe void avk(std.ee* __unnamed000, tpdfgeometry* _Ptr, tpdfgeometry* a)
        {
            azy(_Ptr, a);
        }

        internal static unsafe void avm(std.ef* __unnamed000, tpdfpath* _Ptr, tpdfpath* a)
        {
            azz(_Ptr, a);
        }

        /// <summary>
        /// 48-byte matrices, with the same bound as ajn and atk.
        /// </summary>
        internal static unsafe tpdfmatrix* avt(std.dp* a, ulong _Count)
        {
            if (_Count > 384307168202282325uL)
            {
                wk();
            }
            ulong num = _Count * 48;
            return (tpdfmatrix*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe PDFAnnotation* avu(std.dq* a, ulong _Count)
        {
            if (_Count > 53624256028225440uL)
            {
                wk();
            }
            ulong num = _Count * 344;
            return (PDFAnnotation*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 88-byte elements, with the same bound and split as ati.
        /// </summary>
        internal static unsafe PDFDocument.tBSIstatedef* avw(std.eu* a, ulong _Count)
        {
            if (_Count > 209622091746699450uL)
            {
                wk();
            }
            ulong num = _Count * 88;
            return (PDFDocument.tBSIstatedef*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        /// <summary>
        /// 32-byte elements, with the same 2^59 − 1 bound as atu.
        /// </summary>
        internal static unsafe tpdfpath* avx(std.ef* a, ulong _Count)
        {
            if (_Count > 576460752303423487uL)
            {
                wk();
            }
            ulong num = _Count * 32;
            return (tpdfpath*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe char* avy(std.eh* a, ulong _Count)
        {
            if (_Count > long.MaxValue)
            {
                wk();
            }
            ulong num = _Count * 2;
            return (char*)((num >= 4096) ? asp(num) : ((num != 0) ? @new(num) : null));
        }

        internal static unsafe void awh(std.gx* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                ahp((std.dh*)num);
            }
        }

        internal static unsafe void awi(std.gy* a)
        {
            ulong num = (ulong)(*(long*)a);
            if (num != 0)
            {
                agv((std.dd*)num);
            }
        }

        /// <summary>
        /// Always throws. It carries both the exception that first broke module loading and the one
        /// raised while cleaning up, so neither is lost. axp calls it from its catch block.
        /// </summary>
        internal static void awl(Exception innerException, Exception nestedException)
        {
            throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
        }

        /// <summary>
        /// Always throws ModuleLoadException with the given message.
        /// </summary>
        internal static void awm(string errorMessage)
        {
            throw new ModuleLoadException(errorMessage);
        }

        /// <summary>
        /// Always throws ModuleLoadException with the given message and inner exception. axs uses
        /// this overload, passing the message last stored in its handle.
        /// </summary>
        internal static void awm(string errorMessage, Exception innerException)
        {
            throw new ModuleLoadException(errorMessage, innerException);
        }

        /// <summary>
        /// Registers handler with ModuleUninitializer. axj uses it to register axo.
        /// </summary>
        internal static void awn(EventHandler handler)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        /// <summary>
        /// Returns false when the native DLL entry reason is 0 or 1, and true for every other
        /// value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool __scrt_is_safe_for_managed_code()
        {
            switch (__scrt_native_dllmain_reason)
            {
                default:
                    return true;
                case 0u:
                case 1u:
                    return false;
            }
        }

        /// <summary>
        /// Ignores cookie and always returns 0. GC.KeepAlive on the boxed constant has no effect on
        /// the result.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe int awr(void* cookie)
        {
            GC.KeepAlive(int.MaxValue);
            return 0;
        }

        /// <summary>
        /// True when aws() holds and vd is clear, or when awt() holds, vj is clear and native
        /// startup has not yet been initialized. Either branch alone is enough.
        /// </summary>
        [SecuritySafeCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool awu()
        {
            return (aws() && !vd) || (awt() && !vj && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_is_not_initialized);
        }

        /// <summary>
        /// Returns the vb flag as is.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool awv()
        {
            return vb;
        }

        /// <summary>
        /// awx, awy, awz, axa, axb, axc and axd each reset one static field to its initial value:
        /// 0, false or Progress.None. Resetting uw with awy re-arms the one-shot latch in axo.
        /// </summary>
        internal static void awx()
        {
            vf = 0;
        }

        internal static void awy()
        {
            uw = 0;
        }

        internal static void awz()
        {
            vh = false;
        }

        internal static void axa()
        {
            vi = Progress.None;
        }

        internal static void axb()
        {
            uy = Progress.None;
        }

        internal static void axc()
        {
            vk = Progress.None;
        }

        internal static void axd()
        {
            va = Progress.None;
        }

        /// <summary>
        /// Stores the default-appdomain failure message in the handle before calling aww. An
        /// exception from aww that reaches a handler reading the handle through axt, as axs does,
        /// then reports this step.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe void axf(LanguageSupport* a)
        {
            axu((hq*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            aww();
        }

        /// <summary>
        /// Sets the message for the unload-registration step, then registers axo through awn. If
        /// registration throws, that message is the one reported.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void axj(LanguageSupport* a)
        {
            axu((hq*)a, "The C++ module failed to load during registration for the unload events.\n");
            awn(axo);
        }

        /// <summary>
        /// Runs the app exit callback; both axo and axp call it on every unload path, whether or
        /// not the reference count reaches zero.
        /// </summary>
        [SecurityCritical]
        internal static void axl()
        {
            _app_exit_callback();
        }

        /// <summary>
        /// Shutdown callback that ignores cookie and returns 0. It runs _exit_callback and clears
        /// vd. If vg is set, it runs _cexit, marks native startup as not initialized and clears vg,
        /// in that order. vj is cleared in every case.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int axm(void* cookie)
        {
            _exit_callback();
            vd = false;
            if (vg)
            {
                _cexit();
                __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_is_not_initialized;
                vg = false;
            }
            vj = false;
            return 0;
        }

        /// <summary>
        /// Unload event handler registered by axj. It does nothing while vf is 0, and the
        /// Interlocked.Exchange on uw lets only the first call through, even when several fire at
        /// once. It decrements ve before calling axl, and calls axn only when that decrement
        /// reached zero. For example, ve 2 becomes 1 and axn is skipped, while ve 1 becomes 0 and
        /// axn runs.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [PrePrepareMethod]
        internal static void axo(object sender, EventArgs e)
        {
            if (vf != 0 && Interlocked.Exchange(ref uw, 1) == 0)
            {
	            bool lastReference = Interlocked.Decrement(ref ve) == 0;
	            axl();
	            if (lastReference)
	            {
		            axn();
	            }
            }
        }

        /// <summary>
        /// Rollback used by axs after ve was incremented. It undoes the count, runs the app exit
        /// callback and calls axn on the last reference. If that cleanup itself throws, awl
        /// rethrows with both the original and the nested exception.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void axp(LanguageSupport* a, Exception innerException)
        {
            try
            {
	            bool lastReference = Interlocked.Decrement(ref ve) == 0;
	            axl();
	            if (lastReference)
	            {
		            axn();
	            }
            }
            catch (Exception nestedException)
            {
	            awl(innerException, nestedException);
            }
        }

        /// <summary>
        /// Creates the GCHandle that holds this LanguageSupport's error message. It must run before
        /// axs, axf or axj, because axu and axt dereference that handle.
        /// </summary>
        [SecurityCritical]
        internal static unsafe LanguageSupport* axq(LanguageSupport* a)
        {
            axw((hq*)a);
            return a;
        }

        /// <summary>
        /// Releases the message handle created by axq; after this, axu and axt must not be called
        /// on it.
        /// </summary>
        [SecurityCritical]
        internal static unsafe void axr(LanguageSupport* a)
        {
            axv((hq*)a);
        }

        /// <summary>
        /// Main load routine. It stores the generic failure message, counts this load in ve, then
        /// runs axk. The increment and the incremented flag are set inside the finally block of a
        /// constrained region, so they cannot be separated by an asynchronous abort. The catch then
        /// knows exactly whether ve must be rolled back.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void axs(LanguageSupport* a)
        {
            bool incremented = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
	            axu((hq*)a, "The C++ module failed to load.\n");
	            RuntimeHelpers.PrepareConstrainedRegions();
	            try
	            {
	            }
	            finally
	            {
		            Interlocked.Increment(ref ve);
		            incremented = true;
	            }
	            // axk runs only after the count is taken, so any failure inside it is rolled back
	            // through axp.
	            axk(a);
            }
            catch (Exception exception)
            {
	            // A failure before the increment, such as in axu, skips the rollback, so ve is
	            // never decremented for a load that was not counted.
	            if (incremented)
	            {
		            axp(a, exception);
	            }
	            // Reports the message last stored in the handle, which may be one set by a later
	            // step rather than the generic one.
	            awm(axt((hq*)a), exception);
            }
        }

        /// <summary>
        /// Reads the GCHandle stored in the first 8 bytes of a and returns its target as a string.
        /// The cast fails if the target is not a string.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe string axt(hq* a)
        {
	        return (string)((GCHandle)new IntPtr(*(long*)a)).Target;
        }

        /// <summary>
        /// Replaces the target of the existing handle with t and returns a. The handle must already
        /// exist, created by axw through axq.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe hq* axu(hq* a, string t)
        {
            GCHandle handle = (GCHandle)new IntPtr(*(long*)a);
            handle.Target = t;
            return a;
        }

        /// <summary>
        /// Frees the handle and then zeroes the slot, so the slot no longer refers to a freed
        /// handle.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void axv(hq* a)
        {
            ((GCHandle)new IntPtr(*(long*)a)).Free();
            *(long*)a = 0L;
        }

        /// <summary>
        /// Allocates a normal GCHandle with a null target and stores its raw value in the first 8
        /// bytes. axu fills in the message later.
        /// </summary>
        [SecuritySafeCritical]
        [DebuggerStepThrough]
        internal static unsafe hq* axw(hq* a)
        {
	        *(long*)a = (long)(IntPtr)GCHandle.Alloc(null);
            return a;
        }

        /// <summary>
        /// Returns the GCHandle recorded in vx, boxed, or null when vx has not been set.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe ValueType axy()
        {
            if (vx != null)
            {
                return GCHandle.FromIntPtr(new IntPtr(vx));
            }
            return null;
        }

        /// <summary>
        /// Clears vx first, then passes value to aya.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void axz(object value)
        {
            vx = null;
            aya(value);
        }

        /// <summary>
        /// True when ayb() returns something other than null.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool ayd()
        {
            return ayb() != null;
        }

        /// <summary>
        /// On first use, when ayd reports nothing set up, installs a fresh object through axz and
        /// restarts vy at 0. Every call then adds one. For example, the first call leaves vy at 1
        /// and a second call leaves it at 2.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void aye()
        {
            if (!ayd())
            {
                axz(new object());
                vy = 0;
            }
            vy++;
        }

        /// <summary>
        /// Undoes one aye. When vy reaches 0, ayc runs, so calls must stay balanced with aye.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void ayf()
        {
            vy--;
            if (vy == 0)
            {
                ayc();
            }
        }

        /// <summary>
        /// Counts a use through aye and reports through ayd whether the setup is in place. Each
        /// true result should later be matched by ayh.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool ayg()
        {
            aye();
            return ayd();
        }

        /// <summary>
        /// Releases one use taken by ayg.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void ayh()
        {
            ayf();
        }

        /// <summary>
        /// Sets up the exit list used by vv, vz and vw. It returns 1 only when ayg succeeds, and 0
        /// leaves the list untouched.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_m()
        {
            int result = 0;
            if (ayg())
            {
                // 256 bytes hold 32 entries of 8 bytes each, which is why vw is set to 32. The
                // begin pointer is stored encoded and the end pointer starts equal to it, so the
                // list begins empty.
                IntPtr hGlobal = Marshal.AllocHGlobal(256);
                vv = (delegate*<void>*)EncodePointer(hGlobal.ToPointer());
                vz = vv;
                vw = 32uL;
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Same setup as _initatexit_m for the app-domain list fields. It returns 1 even when ayg
        /// fails, in which case the list fields keep their prior values.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_app_domain()
        {
            if (ayg())
            {
                IntPtr hGlobal = Marshal.AllocHGlobal(256);
                __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(hGlobal.ToPointer());
                __onexitend_app_domain = __onexitbegin_app_domain;
                __exit_list_size_app_domain = 32uL;
            }
            return 1;
        }

        /// <summary>
        /// Handle of the module that defines ThisModule, used by ayj to resolve metadata tokens.
        /// </summary>
        [DebuggerStepThrough]
        internal static ModuleHandle ayi()
        {
            return typeof(ThisModule).Module.ModuleHandle;
        }

        /// <summary>
        /// Treats the value of methodToken as a metadata token, not as a callable address. It
        /// resolves that token to a method in this module and returns the method's native entry
        /// point. Only the low 32 bits of the value are used as the token.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe delegate*<void*> ayj(delegate*<void*> methodToken)
        {
            ModuleHandle moduleHandle = ayi();
            RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(long)methodToken);
            IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
            return (delegate*<void*>)functionPointer.ToPointer();
        }
    }
}
